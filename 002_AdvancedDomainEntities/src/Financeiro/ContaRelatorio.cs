/*
 * Flattens account and receipt data into one report row. Dates and the payment form are already
 * strings, amounts are split into four separate values, and nothing has an initializer, so each
 * string starts null.
 */
namespace Advanced.Domain.Entities.Financeiro
{
    public partial class ContaRelatorio
    {
        public int CodigoConta { get; set; }
        public int CodigoRecibo { get; set; }

        public string DataConta { get; set; }

        public string DataHoraRecibo { get; set; }

        public string Observacao { get; set; }

        public decimal ValorPagamento { get; set; }

        public decimal ValorRecebimento { get; set; }
        public decimal ValorRecibo { get; set; }
        public decimal ValorConta { get; set; }
        public int Status { get; set; }
        public int Index { get; set; }

        public string FormaPagamento { get; set; }

        public string NomeEntidade { get; set; }
    }
}
