/*
 * Request bodies for desktop printing, tab recording and scale operations. Each class is a flat
 * set of nullable strings, so numbers, flags, dates and printer codes arrive as text. Nested data
 * arrives as JSON strings, such as jsonImpressora, jsonItens or jsonParametros, which the
 * receiving code must parse itself. Every request carries a serial next to its own fields.
 */
namespace AlveTra.API.Domain.Configuracoes;

/// <summary>
/// The printer setup travels as one JSON string together with the authentication text to print.
/// </summary>
public class ImprimirAutenticacaoDesktopRequest
{
    public string? serial { get; set; }
    public string? jsonImpressora { get; set; }
    public string? autenticacao { get; set; }
}

/// <summary>
/// isConfigurarSinalSonoro is a string, not a bool, so any flag value must be parsed by the
/// handler.
/// </summary>
public class TestarImpressoraDesktopRequest
{
    public string? serial { get; set; }
    public string? jsonImpressora { get; set; }
    public string? isConfigurarSinalSonoro { get; set; }
}

public class ImprimirConferenciaDesktopRequest
{
    public string? serial { get; set; }
    public string? jsonParametros { get; set; }
}

public class ImprimirTicketsDesktopRequest
{
    public string? serial { get; set; }
    public string? jsonItens { get; set; }
    public string? valorDesconto { get; set; }
}

/// <summary>
/// The order code and the exclusion flag are both text here, and tipo is passed through as given.
/// </summary>
public class RealizarImpressoesPedidosDesktopRequest
{
    public string? serial { get; set; }
    public string? tipo { get; set; }
    public string? codigoPedido { get; set; }
    public string? isImpressaoExclusao { get; set; }
}

public class ImprimirConferenciaPeriodoCaixasDesktopRequest
{
    public string? serial { get; set; }
    public string? dataInicial { get; set; }
    public string? dataFinal { get; set; }
    public string? codigoImpressora { get; set; }
}

public class ImprimirConferenciaCaixaDesktopRequest
{
    public string? serial { get; set; }
    public string? jsonHistorico { get; set; }
    public string? tipo { get; set; }
    public string? codigoImpressora { get; set; }
}

/// <summary>
/// Carries both the tab and its items as JSON, with a text flag saying whether the tab itself is
/// also recorded.
/// </summary>
public class GravarItensComandaDesktopRequest
{
    public string? serial { get; set; }
    public string? jsonComanda { get; set; }
    public string? jsonItens { get; set; }
    public string? isGravarComanda { get; set; }
    public string? codigoUsuario { get; set; }
}

/// <summary>
/// The note, its items and its payment forms each come as separate JSON strings, along with the QR
/// code text and a consumer-copy flag.
/// </summary>
public class ImprimirDanfeNFCeDesktopRequest
{
    public string? serial { get; set; }
    public string? jsonNotaFiscal { get; set; }
    public string? jsonItens { get; set; }
    public string? jsonFormasPagamento { get; set; }
    public string? qrCodeNFCe { get; set; }
    public string? isViaConsumidor { get; set; }
    public string? codigoImpressora { get; set; }
}


public class ImprimirComandaDesktopRequest
{
    public string? serial { get; set; }
    public string? codigoPedido { get; set; }
    public string? dataHoraPedido { get; set; }
    public string? codigoImpressora { get; set; }
}

/// <summary>
/// Names the scale, user, printer and tab by code, all as strings.
/// </summary>
public class InserirPesoBalancaComandaDesktopRequest
{
    public string? serial { get; set; }
    public string? codigoBalanca { get; set; }
    public string? codigoUsuario { get; set; }
    public string? codigoImpressora { get; set; }
    public string? codigoComanda { get; set; }
}

public class TestarBalancaDesktopRequest
{
    public string? serial { get; set; }
    public string? codigoBalanca { get; set; }
}
