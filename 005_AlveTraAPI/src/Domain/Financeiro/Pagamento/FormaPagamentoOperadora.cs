/*
 * A link row that pairs a payment method key with an operator key and carries an int deletion
 * flag.
 */
namespace AlveTra.API.Domain.Financeiro.Pagamento
{
    public class FormaPagamentoOperadora
    {
        public int RegistroFormaPagamento { get; set; }
        public int RegistroOperadora { get; set; }
        public int isExcluido { get; set; }
    }
}
