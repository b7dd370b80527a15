/*
 * Holds the short form of an entity: code, RegistroClienteZTR, names, phone, card id and type,
 * each declared as a CampoBD column.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class EntidadeMin
    {
        [CampoBD("CodigoEntidade", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoEntidade { get; set; }

        [CampoBD("RegistroClienteZTR", TipoCampo.Int, "", false, false, false, "")]
        public int RegistroClienteZTR { get; set; }

        [CampoBD("NomeEntidade", TipoCampo.String, "100", false, false, false, "")]
        public string NomeEntidade { get; set; } = string.Empty;

        [CampoBD("RazaoSocial", TipoCampo.String, "200", false, false, false, "")]
        public string RazaoSocial { get; set; } = string.Empty;

        [CampoBD("Celular", TipoCampo.String, "20", false, false, true, "")]
        public string Celular { get; set; } = string.Empty;

        /// <summary>
        /// The value is computed on each read from NomeEntidade, a space, a newline, a space and
        /// Celular. For a name of "A" and a phone of "1", it returns "A \n 1". The property has no
        /// setter.
        /// </summary>
        [CampoBD("NomeCelular", TipoCampo.String, "115", false, false, false, "")]
        public string NomeCelular { get { return NomeEntidade + " \n " + Celular; } }

        [CampoBD("CartaoId", TipoCampo.String, "4", false, false, false, "")]
        public string CartaoId { get; set; } = string.Empty;

        [CampoBD("TipoEntidade", TipoCampo.Int, "", false, false, false, "")]
        public Entidade.Tipo TipoEntidade { get; set; }
        /// <summary>
        /// BairroPrincipal has no attribute and no initializer, so it is null until it is set.
        /// </summary>
        public string BairroPrincipal { get; set; }
    }
}
