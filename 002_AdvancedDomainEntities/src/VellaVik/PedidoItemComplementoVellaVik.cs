/*
 * A complement chosen for an order item: its reference, an integer charged flag, the quantity, the
 * value and the name.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class PedidoItemComplementoVellaVik
    {
        public int RegistroComplemento { get; set; }
        public int isCobrado { get; set; }
        public int Quantidade { get; set; }
        public decimal ValorComplemento { get; set; }
        public String NomeComplemento { get; set; }
    }
}
