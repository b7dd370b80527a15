/*
 * Records one payment document against an account, nested as Conta.Documento. It holds a value,
 * discount, surcharge, timestamp, payment form, a charged flag and deletion data. It points back
 * to its account through a ContaMin rather than a full Conta.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Atributos;
using System;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class Conta
    {
        public partial class Documento
        {
            [CampoBD("CodigoDocumento", TipoCampo.Int, "", true, true, false)]
            public int CodigoDocumento { get; set; }

            /// <summary>
            /// Desconto, Acrescimo and Valor are kept as separate fields. This class computes no
            /// net amount from them; for example, 100 - 5 + 2 = 97 would have to be worked out
            /// elsewhere.
            /// </summary>
            [CampoBD("Desconto", TipoCampo.Decimal, "", false, false, false)]
            public decimal Desconto { get; set; }

            [CampoBD("Acrescimo", TipoCampo.Decimal, "", false, false, false)]
            public decimal Acrescimo { get; set; }

            [CampoBD("Valor", TipoCampo.Decimal, "", false, false, false)]
            public decimal Valor { get; set; }

            [CampoBD("RegistroConta", TipoCampo.Int, "", false, false, false)]
            public ContaMin Conta { get; set; } = new ContaMin();

            [CampoBD("DataHoraDocumento", TipoCampo.DateTime, "", false, false, false)]
            public DateTime DataHoraDocumento { get; set; } = DateTime.MinValue;

            /// <summary>
            /// Defaults to true, matching the "1" passed as the attribute's last argument, which is
            /// the same pattern as Conta.isPodeEditar.
            /// </summary>
            [CampoBD("isCobrado", TipoCampo.Int, "", false, false, false,"1")]
            public bool isCobrado { get; set; } = true;

            /// <summary>
            /// Not attributed; among the deletion members, only DataHoraExclusao and
            /// UsuarioExclusao are.
            /// </summary>
            public bool IsExcluido { get; set; }

            [CampoBD("RegistroFormaPagamento", TipoCampo.Int, "", false, false, false)]
            public FormaPagamentoMin FormaPagamento { get; set; } = new FormaPagamentoMin();

            [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
            public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

            [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
            public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
        }
    }
}
