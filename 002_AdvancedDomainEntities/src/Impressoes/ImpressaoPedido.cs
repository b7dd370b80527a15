/*
 * Carries the data for one order printout: names, print and optional delivery times, printer,
 * items, subtotal, and deletion details.
 */
using Advanced.Domain.Entities.Impressoes.Itens;

namespace Advanced.Domain.Entities.Impressoes;

public class ImpressaoPedido
{
    public string Label { get; set; }
    public string NomeUsuario { get; set; }
    public string NomeCliente { get; set; }
    public DateTime DataHoraImpressao { get; set; }
    public DateTime? DataHoraEntrega { get; set; }
    public bool ExibirLabelTamanho { get; set; }
    public string NomeImpressora { get; set; }
    /// <summary>
    /// Starts as an empty array, so enumerating works without a null check unless null is assigned.
    /// </summary>
    public IEnumerable<ImpressaoItem> Itens { get; set; } = Array.Empty<ImpressaoItem>();
    public decimal Subtotal { get; set; }
    public bool ShowSubtotal { get; set; }
    public bool IsExclusao { get; set; }
    public string UsuarioExclusao { get; set; }
}
