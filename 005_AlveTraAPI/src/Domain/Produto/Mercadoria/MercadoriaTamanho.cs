/*
 * One size of a product, keyed by product and string size code. It holds its position index, price
 * and stock, plus int flags for menu display, sale and stock control.
 */
namespace AlveTra.API.Domain.Produto.Mercadoria
{
    public class MercadoriaTamanho
    {
        public int ExibirCardapio { get; set; }
        public int RegistroMercadoria { get; set; }
        public string CodigoTamanho { get; set; } = string.Empty;
        public int Indice { get; set; }
        public decimal Preco { get; set; }
        public int isExcluido { get; set; }
        public decimal Estoque { get; set; }
        public int isControlarEstoque { get; set; }
        public int Comercializavel { get; set; }
    }
}
