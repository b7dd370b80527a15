/*
 * Holds the operator code and name that other records reference. As with the other short names,
 * the name's attribute carries "25".
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class OperadoraMin
    {
        [CampoBD("CodigoOperadora", TipoCampo.Int, "", true, true, false)]
        public int CodigoOperadora { get; set; }

        [CampoBD("NomeOperadora", TipoCampo.String, "25", false, false, false)]
        public string NomeOperadora { get; set; } = string.Empty;
    }
}
