/*
 * Holds one action on a delivery order: the new status, the reason for it, the order itself and a
 * returned text.
 */
using Advanced.Domain.Entities.VellaVik;

namespace Advanced.Domain.Entities
{
    public class AcaoVellaVik
    {
        public StatusPedido Status { get; set; }
        public Vendas.Pedido Delivery { get; set; } = new Vendas.Pedido();
        public string MotivoStatus { get; set; } = string.Empty;
        public string Retorno { get; set; } = string.Empty;
    }
}
