/*
 * An image for a product, held as a string and keyed by company and product code.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class MercadoriaImagemVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoMercadoria { get; set; }
        public String ImagemMercadoria { get; set; }
    }
}
