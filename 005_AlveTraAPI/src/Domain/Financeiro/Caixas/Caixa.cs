/*
 * A cash register record with a numeric key, an optional name and an int deletion flag.
 */
namespace AlveTra.API.Domain.Financeiro.Caixas
{
    public class Caixa
    {
        public int CodigoCaixa { get; set; }
        public string? NomeCaixa { get; set; }
        public int isExcluido { get; set; }
    }
}
