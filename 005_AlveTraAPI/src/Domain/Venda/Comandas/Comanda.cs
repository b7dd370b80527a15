/*
 * A tab that can be built empty or from an Advanced Pedido. The Pedido constructor copies the
 * code, the customer name and the order time, turned into text by FormatarDateTimeStr, plus the
 * user's code and name. The entity key, conference print data and charges keep their defaults.
 * Itens has no initializer, so it stays null until a caller assigns it.
 */
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Vendas;
using static Advanced.Domain.Entities.Utils.Formatacao;

namespace AlveTra.API.Domain.Venda.Comandas
{
    public class Comanda
    {
        public Comanda()
        {

        }

        public Comanda(Pedido pedido)
        {
            CodigoComanda = pedido.CodigoPedido;
            NomeCliente = pedido.NomeCliente;
            DataHoraComanda = FormatarDateTimeStr(pedido.DataHoraPedido);

            // pedido.Usuario must be non-null here, or the constructor throws.
            RegistroUsuario = pedido.Usuario.CodigoUsuario;
            NomeUsuario = pedido.Usuario.NomeUsuario;
        }

        public int CodigoComanda { get; set; }

        public int RegistroEntidade { get; set; }
        public string NomeCliente { get; set; } = string.Empty;

        public string DataHoraComanda { get; set; } = string.Empty;

        /* Dados do funcionário */
        public int RegistroUsuario { get; set; }
        public string NomeUsuario { get; set; } = string.Empty;

        /* Conferência de impressão */
        public string DataHoraImpressaoConferencia { get; set; } = string.Empty;
        public string NomeUsuarioImpressaoConferencia { get; set; } = string.Empty;

        /* Valores gerados na conta */
        public decimal CouvertArtistico{ get; set; }
        public decimal TaxaGarcom{ get; set; }
        public decimal ValorAbatido { get; set; }

        public IEnumerable<ComandaItem> Itens { get; set; }
    }
}
