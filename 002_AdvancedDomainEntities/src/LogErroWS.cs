/*
 * Carries an error log as raw bytes, with the system code, CNPJ, extra information, an email flag
 * and the system version.
 */
namespace Advanced.Domain.Entities
{
    public class LogErroWS
    {
        public byte[] Log { get; set; }
        public int Sistema { get; set; }
        public string CNPJ { get; set; }
        public string InformacoesAdicionais { get; set; }
        public bool IsEnviarEmail { get; set; }
        public string VersaoSistema { get; set; }
    }
}
