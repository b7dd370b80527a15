/*
 * Carries one account-settlement row as a plain object with no CampoBD attributes. It holds the
 * account code, amounts, a ready-made due-date string, edit and selection flags, and an
 * EntidadeMin that is built at construction so it is never null on a new instance.
 */
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class AcertoConta : object
    {
        public int CodigoConta { get; set; }
        public decimal ValorMovimento { get; set; }
        public decimal Valor { get; set; }
        public string Observacao { get; set; } = string.Empty;
        public string DataVencimentoStr { get; set; } = string.Empty;
        public decimal ValorRestante { get; set; }
        public bool isPodeEditar { get; set; }
        public EntidadeMin Entidade { get; set; } = new EntidadeMin();
        public int TipoConta { get; set; }
        public int RegistroSaida { get; set; }
        public bool IsMarcado { get; set; }
    }
}
