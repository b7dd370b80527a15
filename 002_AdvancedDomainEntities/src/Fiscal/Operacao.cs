/*
 * Defines a fiscal operation in two layers. OperacaoMin holds the auto-increment key and the name,
 * and Operacao adds the movement type, CFOP, note purpose and deletion data. Both enums start at
 * 1, and their Display names supply readable labels.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Atributos;
using System.ComponentModel.DataAnnotations;

namespace Advanced.Domain.Entities.Fiscal
{
    public class OperacaoMin
    {
        #region Propriedades

        [CampoBD("CodigoOperacao", TipoCampo.Int, isPrimaryKey: true, isAutoIncrement: true)]
        public int CodigoOperacao { get; set; }

        [CampoBD("NomeOperacao", TipoCampo.String, "60")]
        public string NomeOperacao { get; set; } = string.Empty;

        #endregion
    }

    public class Operacao : OperacaoMin
    {
        #region Enumeradores

        /// <summary>
        /// Numbering starts at 1. A new Operacao, whose TipoOperacao has no initializer, therefore
        /// holds 0, which matches no member.
        /// </summary>
        public enum Tipo
        {
            [Display(Name = "Não Movimenta")]
            NaoMovimenta = 1,
            Entrada = 2,
            [Display(Name = "Saída")]
            Saida = 3
        }

        /// <summary>
        /// FinalidadeNF below defaults to Normal, so unlike TipoOperacao it starts on a defined
        /// member.
        /// </summary>
        public enum Finalidade
        {
            [Display(Name = "NF-e normal")]
            Normal = 1,
            [Display(Name = "NF-e complementar")]
            Complementar = 2,
            [Display(Name = "NF-e de ajuste")]
            Ajuste = 3,
            [Display(Name = "Devolução de mercadoria")]
            Devolucao = 4
        }

        #endregion

        #region Propriedades

        [CampoBD("TipoOperacao", TipoCampo.Int)]
        public Tipo TipoOperacao { get; set; }

        [CampoBD("RegistroCFOP", TipoCampo.Int)]
        public CFOP CFOP { get; set; } = new CFOP();

        [CampoBD("FinalidadeNF", TipoCampo.Int)]
        public Finalidade FinalidadeNF { get; set; } = Finalidade.Normal;

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

        #endregion

        /// <summary>
        /// Carries no CampoBD attribute and is set independently of DataHoraExclusao and
        /// UsuarioExclusao.
        /// </summary>
        public bool IsExcluido { get; set; } = false;
    }
}
