/*
 * Extends TabelaPrecoMin with deletion data to form the full price-table record.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Atributos;
using System;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class TabelaPreco : TabelaPrecoMin
    {
        /// <summary>
        /// Gathers name strings that match the CodigoTabelaPreco, NomeTabelaPreco and
        /// DataHoraExclusao attribute names.
        /// </summary>
        public static class Fields
        {
            public const string CodigoTabelaPreco = "CodigoTabelaPreco", NomeTabelaPreco = "NomeTabelaPreco", DataHoraExclusao = "DataHoraExclusao";
        }

        public bool IsExcluido { get; set; }
        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
    }
}
