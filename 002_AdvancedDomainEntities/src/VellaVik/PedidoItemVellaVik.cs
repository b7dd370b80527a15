/*
 * Holds one order line item in the VellaVik shape: its quantity, price, size, promotional quantity
 * and price, and extra charge. It also holds the item's extra merchandise, complements and
 * observations. Pedido.Item's constructor copies these fields and uses this class's formatted name
 * as its grouping label.
 */
using System.Linq;

namespace Advanced.Domain.Entities.VellaVik
{
    public class PedidoItemVellaVik
    {
        public int CodigoItem { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }
        public DateTime DataHoraItem { get; set; }
        public string RegistroTamanho { get; set; } = string.Empty;
        public string Observacao { get; set; } = string.Empty;
        public decimal Acrescimo { get; set; }
        public decimal QuantidadePromocao { get; set; }
        public decimal PrecoPromocao { get; set; }

        public ICollection<PedidoItemMercadoriaVellaVik> Mercadorias { get; set; } = new List<PedidoItemMercadoriaVellaVik>();
        public ICollection<PedidoItemComplementoVellaVik> Complementos { get; set; } = new List<PedidoItemComplementoVellaVik>();
        public ICollection<PedidoItemObservacaoVellaVik> Observacoes { get; set; } = new List<PedidoItemObservacaoVellaVik>();
        public MercadoriaVellaVik Mercadoria { get; set; } = new MercadoriaVellaVik();

        public string FormatarNomeMercadoriaPedido()
        {
            // Without extra merchandise, the name is the main merchandise alone. The size is added
            // in parentheses only when RegistroTamanho is non-empty, with no space before it.
            if (!Mercadorias.Any() && string.IsNullOrEmpty(RegistroTamanho))
            {
                return Mercadoria.NomeMercadoria;
            }
            else if (!Mercadorias.Any() && !string.IsNullOrEmpty(RegistroTamanho))
            {
                return Mercadoria.NomeMercadoria + "(" + RegistroTamanho + ")";
            }
            else
            {
                // With extra merchandise, each flavour gets the fraction 1/N, where N is the
                // number of extras plus the main one, and every part shows the item's own size.
                // For example, main "Calabresa", size "G" and one extra "Mussarela" give "1/2
                // Calabresa(G) 1/2 Mussarela(G) ", including the trailing space.
                string strCompleta = $"1/{Mercadorias.Count + 1} {Mercadoria.NomeMercadoria}({RegistroTamanho}) ";
                foreach (var itemMerc in Mercadorias)
                {
                    strCompleta += $"1/{Mercadorias.Count + 1} {itemMerc.NomeMercadoria}({RegistroTamanho}) ";
                }

                return strCompleta;
            }
        }
    }
}
