/*
 * Sums up one monthly fiscal submission: its code, the reference month, nullable generated and
 * sent times, counts of authorized, cancelled and voided NFe and NFCe documents, counts of XML
 * files including supplier ones, and a total for each model.
 */
using System;

namespace Advanced.Domain.Entities
{
    public class InfoEnvioFiscal
    {
        public int CodigoEnvioFiscal { get; set; }
        public int MesReferencia { get; set; }
        public DateTime? GeradoEm { get; set; }
        public DateTime? EnviadoEm { get; set; }
        public int QuantidadesNFeAutorizadas { get; set; }
        public int QuantidadesNFCeAutorizadas { get; set; }
        public int QuantidadesNFeCanceladas { get; set; }
        public int QuantidadesNFCeCanceladas { get; set; }
        public int QuantidadesNFeInutilizadas { get; set; }
        public int QuantidadesNFCeInutilizadas { get; set; }
        public int QuantidadesXmlsNFe { get; set; }
        public int QuantidadesXmlsNFCe { get; set; }
        public int QuantidadesXmlsFornecedor { get; set; }
        public decimal TotalNFe { get; set; }
        public decimal TotalNFCe { get; set; }
    }
}
