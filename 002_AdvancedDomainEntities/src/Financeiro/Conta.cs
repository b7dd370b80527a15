/*
 * Extends ContaMin into a full receivable or payable account. It adds the entity, due date,
 * document number, notes, ledger-plan and Saida links, payee name and deletion data. Reference
 * properties and most strings start non-null.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using static Advanced.Domain.Entities.Atributos;
using System;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class Conta : ContaMin
    {
        public bool IsExcluido { get; set; }
        /// <summary>
        /// Nullable, so this field can hold null as well as 0. Its attribute passes true as the
        /// sixth argument, as the MinValue-defaulted times do.
        /// </summary>
        [CampoBD("RegistroCaixaHistorico", TipoCampo.Int, "", false, false,true)]
        public int?RegistroCaixaHistorico { get; set; }

        public bool IsBaixado { get; set; }

        /// <summary>
        /// Has no initializer and no attribute, so it stays null until assigned.
        /// </summary>
        public string Restante { get; set; }

        [CampoBD("RegistroEntidade", TipoCampo.Int, "", false, false)]
        public EntidadeMin Entidade { get; set; } = new EntidadeMin();

        /// <summary>
        /// Typed TipoCampo.Date, like ContaMin.DataConta. The deletion time below uses DateTime.
        /// </summary>
        [CampoBD("DataVencimento", TipoCampo.Date, "", false, false)]
        public DateTime DataVencimento { get; set; } = DateTime.MinValue;

        [CampoBD("NumeroDocumento", TipoCampo.String, "20", false, false)]
        public string NumeroDocumento { get; set; } = string.Empty;

        [CampoBD("Observacao", TipoCampo.String, "200", false, false)]
        public string Observacao { get; set; } = string.Empty;

        /// <summary>
        /// Starts true, matching the "1" passed as the attribute's last argument. The attribute
        /// types it as Int even though the property is a bool.
        /// </summary>
        [CampoBD("isPodeEditar",TipoCampo.Int,"",false,false,false,"1")]
        public bool isPodeEditar { get; set; } = true;

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

        [CampoBD("RegistroSaida", TipoCampo.Int, "", false, false)]
        public Saida Saida { get; set; } = new Saida();

        [CampoBD("RegistroPlanoConta", TipoCampo.Int, "", false, false)]
        public PlanoContaMin PlanoConta { get; set; } = new PlanoContaMin();

        [CampoBD("NomeRecebedor", TipoCampo.String, "200", false, false)]
        public string NomeRecebedor { get; set; } = string.Empty;
    }
}
