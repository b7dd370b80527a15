/*
 * Extends PlanoContaMin into a ledger-plan entry with notes, a parent reference of the same base
 * type, and deletion data. It also has several unattributed values and dates.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Atributos;
using System;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class PlanoConta : PlanoContaMin
    {
        /// <summary>
        /// ValorPagar, ValorReceber, CodigoConta, IsExcluido, DataLancamento and Vencimento carry
        /// no attribute.
        /// </summary>
        public decimal ValorPagar { get; set; }

        public decimal ValorReceber { get; set; }

        public int CodigoConta { get; set; }

        public bool IsExcluido { get; set; }

        [CampoBD("Observacao", TipoCampo.String, "200", false, false)]
        public string Observacao { get; set; } = string.Empty;

        /// <summary>
        /// A new entry gets an empty parent with code 0. An entry whose parent has not been set
        /// therefore holds a non-null object whose code is 0.
        /// </summary>
        [CampoBD("RegistroPlanoContaPai", TipoCampo.Int, "", false, false)]
        public PlanoContaMin PlanoContaPai { get; set; } = new PlanoContaMin();

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

        public DateTime DataLancamento { get; set; } = DateTime.MinValue;

        public DateTime Vencimento { get; set; } = DateTime.MinValue;
    }
}
