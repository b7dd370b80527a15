/*
 * The stock level of one product size, starting at zero, with a flag for whether stock is
 * controlled.
 */
namespace AlveTra.API.Domain.Produto.Mercadoria
{
    public class MercadoriaEstoque
    {
        public int RegistroMercadoria { get; set; }
        public decimal Estoque { get; set; } = 0M;
        public string RegistroTamanho { get; set; } = string.Empty;
        public int isControlarEstoque { get; set; }
    }
}
