/*
 * Defines a fiscal unit keyed by a short string code instead of an int. It holds a name, a
 * deletion flag, a deletion time and the user who deleted it.
 */
using System;
using static Advanced.Domain.Entities.Atributos;
using Advanced.Domain.Entities.Cadastros;
namespace Advanced.Domain.Entities.Fiscal
{
    public partial class Unidade
    {
        public bool IsExcluido { get; set; }

        /// <summary>
        /// Unlike the integer Codigo properties, whose attributes pass true, true, this one passes
        /// true, false and carries "6".
        /// </summary>
        [CampoBD("CodigoUnidade", TipoCampo.String, "6", true, false, false)]
        public string CodigoUnidade { get; set; } = string.Empty;

        [CampoBD("NomeUnidade", TipoCampo.String, "50", false, false, false)]
        public string NomeUnidade { get; set; } = string.Empty;

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
    }
}
