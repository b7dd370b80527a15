/*
 * Holds the ledger-plan code, kind and name that Conta and PlanoConta reference. The kind is a
 * Tipo stored as Int, and the name's attribute carries "100".
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class PlanoContaMin
    {
        [CampoBD("CodigoPlanoConta", TipoCampo.Int, "", true, true, false)]
        public int CodigoPlanoConta { get; set; }

        [CampoBD("TipoPlanoConta", TipoCampo.Int, "", false, false, false)]
        public Tipo TipoPlanoConta { get; set; }

        [CampoBD("NomePlanoConta", TipoCampo.String, "100", false, false, false)]
        public string NomePlanoConta { get; set; } = string.Empty;
    }
}
