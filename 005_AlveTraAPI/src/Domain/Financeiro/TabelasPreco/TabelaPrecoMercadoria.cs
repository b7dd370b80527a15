/*
 * The price of one product in one price table, per size. The size key is a string, unlike the
 * integer keys for table and product.
 */
namespace AlveTra.API.Domain.Financeiro.TabelasPreco
{
    public class TabelaPrecoMercadoria
    {
        public int RegistroTabelaPreco { get; set; }
        public int RegistroMercadoria { get; set; }
        public string RegistroTamanho { get; set; } = string.Empty;
        public decimal Preco { get; set; }
        public int isExcluido { get; set; }
    }
}
