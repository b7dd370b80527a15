/*
 * A product record whose price table, size, price, stock and best-seller position are nullable, so
 * null means not filled rather than zero. Search code, description and image default to empty. Int
 * flags cover manual price change, complements, stock control, menu display and delivery sale.
 */
namespace AlveTra.API.Domain.Produto.Mercadoria
{
    public class Mercadoria
    {
        public int CodigoMercadoria { get; set; }
        public string NomeMercadoria { get; set; } = string.Empty;
        public string CodigoPesquisa { get; set; } = string.Empty;
        public int RegistroCategoria { get; set; }
        public int? RegistroTabelaPreco { get; set; }
        public string? RegistroTamanho { get; set; }
        public string DescricaoMercadoria { get; set; } = string.Empty;
        public string ImagemMercadoria { get; set; } = string.Empty;
        public int isExcluido { get; set; }
        public int? PosicaoMaisPedida { get; set; }
        public decimal? Preco { get; set; }

        public decimal? Estoque { get; set; }
        public int isAlterarPrecoManualmente { get; set; }
        public int isConsiderarComplementos { get; set; }
        public int isControlarEstoque { get; set; }
        public int ExibirCardapio { get; set; }
        public int ComercializavelDelivery { get; set; }
    }
}
