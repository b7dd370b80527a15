/*
 * Carries one inventory line per goods code under a category, with cost price, Preco and quantity;
 * NomeCategoria alone has no initializer and stays null until set.
 */
namespace Advanced.Domain.Entities.Estoque
{
    public class InventarioNaoFiscal
    {
        public int CodigoCategoria { get; set; }
        public string NomeCategoria { get; set; }
        public int CodigoMercadoria { get; set; }
        public string NomeMercadoria { get; set; } = string.Empty;
        public string Unidade { get; set; } = string.Empty;
        public decimal PrecoCusto { get; set; }
        public decimal Preco { get; set; }
        public decimal Quantidade { get; set; }
    }
}
