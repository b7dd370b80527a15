/*
 * A price table record with a numeric key, a name that defaults to empty, and an int deletion
 * flag.
 */
namespace AlveTra.API.Domain.Financeiro.TabelasPreco
{
    public class TabelaPreco
    {
        public int CodigoTabelaPreco { get; set; }
        public string NomeTabelaPreco { get; set; } = string.Empty;
        public int isExcluido { get; set; }
    }
}
