using System.Collections.Generic;

namespace Advanced.Domain.Entities
{
    /// <summary>
    /// The note and both lists start non-null, so callers can add items directly.
    /// </summary>
    public class ParametrosEnvioNotaFiscal
    {
        /// <summary>
        /// A NFCe
        /// </summary>
        public Entities.Fiscal.NotaFiscal NotaFiscal { get; set; } = new Entities.Fiscal.NotaFiscal();
        /// <summary>
        /// Os itens associados a NFCe
        /// </summary>
        public List<Entities.Fiscal.NotaFiscal.Item> Itens { get; set; } = new List<Entities.Fiscal.NotaFiscal.Item>();

        public List<Entities.Fiscal.NotaFiscal.Pagamento> Pagamentos { get; set; } = new List<Entities.Fiscal.NotaFiscal.Pagamento>();

        /// <summary>
        /// Se deve visualizar o Danfe definitivo
        /// </summary>
        public bool IsVisualizarDanfePDF { get; set; }

        /// <summary>
        /// This flag defaults to true, while the other flags default to false.
        /// </summary>
        public bool IsFinalizarLoading { get; set; } = true;

        public bool IsImprimirDanfeNFCe { get; set; }

        public bool IsChamouDoMobile { get; set; }
    }
}
