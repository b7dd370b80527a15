/*
 * Describes one opening-to-closing period of a cash register, nested in Caixa as Historico. It
 * holds opening and closing balances and times and a CaixaMin reference. Both times start at
 * DateTime.MinValue, and their attributes pass true as the sixth argument.
 */
using static Advanced.Domain.Entities.Atributos;
using System;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class Caixa
    {
        public partial class Historico
        {
            [CampoBD("CodigoCaixaHistorico", TipoCampo.Int, "", true, true, false)]
            public int CodigoCaixaHistorico { get; set; }

            [CampoBD("SaldoInicial", TipoCampo.Decimal, "", false, false, false)]
            public decimal SaldoInicial { get; set; }

            [CampoBD("SaldoFinal", TipoCampo.Decimal, "", false, false, false)]
            public decimal SaldoFinal { get; set; }

            /// <summary>
            /// Stored under RegistroCaixa as an Int. A new Historico gets an empty CaixaMin whose
            /// CodigoCaixa is 0 until it is assigned.
            /// </summary>
            [CampoBD("RegistroCaixa", TipoCampo.Int, "", false, false, false)]
            public CaixaMin Caixa { get; set; } = new CaixaMin();

            [CampoBD("DataHoraAbertura", TipoCampo.DateTime, "", false, false, true)]
            public DateTime DataHoraAbertura { get; set; } = DateTime.MinValue;

            [CampoBD("DataHoraFechamento", TipoCampo.DateTime, "", false, false, true)]
            public DateTime DataHoraFechamento { get; set; } = DateTime.MinValue;

            /// <summary>
            /// Has no attribute, and nothing in this class keeps it in step with
            /// DataHoraFechamento.
            /// </summary>
            public string DataHoraFechamentoStr { get; set; } = string.Empty;
        }
    }
}
