/*
 * Describes a city by its code, IBGE code, name and a state field of size 2, each declared as a
 * CampoBD column.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Cidade
    {
        [CampoBD("CodigoCidade", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoCidade { get; set; }

        [CampoBD("CodigoIBGE", TipoCampo.Int, "", false, false, false, "")]
        public int CodigoIBGE { get; set; }

        [CampoBD("NomeCidade", TipoCampo.String, "100", false, false, false, "")]
        public string NomeCidade { get; set; } = string.Empty;

        [CampoBD("Estado", TipoCampo.String, "2", false, false, false, "")]
        public string Estado { get; set; } = string.Empty;


        /// <summary>
        /// Prop holds string constants equal to the names of two properties. Renaming either
        /// property does not change its constant, so both must be edited together.
        /// </summary>
        public static class Prop
        {
            public const string CodigoCidade = "CodigoCidade";
            public const string CodigoIBGE = "CodigoIBGE";
        }
    }
}
