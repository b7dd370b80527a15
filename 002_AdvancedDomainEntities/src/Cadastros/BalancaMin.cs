/*
 * Carries the smallest set of scale fields (code, name and IP), each declared as a CampoBD column.
 * Balanca inherits these fields and adds the connection settings.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class BalancaMin
    {
        [CampoBD("CodigoBalanca", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoBalanca { get; set; }
        [CampoBD("NomeBalanca", TipoCampo.String, "25", false, false, false, "")]
        public string NomeBalanca { get; set; } = string.Empty;
        [CampoBD("IP", TipoCampo.String, "25", false, false, false, "")]
        public string IP { get; set; } = string.Empty;
    }
}
