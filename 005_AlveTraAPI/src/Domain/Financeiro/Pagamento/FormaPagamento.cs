/*
 * A payment method record with a numeric key, an optional name, and int flags for convenio and
 * deletion.
 */
namespace AlveTra.API.Domain.Financeiro.Pagamento
{
    public class FormaPagamento
    {
        public int CodigoFormaPagamento { get; set; }
        public string? NomeFormaPagamento { get; set; }
        public int isConvenio { get; set; }
        public int isExcluido { get; set; }
    }
}
