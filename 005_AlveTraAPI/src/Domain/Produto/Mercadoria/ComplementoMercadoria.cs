/*
 * A link row that ties a product, and one of its sizes by string key, to a complement.
 */
namespace AlveTra.API.Domain.Produto.Mercadoria
{
    public class MercadoriaComplemento
    {
        public int RegistroMercadoria { get; set; }
        public int RegistroComplemento { get; set; }
        public string RegistroMercadoriaTamanho { get; set; }
    }
}
