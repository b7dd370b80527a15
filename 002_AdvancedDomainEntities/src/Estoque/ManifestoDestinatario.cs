/*
 * Groups keyed fiscal records: ManifestoDestinatario bundles Manifestacao entries with a Retorno
 * text and a DataHoraConsulta time. Manifesto is the shared base, deriving document number and
 * series from fixed positions of Chave on every read. ManifestoNFe adds issuer, dates, value,
 * flags and XML, while ManifestoNfeEvento replaces Status with a fixed description chosen by its
 * numeric TipoEvento code.
 */
using System;
using System.Collections.Generic;

namespace Advanced.Domain.Entities.Estoque
{
    public class ManifestoDestinatario
    {
        public int CodigoManifestacao { get; set; }
        public IEnumerable<Manifestacao> NotasEmitidas { get; set; }
        public string Retorno { get; set; }
        public DateTime DataHoraConsulta { get; set; }
    }

    public class Manifesto
    {
        public string Chave { get; set; }
        public string Nsu { get; set; }
        /// <summary>
        /// Reads the 9 characters from index 25 of Chave: if characters 25 to 33 are 000012345 the
        /// result is 12345. A null Chave gives 0, a key shorter than 34 characters makes Substring
        /// throw ArgumentOutOfRangeException, and non-digits make Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        public int NumeroNf => Convert.ToInt32(Chave?.Substring(25, 9) ?? "0");
        /// <summary>
        /// Same scheme for the 3 characters at index 22, so 001 there gives 1; it needs at least 25
        /// characters and yields 0 for a null Chave.
        /// </summary>
        public int Serie => Convert.ToInt32(Chave?.Substring(22, 3) ?? "0");
        public string Cnpj { get; set; }
        public string NumeroProtocolo { get; set; }
        /// <summary>
        /// Virtual so ManifestoNfeEvento can replace the stored text with a description computed
        /// from its event code.
        /// </summary>
        public virtual string Status { get; set; }
        public TipoNF Tipo { get; set; }
        public bool IsManifestado { get; set; }
        public bool IsMarcado { get; set; }
        /// <summary>
        /// Any Tipo other than TipoNF.NFe yields "CTe", not only a CTe value.
        /// </summary>
        public string TipoStr => Tipo == TipoNF.NFe ? "NFe" : "CTe";
    }

    public class ManifestoNFe : Manifesto
    {
        public string Emitente { get; set; }
        public string InscricaoEstadual { get; set; }
        public DateTime DataHoraEmissao { get; set; }
        public DateTime DataHoraRecibo { get; set; }
        public int CodigoSituacaoNf { get; set; }
        public decimal Valor { get; set; }
        public bool Importada { get; set; }
        public bool Cancelada { get; set; }
        public string XML { get; set; }
    }

    public class ManifestoNfeEvento : Manifesto
    {
        public DateTime DataHoraEvento { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// An int, not the TipoEvento type used by Manifestacao; it holds the numeric event code
        /// that Status reads.
        /// </summary>
        public int TipoEvento { get; set; }
        public int SequenciaEvento { get; set; }
        public string Justificativa { get; set; }
        /// <summary>
        /// Ignores any stored value and maps TipoEvento to a fixed description, so 210210 gives
        /// "Ciência da Operação" and unlisted codes give an empty string. The setter is inherited
        /// from Manifesto, so assigning Status compiles, but this getter never returns that value.
        /// </summary>
        public override string Status 
        {
            get
            {
                switch (TipoEvento)
                {
                    case 110111:
                        return "Cancelamento";
                    case 210200:
                        return "Confirmação da Operação";
                    case 210210:
                        return "Ciência da Operação";
                    case 210220:
                        return "Desconhecimento da Operação";
                    case 210240:
                        return "Operação não Realizada";
                    case 610130:
                        return "Comprovante de Entrega do CTe";
                    case 610131:
                        return "Cancelamento do Comprovante de Entrega do CTe";
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
