/*
 * Describes one code entry whose TipoCST selects ICMS, IPI, PIS or COFINS; the three mapped
 * properties pair column names with TipoCampo kinds, while NomeExibicao has no mapping.
 */
namespace Advanced.Domain.Entities.Fiscal
{
    public class CST
    {
        [Atributos.CampoBD("TipoCST", TipoCampo.Int, "", true, false)]
        public Tipo TipoCST { get; set; }
        [Atributos.CampoBD("CodigoCST", TipoCampo.String, "4", true, false)]
        public string CodigoCST { get; set; } = string.Empty;
        [Atributos.CampoBD("NomeCST", TipoCampo.String, "300")]
        public string NomeCST { get; set; } = string.Empty;
        public string NomeExibicao { get; set; } = string.Empty;
        /// <summary>
        /// No member is 0, so a new CST holds a TipoCST of 0 that matches no named value until one
        /// is assigned.
        /// </summary>
        public enum Tipo
        {
            ICMS = 1,
            IPI = 2,
            PIS = 3,
            COFINS = 4,
        }
    }
}
