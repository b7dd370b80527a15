/*
 * Records a value abated against an order total. It holds the customer name, the finalization
 * type, concluded and pickup flags, and deletion data. The nested FormaPagamentoAbatimento keeps
 * only the payment-method fields used here. AbatimentoFinalizado links one abatement to an exit
 * and a merchandise with the value paid.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums.Financeiro;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;

namespace Advanced.Domain.Entities.Vendas
{
    public class Abatimento
    {
        public int CodigoAbatimento { get; set; }
        public int RegistroFinalizacao { get; set; }
        public DateTime DataHoraAbatimento { get; set; }
        public string NomeCliente { get; set; }
        public decimal ValorAbatido { get; set; }
        public decimal ValorTotalPedido { get; set; }
        /// <summary>
        /// Both deletion fields are nullable, so a record with no deletion data keeps them null.
        /// </summary>
        public DateTime? DataHoraExclusao { get; set; }
        public int? RegistroUsuarioExclusao { get; set; }
        public TipoFinalizacao TipoFinalizacao { get; set; }
        public bool isConcluido { get; set; }
        public bool isRetirarNoLocal { get; set; }

        /// <summary>
        /// On a fresh instance these objects start as new empty instances and the date starts as
        /// DateTime.MinValue, so reading them gives defaults instead of null.
        /// </summary>
        public UsuarioMin Usuario { get; set; } = new UsuarioMin();
        public FormaPagamentoAbatimento FormaPagamento { get; set; } = new FormaPagamentoAbatimento();
        public DateTime DataHoraFinalizacao { get; set; } = DateTime.MinValue;
        public Saida Saida { get; set; } = new Saida();

        public class FormaPagamentoAbatimento
        {
            public int CodigoFormaPagamento { get; set; }
            public string NomeFormaPagamento { get; set; } = string.Empty;
            public string TipoFormaPagamentoNF { get; set; } = string.Empty;
            public bool isConvenio { get; set; }
        }

        public class AbatimentoFinalizado
        {
            /// <summary>
            /// A new AbatimentoFinalizado starts with code 1, not 0, until a caller sets it.
            /// </summary>
            public int CodigoAbatimentoFinalizado { get; set; } = 1;
            public int RegistroAbatimento { get; set; }
            public int RegistroSaida { get; set; }
            public int RegistroMercadoria { get; set; }
            public decimal ValorPago { get; set; }
            public bool isConcluido { get; set; }
        }

    }
}
