/*
 * Minimal user columns (code and name); the underscore constants hold the same column names as the
 * CampoBD attributes.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class UsuarioMin
    {
        public const string _CodigoUsuario = "CodigoUsuario";
        public const string _NomeUsuario = "NomeUsuario";

        [CampoBD("CodigoUsuario", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoUsuario { get; set; }

        [CampoBD("NomeUsuario", TipoCampo.String, "100", false, false, false, "")]
        public string NomeUsuario { get; set; } = string.Empty;
    }
}
