/*
 * Holds a neighborhood record: its name, the city it belongs to, a delivery fee and an enabled
 * flag, with each stored value declared by a CampoBD attribute.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Bairro
    {
        [CampoBD("NomeBairro", TipoCampo.String, "50",true, false, false, "")]
        public string NomeBairro { get; set; } = string.Empty;

        /// <summary>
        /// The Cidade object is declared as an Int column named RegistroCidade, and it starts as a
        /// new Cidade rather than null.
        /// </summary>
        [CampoBD("RegistroCidade", TipoCampo.Int, "", true, false, false, "")]
        public Cidade Cidade { get; set; } = new();

        public Bairro() { }

        public Bairro(string nome, decimal valorTaxaDelivery, bool _isHabilitado, Cidade cidade)
        {
            NomeBairro = nome;
            ValorTaxaEntregaDelivery = valorTaxaDelivery;
            isHabilitado = _isHabilitado;
            Cidade = cidade;
        }

        [CampoBD("ValorTaxaEntregaDelivery", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal ValorTaxaEntregaDelivery { get; set; }

        [CampoBD("isHabilitado", TipoCampo.Int, "", false, false, false, "")]
        public bool isHabilitado { get; set; }
    }
}
