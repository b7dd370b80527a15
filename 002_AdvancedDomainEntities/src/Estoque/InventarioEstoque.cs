/*
 * Carries one inventory line per goods code with unit, cost, quantity, total, NCM and CST;
 * ValorTotal is stored as assigned, not derived from PrecoCusto and Quantidade.
 */
namespace Advanced.Domain.Entities.Estoque
{
    public class InventarioEstoque
    {
        public int CodigoMercadoria { get; set; }
        public string NomeMercadoria { get; set; } = string.Empty;
        public string Unidade { get; set; } = string.Empty;
        public decimal PrecoCusto { get; set; }
        public decimal Quantidade { get; set; }
        public decimal ValorTotal { get; set; }
        public string NCM { get; set; } = string.Empty;
        public string CST { get; set; } = string.Empty;
    }
}
