/*
 * An operator record with a numeric key, a name that defaults to empty, and a deletion flag.
 */
namespace AlveTra.API.Domain.Financeiro.Pagamento
{
    public class Operadora
    {
        public int CodigoOperadora { get; set; }
        public string NomeOperadora { get; set; } = string.Empty;
        public int isExcluido { get; set; }
    }
}
