/*
 * Holds one combination of NCM, CEST and unit code with a description; every property defaults to
 * an empty string.
 */
namespace Advanced.Domain.Entities.Fiscal
{
    public class NCMCESTUnidade
    {
        /// <summary>
        /// The three code columns pass an extra true argument that Descricao lacks; their lengths
        /// are 8, 7 and 6.
        /// </summary>
        [Atributos.CampoBD("CodigoNCM", TipoCampo.String, "8", true)]
        public string CodigoNCM { get; set; } = string.Empty;

        [Atributos.CampoBD("CodigoCEST", TipoCampo.String, "7", true)]
        public string CodigoCEST { get; set; } = string.Empty;

        [Atributos.CampoBD("CodigoUnidade", TipoCampo.String, "6", true)]
        public string CodigoUnidade { get; set; } = string.Empty;  

        [Atributos.CampoBD("Descricao", TipoCampo.String, "1000")]
        public string Descricao { get; set; } = string.Empty;
    }
}
