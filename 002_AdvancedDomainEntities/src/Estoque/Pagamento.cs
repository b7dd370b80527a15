/*
 * Carries one payment movement: its form, value, note, TipoSaida as text, movement time and a
 * CodigoSaida.
 */
using System;

namespace Advanced.Domain.Entities.Estoque
{
    public class Pagamento
    {
        public int CodigoMovimentacao { get; set; }
        public string FormaPagamento { get; set; }
        public decimal Valor { get; set; }
        public string Observacao { get; set; }
        public string TipoSaida { get; set; }
        public DateTime DataHoraMovimentacao { get; set; }
        public int CodigoSaida { get; set; }
    }
}
