/*
 * A status change to send for an order, with its reason and a discount amount.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class EnviarStatusVellaVik
    {
        public int CodigoPedido { get; set; }
        public StatusPedido Status { get; set; }
        public String MotivoStatus { get; set; }
        public decimal Desconto { get; set; }
    }
}
