/*
 * Holds the two attributed fields shared by every cash-register reference: the integer code, and a
 * name whose attribute carries "25".
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class CaixaMin
    {
        [CampoBD("CodigoCaixa", TipoCampo.Int, "", true, true, false)]
        public int CodigoCaixa { get; set; }

        [CampoBD("NomeCaixa", TipoCampo.String, "25", false, false, false)]
        public string NomeCaixa { get; set; } = string.Empty;
    }
    
}
