/*
 * Prepares a period's fiscal documents for the accountant. The constructors fix the period and the
 * output folder, which is named after the starting month. GerarArquivosFiscais loads the period's
 * notes into Notas, writes their XMLs into NFe and NFCe subfolders and zips the folder.
 * GerarInfoEnvio counts and totals those same notes, so it has to run after GerarArquivosFiscais
 * or it sees an empty list. EnviarDocumentosPorEmail mails the zip that sits next to a given
 * folder path.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Repository.Fiscal;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Advanced.Functions.ObrigacaoFiscal
{
    /// <summary>
    /// Os documentos fiscais do período para o contador: os XMLs das notas (NF-e e NFC-e) numa pasta
    /// C:\AlveTra\fiscal\Documentos Fiscais (MÊS-ano) - cliente, compactada em .zip, o resumo do envio e o e-mail.
    /// </summary>
    public partial class EnvioDocumentoFiscal
    {
        /// <summary>
        /// Values compared with NotaFiscal.Status; both canceled codes count as canceled in
        /// GerarInfoEnvio.
        /// </summary>
        private const int StatusAutorizada = 100, StatusCancelada = 101, StatusCanceladaEvento = 135, StatusInutilizada = 102;

        public DateTime PeriodoInicial { get; }
        public DateTime PeriodoFinal { get; }
        public bool IsEnviarEmail { get; }
        public string DiretorioArquivo { get; }

        /// <summary>
        /// Filled only by GerarArquivosFiscais and read by GerarInfoEnvio.
        /// </summary>
        private List<NotaFiscal> Notas { get; set; } = new();

        /// <summary>O mês anterior.</summary>
        public EnvioDocumentoFiscal() : this(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1).ToShortDateString(),
            new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1).ToShortDateString())
        {
        }

        /// <summary>
        /// The dates arrive as text and are read through Auxiliar.IsDate. The folder name depends
        /// only on the start date, so a period that crosses months is filed under its first month.
        /// </summary>
        public EnvioDocumentoFiscal(string periodoInicial, string periodoFinal, bool isEnviarEmail = false)
        {
            PeriodoInicial = Auxiliar.IsDate(periodoInicial);
            PeriodoFinal = Auxiliar.IsDate(periodoFinal);
            IsEnviarEmail = isEnviarEmail;
            DiretorioArquivo = NomeDiretorio(PeriodoInicial);
        }

        /// <summary>
        /// The folder name holds the full Portuguese month name in upper case, then the year and
        /// the client name from the settings.
        /// </summary>
        private static string NomeDiretorio(DateTime periodo) =>
            $@"C:\AlveTra\fiscal\Documentos Fiscais ({periodo.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt")).ToUpper()}-{periodo.Year}) - {Parametros.Configuracao.NomeCliente}";

        /// <summary>Grava o XML de cada nota do período (e o do cancelamento) e compacta a pasta.</summary>
        public void GerarArquivosFiscais()
        {
            // The end is moved to the last tick of PeriodoFinal's day, so notes issued at 23:59:59
            // that day are still included.
            Notas = NotasFiscaisDAO.ListarPorPeriodo(PeriodoInicial, PeriodoFinal.Date.AddDays(1).AddTicks(-1), false);
            Directory.CreateDirectory(DiretorioArquivo);
            foreach (var nota in Notas.Where(n => !string.IsNullOrWhiteSpace(n.XML)))
            {
                // Model 65 notes go to NFCe and every other model to NFe. CreateDirectory leaves
                // an existing subfolder as it is.
                string pasta = Directory.CreateDirectory(Path.Combine(DiretorioArquivo, nota.Modelo == 65 ? "NFCe" : "NFe")).FullName;
                // Named by access key, or by number when the key is blank; a file of the same name
                // from an earlier run is overwritten.
                File.WriteAllText(Path.Combine(pasta, $"{(string.IsNullOrWhiteSpace(nota.Chave) ? nota.Numero.ToString() : nota.Chave)}.xml"), nota.XML);
                if (!string.IsNullOrWhiteSpace(nota.XMLCancelamento) && Parametros.Configuracao.ExportarNotasCanceladas)
                    File.WriteAllText(Path.Combine(pasta, $"{nota.Chave}-cancelamento.xml"), nota.XMLCancelamento);
            }

            // ZipFile.CreateFromDirectory throws when the target file exists, so a zip left from
            // an earlier run is deleted first.
            if (File.Exists(DiretorioArquivo + ".zip"))
                File.Delete(DiretorioArquivo + ".zip");
            ZipFile.CreateFromDirectory(DiretorioArquivo, DiretorioArquivo + ".zip");
        }

        /// <summary>O resumo do que foi gerado (gravado por EnvioDocumentosFiscaisDAO).</summary>
        public InfoEnvioFiscal GerarInfoEnvio()
        {
            // Any model other than 65 counts as NFe, matching the folder split in
            // GerarArquivosFiscais.
            var nfe = Notas.Where(n => n.Modelo != 65).ToList();
            var nfce = Notas.Where(n => n.Modelo == 65).ToList();
            bool Cancelada(NotaFiscal n) => n.Status is StatusCancelada or StatusCanceladaEvento;
            // The totals add ValorTotal of authorized notes only, while the XML counts include
            // every note that has XML, whatever its status.
            return new InfoEnvioFiscal
            {
                MesReferencia = PeriodoInicial.Month,
                GeradoEm = DateTime.Now,
                QuantidadesNFeAutorizadas = nfe.Count(n => n.Status == StatusAutorizada),
                QuantidadesNFCeAutorizadas = nfce.Count(n => n.Status == StatusAutorizada),
                QuantidadesNFeCanceladas = nfe.Count(Cancelada),
                QuantidadesNFCeCanceladas = nfce.Count(Cancelada),
                QuantidadesNFeInutilizadas = nfe.Count(n => n.Status == StatusInutilizada),
                QuantidadesNFCeInutilizadas = nfce.Count(n => n.Status == StatusInutilizada),
                QuantidadesXmlsNFe = nfe.Count(n => !string.IsNullOrWhiteSpace(n.XML)),
                QuantidadesXmlsNFCe = nfce.Count(n => !string.IsNullOrWhiteSpace(n.XML)),
                TotalNFe = nfe.Where(n => n.Status == StatusAutorizada).Sum(n => n.ValorTotal),
                TotalNFCe = nfce.Where(n => n.Status == StatusAutorizada).Sum(n => n.ValorTotal)
            };
        }

        /// <summary>Envia ao contador o .zip do diretório (com cópia para o e-mail de cópia das configurações).</summary>
        public void EnviarDocumentosPorEmail(DateTime periodo, string diretorioArquivo, string email)
        {
            // The subject and message use the periodo argument, not PeriodoInicial. The attachment
            // is diretorioArquivo plus ".zip", so the caller passes a folder whose zip
            // GerarArquivosFiscais has already made.
            string assunto = $"Documentos Fiscais {periodo:MM/yyyy} - {Parametros.Configuracao.NomeCliente}";
            string mensagem = $"Segue em anexo os documentos fiscais de {periodo:MM/yyyy} de {Parametros.Configuracao.NomeCliente} ({Parametros.Configuracao.CpfCnpjCliente}).";
            Functions.EnviarEmail(email, assunto, mensagem, diretorioArquivo + ".zip");
            // The copy is a second, separate send, made only when a copy address is configured.
            if (!string.IsNullOrWhiteSpace(Parametros.Configuracao.EmailCopiaEnvioDocumentos))
                Functions.EnviarEmail(Parametros.Configuracao.EmailCopiaEnvioDocumentos, assunto, mensagem, diretorioArquivo + ".zip");
        }
    }
}
