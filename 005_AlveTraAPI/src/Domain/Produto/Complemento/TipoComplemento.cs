/*
 * A group of complements with a display order, a cap on how many may be chosen, and an extra
 * charge tied to going past that cap. Its member complements are a nullable sequence that may be
 * left unset.
 */
namespace AlveTra.API.Domain.Produto.Complemento
{
    public class TipoComplemento
    {
        public int CodigoTipoComplemento { get; set; }
        public string NomeTipoComplemento { get; set; } = string.Empty;
        public int isCobrarMaiorPreco { get; set; }
        public int OrdemExibicao { get; set; }

        public int QuantidadeMaximaComplementos { get; set; }

        public decimal AcrescimoAposQuantidadeMaximaComplementos { get; set; }
        public int isExcluido { get; set; }
        public IEnumerable<Complemento>? Complementos { get; set; }
    }
}
