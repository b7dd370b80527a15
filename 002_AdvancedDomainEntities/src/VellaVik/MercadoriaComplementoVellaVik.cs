/*
 * Links a product to a complement type, optionally for one size given as text.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class MercadoriaComplementoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int RegistroMercadoria { get; set; } 
        public int RegistroTipoComplemento { get; set; } 
        public String RegistroMercadoriaTamanho { get; set; }
    }
}
