/*
 * Carries the smallest set of complement columns (code, name and value), which Complemento
 * inherits.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class ComplementoMin
    {
        [CampoBD("CodigoComplemento", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoComplemento { get; set; }

        [CampoBD("NomeComplemento", TipoCampo.String, "50", false, false, false, "")]
        public string NomeComplemento { get; set; } = string.Empty;

        [CampoBD("ValorComplemento", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal ValorComplemento { get; set; }


        /// <summary>
        /// IsMarcado has no CampoBD attribute and starts false.
        /// </summary>
        public bool IsMarcado { get; set; }
    }
}
