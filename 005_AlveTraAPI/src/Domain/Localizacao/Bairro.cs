/*
 * A neighbourhood with an optional name, linked to a city by integer key, which carries its own
 * delivery fee value.
 */
namespace AlveTra.API.Domain.Localizacao
{
    public class Bairro
    {
        public string? NomeBairro { get; set; }
        public int RegistroCidade { get; set; }
        /// <summary>
        /// TAXA ADICIONAL BAIRRO
        /// </summary>
        public decimal ValorTaxaEntregaDelivery { get; set; }

    }
}
