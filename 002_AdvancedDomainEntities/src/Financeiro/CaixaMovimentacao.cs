/*
 * Models a single cash movement, nested as Caixa.Movimentacao. A movement is linked to a register
 * period (Historico), a payment form and a Saida, and carries a value, net profit, acquirer fee
 * and deletion data. Its name constants are the values that Caixa's own constants copy. The
 * movement kind is stored as a plain int, so values from either enum here can be cast into it.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using static Advanced.Domain.Entities.Atributos;
using System;

namespace Advanced.Domain.Entities.Financeiro
{
    /// <summary>
    /// Entrada is 1 and Saida is 2. These are the same numbers as Movimentacao.Tipo's Receita and
    /// Despesa, so a cast from either enum writes the same integer.
    /// </summary>
    public enum enumMovimentacaoTipo { Entrada = 1, Saida = 2 }

    public partial class Caixa
    {
        public partial class Movimentacao
        {
            public enum Tipo { Receita = 1, Despesa = 2 }
            /// <summary>
            /// These strings equal the attribute names on this class's properties; Caixa reuses
            /// them through its own constants.
            /// </summary>
            public const string _CodigoCaixaMovimentacao = "CodigoCaixaMovimentacao", _RegistroCaixaHistorico = "RegistroCaixaHistorico", _RegistroFormaPagamento = "RegistroFormaPagamento", _Valor = "Valor", _LucroLiquido = "LucroLiquido";
            public const string _Observacao = "Observacao", _TipoMovimentacao = "TipoMovimentacao", _DataHoraMovimentacao = "DataHoraMovimentacao", _RegistroSaida = "RegistroSaida", _DataHoraExclusao = "DataHoraExclusao", _RegistroUsuarioExclusao = "RegistroUsuarioExclusao", _MotivoExclusao = "MotivoExclusao";

            [CampoBD("CodigoCaixaMovimentacao", TipoCampo.Int, "", true, true, false)]
            public int CodigoCaixaMovimentacao { get; set; }

            [CampoBD("DataHoraMovimentacao", TipoCampo.DateTime, "", false, false, false)]
            public DateTime DataHoraMovimentacao { get; set; } = DateTime.MinValue;

            [CampoBD("Valor", TipoCampo.Decimal, "", false, false, false)]
            public decimal Valor { get; set; }

            [CampoBD("LucroLiquido", TipoCampo.Decimal, "", false, false, false)]
            public decimal LucroLiquido { get; set; }

            [CampoBD("Observacao", TipoCampo.String, "250", false, false, false)]
            public string Observacao { get; set; } = string.Empty;

            /// <summary>
            /// Held as an int rather than an enum. For example, (int)Tipo.Despesa stores 2. Nothing
            /// in the class rejects values other than 1 or 2.
            /// </summary>
            [CampoBD("TipoMovimentacao", TipoCampo.Int, "", false, false, false)]
            public int TipoMovimentacao { get; set; }

            /// <summary>
            /// The credenciadora code and fee are attributed here. Caixa keeps their names as
            /// literal constants.
            /// </summary>
            [CampoBD("RegistroCredenciadora", TipoCampo.Int, "", false, false, false)]
            public int RegistroCredenciadora { get; set; }

            [CampoBD("TaxaCredenciadora", TipoCampo.Decimal, "", false, false, false)]
            public decimal TaxaCredenciadora { get; set; }

            /// <summary>
            /// RegistroEntregador, TaxaEntrega and IsExcluido carry no CampoBD attribute, so they
            /// sit outside the attributed set.
            /// </summary>
            public int RegistroEntregador { get; set; }

            public decimal TaxaEntrega { get; set; }

            public bool IsExcluido { get; set; }

            [CampoBD("RegistroFormaPagamento", TipoCampo.Int, "", false, false, false)]
            public FormaPagamentoMin FormaPagamento { get; set; } = new FormaPagamentoMin();

            /// <summary>
            /// Like the other references here, this starts as a new object, so a movement that has
            /// no Saida yet still holds a non-null instance.
            /// </summary>
            [CampoBD("RegistroSaida", TipoCampo.Int, "", false, false, false)]
            public Saida Saida { get; set; } = new Saida();

            /// <summary>
            /// Links to the register period. A new movement starts with an empty Historico whose
            /// CodigoCaixaHistorico is 0.
            /// </summary>
            [CampoBD("RegistroCaixaHistorico", TipoCampo.Int, "", false, false, false)]
            public Caixa.Historico CaixaHistorico { get; set; } = new Caixa.Historico();

            [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
            public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

            [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
            public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

            /// <summary>
            /// MotivoExclusao, DataHoraExclusao and UsuarioExclusao are the three deletion fields
            /// named by the constants above.
            /// </summary>
            [CampoBD("MotivoExclusao", TipoCampo.String, "250", false, false, false)]
            public string MotivoExclusao { get; set; } = string.Empty;
        }
    }
}
