/*
 * Holds process-wide static state for the partial Connection class: three private strings that
 * start empty, a public list of CampoBD entries, and a three-member command-kind enum.
 */
using static Advanced.Domain.Entities.Atributos;
using MySqlConnector;
using System.Collections.Generic;

namespace Advanced.Repository
{
    public static partial class Connection
    {
        private static string PathImportacao { get; set; } = string.Empty;
        private static string BaseCaminho { get; set; } = string.Empty;
        private static string NomeArquivo { get; set; } = string.Empty;
        /// <summary>
        /// Static and publicly settable, so every caller shares this one list; it starts empty
        /// rather than null.
        /// </summary>
        public static List<CampoBD> ListaCamposExistentes { get; set; } = new List<CampoBD>();

        /// <summary>
        /// The explicit values 0 to 2 keep each member's integer value fixed even if members are
        /// reordered.
        /// </summary>
        public enum TipoComando
        {
            ExecuteNonQuery = 0,
            ExecuteScalar = 1,
            ExecuteDataTable = 2,
        }
    }
}
