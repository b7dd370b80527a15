/*
 * Splits a fiscal group into a minimal form and a full form. The minimal form holds only the code
 * and name, and the full form adds a note and deletion data. The nested Ext class supplies
 * column-name strings.
 */
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Domain.Entities.Fiscal
{
    public class GrupoFiscalMin
    {
        [Atributos.CampoBD("CodigoGrupoFiscal", TipoCampo.Int, "", true, true)]
        public int CodigoGrupoFiscal { get; set; }
        [Atributos.CampoBD("NomeGrupoFiscal", TipoCampo.String, "25")]
        public string NomeGrupoFiscal { get; set; } = string.Empty;
    }
    public class GrupoFiscal : GrupoFiscalMin
    {
        [Atributos.CampoBD("Observacao", TipoCampo.String, "200")]
        public string Observacao { get; set; } = string.Empty;
        /// <summary>
        /// A plain flag with no attribute; it is not derived from DataHoraExclusao and changes only
        /// when it is assigned.
        /// </summary>
        public bool IsExcluido { get; set; }
        [Atributos.CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
        [Atributos.CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

        /// <summary>Nomes das colunas usados pelo GruposFiscaisDAO.</summary>
        public static class Ext
        {
            /// <summary>
            /// Each constant gets its own identifier through nameof, so Observacao equals the
            /// string Observacao, and renaming a constant also changes the text it yields.
            /// NomeUsuarioExclusao, CodigoUsuario and NomeUsuario match no property of this class.
            /// </summary>
            public const string CodigoGrupoFiscal = nameof(CodigoGrupoFiscal), NomeGrupoFiscal = nameof(NomeGrupoFiscal), Observacao = nameof(Observacao),
                DataHoraExclusao = nameof(DataHoraExclusao), RegistroUsuarioExclusao = nameof(RegistroUsuarioExclusao), UsuarioExclusao = nameof(UsuarioExclusao),
                NomeUsuarioExclusao = nameof(NomeUsuarioExclusao), CodigoUsuario = nameof(CodigoUsuario), NomeUsuario = nameof(NomeUsuario);
        }
    }
}
