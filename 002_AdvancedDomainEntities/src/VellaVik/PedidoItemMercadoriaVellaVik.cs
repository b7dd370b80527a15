/*
 * A product line of an order, given by code and name.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class PedidoItemMercadoriaVellaVik
    {
        public int CodigoMercadoria { get; set; }
        public String NomeMercadoria { get; set; }
    }
}
