/*
 * Describes an address tied to a city and an entity. Its street, number, neighborhood, complement,
 * CEP and delivery-fee flag are declared as CampoBD columns. Bairro here is free text of size 100,
 * not a Bairro object.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Endereco
    {
        /// <summary>
        /// CodigoVerificacao has no CampoBD attribute, so it is not among the declared columns.
        /// </summary>
        public int CodigoVerificacao { get; set; }

        [CampoBD("CodigoEndereco", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoEndereco { get; set; }

        [CampoBD("RegistroEnderecoZTR", TipoCampo.Int, "", false, false, false, "")]
        public int RegistroEnderecoZTR { get; set; }

        /// <summary>
        /// isPrincipal has no attribute either, and it starts false.
        /// </summary>
        public bool isPrincipal { get; set; }

        [CampoBD("NomeEndereco", TipoCampo.String, "250", false, false, false, "")]
        public string NomeEndereco { get; set; } = string.Empty;

        [CampoBD("Bairro", TipoCampo.String, "100", false, false, false, "")]
        public string Bairro { get; set; } = string.Empty;

        [CampoBD("Numero", TipoCampo.String, "10", false, false, false, "")]
        public string Numero { get; set; } = string.Empty;

        [CampoBD("RegistroCidade", TipoCampo.Int, "", false, false, false, "")]
        public Cidade Cidade { get; set; } = new();

        [CampoBD("Complemento", TipoCampo.String, "1000", false, false, false, "")]
        public string Complemento { get; set; } = string.Empty;

        [CampoBD("CEP", TipoCampo.String, "10", false, false, false, "")]
        public string CEP { get; set; } = string.Empty;

        /// <summary>
        /// The EntidadeMin reference is declared as an Int column named RegistroEntidade, and it
        /// starts as a new instance.
        /// </summary>
        [CampoBD("RegistroEntidade", TipoCampo.Int, "", false, false, false, "")]
        public EntidadeMin Entidade { get; set; } = new();

        /// <summary>
        /// The flag starts true, so a new address is marked to charge the delivery fee until the
        /// flag is cleared.
        /// </summary>
        [CampoBD("CobrarTaxaEntrega", TipoCampo.Int, "", false, false, false, "")]
        public bool CobrarTaxaEntrega { get; set; } = true;
    }
}
