using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Fiscal
{
    /// <summary>
    /// Entidade que representa o CFOP
    /// </summary>
    public class CFOP
    {
        /// <summary>
        /// Codigo que representa o CFOP
        /// </summary>

        [CampoBD("CodigoCFOP", TipoCampo.Int, "", true, true)]
        public int CodigoCFOP { get; set; }

        /// <summary>
        /// Nome do tipo CFOP
        /// </summary>

        [CampoBD("NomeCFOP", TipoCampo.String, "1000")]
        public string NomeCFOP { get; set; } = string.Empty;

        /// <summary>
        /// Nome de exibição do CFOP
        /// </summary>
        public string NomeExibicao { get; set; } = string.Empty;
    }
}
