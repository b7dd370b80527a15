/*
 * Minimal printer record: the code, name, port and IP columns, plus IsPdf, which has no CampoBD
 * attribute.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class ImpressoraMin
    {
        /// <summary>
        /// The only field here with both of its first two flags set to true.
        /// </summary>
        [CampoBD("CodigoImpressora", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoImpressora { get; set; }

        [CampoBD("NomeImpressora", TipoCampo.String, "100", false, false, false, "")]
        public string NomeImpressora { get; set; } = string.Empty;

        [CampoBD("PortaImpressora", TipoCampo.String, "200", false, false, false, "")]
        public string PortaImpressora { get; set; } = string.Empty;

        [CampoBD("IP", TipoCampo.String, "50", false, false, false, "")]
        public string IP { get; set; } = string.Empty;

        public bool IsPdf { get; set; }
    }
}
