/*
 * Holds one dashboard row: a day and month, a type and description, a value, two notes, and cost
 * and sale values.
 */
namespace Advanced.Domain.Entities
{
    public class DashModel
    {
        public int Dia { get; set; }
        public int Mes { get; set; }
        public string Tipo { get; set; } = string.Empty;
        public string Descricao { get; set; } = string.Empty;
        public decimal Valor { get; set; }
        public string Obs { get; set; } = string.Empty;
        public string Obs2 { get; set; } = string.Empty;
        public decimal ValorCusto { get; set; }
        public decimal ValorVenda { get; set; }
    }
}
