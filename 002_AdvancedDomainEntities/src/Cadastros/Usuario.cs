/*
 * Full user record extending UsuarioMin: password, default cash register and history, ticket
 * printer, last desktop and mobile access with their versions, and exclusion data. Related records
 * (CaixaMin, Caixa.Historico, ImpressoraMin, UsuarioMin) sit behind Int columns and start as new
 * instances rather than null. Properties without CampoBD (the Str texts, IsMarcado, IsExcluido)
 * carry no column description.
 */
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Usuario : UsuarioMin
    {
        [CampoBD("SenhaUsuario", TipoCampo.String, "100", false, false, false, "")]
        public string SenhaUsuario { get; set; } = string.Empty;

        [CampoBD("RegistroCaixaPadrao", TipoCampo.Int, "", false, false, false, "")]
        public CaixaMin CaixaPadrao { get; set; } = new();

        [CampoBD("RegistroCaixaHistoricoPadrao", TipoCampo.Int, "", false, false, false, "")]
        public Caixa.Historico CaixaHistoricoPadrao { get; set; } = new();

        [CampoBD("RegistroImpressoraTicket", TipoCampo.Int, "", false, false, false, "")]
        public ImpressoraMin ImpressoraTicket { get; set; } = new();

        [CampoBD("DataHoraUltimoAcesso", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraUltimoAcesso { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Text companion to DataHoraUltimoAcesso, with no CampoBD attribute; nothing in this class
        /// keeps the two in step.
        /// </summary>
        public string DataHoraUltimoAcessoStr { get; set; } = string.Empty;

        [CampoBD("DataHoraUltimoAcessoMobile", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraUltimoAcessoMobile { get; set; } = DateTime.MinValue;
        /// <summary>
        /// As with DataHoraUltimoAcessoStr, this is set separately from the DateTime above it.
        /// </summary>
        public string DataHoraUltimoAcessoMobileStr { get; set; } = string.Empty;

        [CampoBD("VersaoSistema", TipoCampo.String, "20", false, false, false, "")]
        public string VersaoSistema { get; set; } = string.Empty;

        [CampoBD("VersaoMobile", TipoCampo.String, "20", false, false, false, "")]
        public string VersaoMobile { get; set; } = string.Empty;

        [CampoBD("TempoMaximoExclusaoItem", TipoCampo.Int, "", false, false, false, "")]
        public int TempoMaximoExclusaoItem { get; set; }

        [CampoBD("isExibirMensagemTemporariaComandas", TipoCampo.Boolean, "", false, false, false, "1")]
        public bool isExibirMensagemTemporariaComandas { get; set; } = true;

        [CampoBD("VisualizarPainel", TipoCampo.Int, "", false, false, false, "")]
        public int VisualizarPainel { get; set; }

        /// <summary>
        /// IsMarcado and IsExcluido have no CampoBD attribute, unlike the exclusion columns below.
        /// </summary>
        public bool IsMarcado { get; set; }
        public bool IsExcluido { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();

        /// <summary>
        /// Repeats the values of UsuarioMin's _CodigoUsuario and _NomeUsuario constants, so either
        /// set of names gives the same column.
        /// </summary>
        public static class Prop
        {
            public const string CodigoUsuario = "CodigoUsuario";
            public const string NomeUsuario = "NomeUsuario";
        }
    }
}
