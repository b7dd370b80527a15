/*
 * Extends OperadoraMin with the operator's fee rate and deletion data.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Atributos;
using System;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class Operadora : OperadoraMin
    {
        public bool IsExcluido { get; set; }

        /// <summary>
        /// The attribute passes "0.000" as its last argument, in the position where isPodeEditar
        /// and isCobrado pass "1". The property itself starts at 0.
        /// </summary>
        [CampoBD("TaxaOperadora", TipoCampo.Decimal, "", false, false, false,"0.000")]
        public decimal TaxaOperadora { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
    }
}
