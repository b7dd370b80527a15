/*
 * Describes a group of categories: its code, name, a limit on additional items and a charging
 * rule, all declared as CampoBD columns.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class CategoriaGrupo
    {
        [CampoBD("CodigoGrupo", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoGrupo { get; set; }

        /// <summary>
        /// NomeGrupo has no initializer, so it is null until it is assigned.
        /// </summary>
        [CampoBD("NomeGrupo", TipoCampo.String, "50", false, false, false, "")]
        public string NomeGrupo { get; set; }

        [CampoBD("QuantidadeMaximaAdicional", TipoCampo.Int, "", false, false, false, "1")]
        public int QuantidadeMaximaAdicional { get; set; }

        [CampoBD("TipoCobranca", TipoCampo.Int, "", false, false, false, "0")]
        public TipoCobrancaMercadoriasAdicionais TipoCobranca { get; set; }
    }
}
