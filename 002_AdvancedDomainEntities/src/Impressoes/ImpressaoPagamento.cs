/*
 * Holds a payment method name and its decimal amount.
 */
namespace Advanced.Domain.Entities.Impressoes;

public class ImpressaoPagamento
{
    public string FormaPagamento { get; set; }
    public decimal Valor { get; set; }
}
