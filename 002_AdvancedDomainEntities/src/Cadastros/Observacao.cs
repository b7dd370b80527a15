/*
 * Observation record with its code, name, a customer-sale flag, a selection flag and exclusion
 * data; IsExcluido and IsMarcado have no CampoBD attribute.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Observacao
    {
        [CampoBD("CodigoObservacao", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoObservacao { get; set; }

        [CampoBD("NomeObservacao", TipoCampo.String, "100", false, false, false, "")]
        public string NomeObservacao { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to true in both the initializer and the attribute's last argument "1"; keep
        /// them in step.
        /// </summary>
        [CampoBD("isComercializavelCliente", TipoCampo.Boolean, "", false, false, false, "1")]
        public bool isComercializavelCliente { get; set; } = true;

        public bool IsExcluido { get; set; }

        public bool IsMarcado { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();
    }
}
