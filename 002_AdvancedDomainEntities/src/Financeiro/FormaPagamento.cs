/*
 * Extends FormaPagamentoMin into the full payment-form record. It adds convenio, export and hide
 * flags, a fiscal type code, a shortcut, deletion data and an Abatimento. Valor, IsMarcado,
 * IsExcluido, Registro, IsEditar, NomeFormaPagamentoAntigo and Abatimento carry no attribute.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Atributos;
using System;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class FormaPagamento : FormaPagamentoMin
    {
        public decimal Valor { get; set; }

        [CampoBD("isConvenio", TipoCampo.Int, "", false, false, false)]
        public bool isConvenio { get; set; }

        [CampoBD("NaoExportar", TipoCampo.Int, "", false, false, false)]
        public bool NaoExportar { get; set; }
        
        public bool IsMarcado { get; set; }
        
        public bool IsExcluido { get; set; }
        
        public int Registro { get; set; }
        
        public bool IsEditar { get; set; }

        [CampoBD("OcultarNaFrenteCaixa", TipoCampo.Int, "", false, false, false)]
        public bool OcultarNaFrenteCaixa { get; set; }
        /// <summary>
        /// Holds a previous name next to NomeFormaPagamento. Nothing in this class fills it when
        /// the name changes.
        /// </summary>
        public string NomeFormaPagamentoAntigo { get; set; } = string.Empty;

        /// <summary>
        /// Its attribute passes "2" in the position where the name fields pass "25".
        /// </summary>
        [CampoBD("TipoFormaPagamentoNF", TipoCampo.String, "2", false, false, false)]
        public string TipoFormaPagamentoNF { get; set; } = string.Empty;

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

        [CampoBD("Atalho", TipoCampo.String, "10", false, false, false)]
        public string Atalho { get; set; } = string.Empty;
        public Vendas.Abatimento Abatimento { get; set; } = new Vendas.Abatimento();
    }
}
