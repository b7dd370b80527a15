/*
 * One size offered in a category, keyed by a string size code. It holds a price for additional
 * products, a maximum number of additions, and int flags.
 */
namespace AlveTra.API.Domain.Produto.Categoria
{
    public class CategoriaTamanho
    {
        public int RegistroCategoria { get; set; }
        public string CodigoTamanho { get; set; } = string.Empty;
        public decimal PrecoMercadoriaAdicional { get; set; }
        public int isMercadoriaAdicional { get; set; }
        public int isExcluido { get; set; }
        public int QuantidadeMaximaAdicional { get; set; }
    }
}
