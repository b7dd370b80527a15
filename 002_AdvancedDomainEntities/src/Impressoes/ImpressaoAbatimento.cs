/*
 * Holds the payment method, payer name, amount and timestamp of a deduction.
 */
using System;

namespace Advanced.Domain.Entities.Impressoes;

public class ImpressaoAbatimento
{
	public string FormaPagamento { get; set; }
	public string NomePagador { get; set; }
	public decimal Valor { get; set; }
	public DateTime DataHoraAbatimento { get; set; }
}
