/*
 * Minimal complement-type columns, each mapped through CampoBD: code, name, display order, a
 * maximum complement count and the amount added once that maximum is passed.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class TipoComplementoMin
    {
        /// <summary>
        /// TipoComplemento.Prop holds constants matching these five column names, so renaming a
        /// column means changing both places.
        /// </summary>
        [CampoBD("CodigoTipoComplemento", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoTipoComplemento { get; set; }

        [CampoBD("NomeTipoComplemento", TipoCampo.String, "100", false, false, false, "")]
        public string NomeTipoComplemento { get; set; } = string.Empty;

        [CampoBD("OrdemExibicao", TipoCampo.Int, "", false, false, false, "")]
        public int OrdemExibicao { get; set; }

        [CampoBD("QuantidadeMaximaComplementos", TipoCampo.Int, "", false, false, false, "")]
        public int QuantidadeMaximaComplementos { get; set; }

        [CampoBD("AcrescimoAposQuantidadeMaximaComplementos", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal AcrescimoAposQuantidadeMaximaComplementos { get; set; }
    }
}
