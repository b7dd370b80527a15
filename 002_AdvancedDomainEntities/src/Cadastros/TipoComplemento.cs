/*
 * TipoComplemento extends TipoComplementoMin with a sellability flag and exclusion data, and each
 * stored property is tagged with a CampoBD column description. Prop gathers column-name constants
 * to use in place of literal strings.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class TipoComplemento : TipoComplementoMin
    {
        [CampoBD("isComercializavelCliente", TipoCampo.Boolean, "", false, false, false, "1")]
        public bool isComercializavelCliente { get; set; } = true;

        /// <summary>
        /// Has no CampoBD attribute, unlike the exclusion fields beside it.
        /// </summary>
        public bool IsExcluido { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();

        public static class Prop
        {
            public const string CodigoTipoComplemento = "CodigoTipoComplemento";
            public const string NomeTipoComplemento = "NomeTipoComplemento";
            public const string OrdemExibicao = "OrdemExibicao";
            public const string QuantidadeMaximaComplementos = "QuantidadeMaximaComplementos";
            public const string AcrescimoAposQuantidadeMaximaComplementos = "AcrescimoAposQuantidadeMaximaComplementos";
            public const string DataHoraExclusao = "DataHoraExclusao";
        }
    }
}
