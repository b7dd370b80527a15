/*
 * Holds the price-table code and a name whose attribute carries "25"; this is the part that other
 * records reference.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class TabelaPrecoMin
    {
        [CampoBD("CodigoTabelaPreco", TipoCampo.Int, "", true, true, false)]
        public int CodigoTabelaPreco { get; set; }

        [CampoBD("NomeTabelaPreco", TipoCampo.String, "25", false, false, false)]
        public string NomeTabelaPreco { get; set; } = string.Empty;
    }
}
