/*
 * Defines the JSON bodies that the API binds requests to. Property names keep their written
 * lowerCamel form, because Program.cs sets no naming policy. Every request inherits serial, which
 * the services compare with the server serial before doing any work. Some requests extend another
 * request to add one field, so a single service method can accept both, as
 * AtualizarDataHoraUltimoAcesso2Request does. Several fields carry whole records as plain strings
 * (cliente, comanda, itens, delivery, endereco).
 */
namespace AlveTra.API.RequestModel
{
    public class BaseRequest
    {
        /// <summary>
        /// A request that omits serial has null here, which fails the != comparison against a
        /// non-null server serial.
        /// </summary>
        public string serial { get; set; }
    }

    public class SincronizacaoBaseRequest : BaseRequest
    {
        public int registroUsuario { get; set; }
        /// <summary>
        /// 0 asks only for the records logged for registroUsuario, as ObservacaoService.ListarAsync
        /// does; any other value asks for the full list.
        /// </summary>
        public int isSincronizacaoCompleta { get; set; }
    }

    public class VerificarAberturaCaixaRequest : BaseRequest
    {
        public int registroUsuario { get; set; }
    }

    public class RecuperarCaixaPadraoUsuarioRequest : BaseRequest
    {
        public int registroUsuario { get; set; }
    }

    public class AbrirCaixaRequest : BaseRequest
    {
        public int registroCaixa { get; set; }
        public decimal saldoInicial { get; set; }
        public int registroUsuario { get; set; }
    }

    public class AlterarRegistroCaixaPadraoUsuarioRequest : BaseRequest
    {
        public int registroUsuario { get; set; }
        public int registroCaixa { get; set; }
    }

    public class GravarClienteRequest : BaseRequest
    {
        public string cliente { get; set; }
    }

    public class CategoriaRequest : BaseRequest
    {
        public int registroCategoria { get; set; }
    }

    public class ObterEstoqueMercadoriaRequest : BaseRequest
    {
        public int registroMercadoria { get; set; }
        /// <summary>
        /// The empty default applies only when the field is absent; an explicit JSON null still
        /// sets it to null.
        /// </summary>
        public string tamanho { get; set; } = string.Empty;
    }

    public class ComplementoRequest : BaseRequest
    {
        public int registroMercadoria { get; set; }
        /// <summary>
        /// Can still arrive as null, which is why the services coalesce it with string.Empty.
        /// </summary>
        public string registroTamanho { get; set; } = string.Empty;
    }

    public class ProductRequest : BaseRequest
    {
        public int registroCategoria { get; set; }
        public int registroMercadoria { get; set; }
        public string registroTamanho { get; set; } = string.Empty;
        /// <summary>
        /// Nullable so that it can be omitted; ObservacaoService.ListarPorCodigosAsync does not
        /// read it.
        /// </summary>
        public int? registroGrupo { get; set; }
    }

    public class BaseComandaRequest : BaseRequest
    {
        public int registroComanda { get; set; }
    }

    public class InserirItensComandaRequest : BaseRequest
    {
        public string comanda { get; set; }
        public string itens { get; set; }
    }

    public class ExcluirItemComandaRequest : BaseRequest
    {
        public int registroComanda { get; set; }
        public int codigoItem { get; set; }
        public int registroUsuario { get; set; }
    }

    public class InserirNovaComandaRequest : BaseRequest
    {
        public int registroUsuario { get; set; }
    }

    public class BaseDeliveryRequest : BaseRequest
    {
        public int registroDelivery { get; set; }
    }

    public class InserirItensDeliveryRequest : BaseRequest
    {
        public string delivery { get; set; }
        public string itens { get; set; }
    }

    public class ExcluirItemDeliveryRequest : BaseRequest
    {
        public int registroDelivery { get; set; }
        public int codigoItem { get; set; }
        public int registroUsuario { get; set; }
    }

    public class GravarDeliveryRequest : BaseRequest
    {
        public string delivery { get; set; }
        public int registroEndereco { get; set; }
    }

    public class ObterPesoBalanca2Request : BaseRequest
    {
        public int registroUsuario { get; set; }
    }

    public class ListarEnderecosRequest : BaseRequest
    {
        public int registroEntidade { get; set; }
    }

    public class GravarEnderecoRequest : BaseRequest
    {
        public string endereco { get; set; }
    }

    public class ExcluirEnderecoRequest : BaseRequest
    {
        public int registroEndereco { get; set; }
    }

    public class AlterarSenhaRequest : BaseRequest
    {
        public int registroUsuario { get; set; }
        public string senhaUsuario { get; set; }
    }

    public class LimparRegistrosSincronizacaoRequest : BaseRequest
    {
        public int registroUsuario { get; set; }
    }

    /// <summary>
    /// Inherits registroUsuario, so the one-table clear carries the same user field as the
    /// clear-all request, plus the table name.
    /// </summary>
    public class LimparTabelaRegistroSincronizacaoRequest : LimparRegistrosSincronizacaoRequest
    {
        public string nomeTabela { get; set; }
    }

    public class AtualizarDataHoraUltimoAcessoRequest : BaseRequest
    {
        public int registroUsuario { get; set; }
    }

    /// <summary>
    /// Being a subclass lets AcessoService accept it wherever the v1 request is expected and detect
    /// it with an as-cast.
    /// </summary>
    public class AtualizarDataHoraUltimoAcesso2Request : AtualizarDataHoraUltimoAcessoRequest
    {
        public string versaoMobile { get; set; } = string.Empty;
    }

    public class AutenticarClienteRequest : BaseRequest
    {
        public string nomeUsuario { get; set; }
        public string senhaUsuario { get; set; }
    }

    public class ImprimirConferencia2Request : BaseRequest
    {
        /// <summary>
        /// The "COMANDA" default covers an absent field only; an explicit null is printed as
        /// COMANDA, but ImpressaoService then skips the print record.
        /// </summary>
        public string tipo { get; set; } = "COMANDA";
        public int registroPedido { get; set; }
        public int registroUsuario { get; set; }
        public string itens { get; set; } = string.Empty;
        /// <summary>
        /// Copied unchanged into the printing parameters' Agrupamento.
        /// </summary>
        public int agrupamento { get; set; }
    }

    public class AceitarDeliveryVellaVikRequest : BaseRequest
    {
        public string delivery { get; set; }
        public string itens { get; set; }
    }

    public class ObterQuantidadePedidosPorRegistroPedidoZTRRequest : BaseRequest
    {
        public int registroPedidoZTR { get; set; }
    }

    /// <summary>
    /// Has no fields of its own and reuses the single registroPedidoZTR of its base.
    /// </summary>
    public class ListarItensPedidoVellaVikRequest : ObterQuantidadePedidosPorRegistroPedidoZTRRequest
    {
    }

    public class EnviarStatusPedidoVellaVikRequest : ObterQuantidadePedidosPorRegistroPedidoZTRRequest
    {
        public int status { get; set; }
        /// <summary>
        /// Defaults to empty, so omitting motivo never leaves it null unless null is sent
        /// explicitly.
        /// </summary>
        public string motivo { get; set; } = string.Empty;
    }

    public class ResponderVimComerRequest : BaseRequest
    {
        public int codigo { get; set; }
        public int aceito { get; set; }
    }

    public class GravarLogIntranetRequest : BaseRequest
    {
        public string log { get; set; }
    }
}
