/*
 * A neighbourhood entry for a company: its name, city reference, delivery fee and whether delivery
 * there is enabled.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class BairroVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public String NomeBairro { get; set; }
        public int RegistroCidade { get; set; }
        public decimal ValorTaxaEntregaDelivery { get; set; }
        public bool isHabilitado { get; set; }
    }
}
