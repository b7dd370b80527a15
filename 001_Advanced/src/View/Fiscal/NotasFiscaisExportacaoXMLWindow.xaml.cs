/*
 * Exports the stored XML of fiscal notes for a chosen date range into folders on disk. On load the
 * window sets the range to the whole previous calendar month and sets the model 55 checkbox from
 * configuration. F2 or the export button runs the export, and Escape or the close button closes
 * the window. The export saves the checkbox back to configuration, lists the notes for the range,
 * writes each note's XML into a folder for its model, then opens the xmls folder or warns that
 * nothing was found.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    /// <summary>
    /// Interaction logic for NotasFiscaisExportacaoXMLWindow.xaml
    /// </summary>
    public partial class NotasFiscaisExportacaoXMLWindow : MetroWindow
    {
        public NotasFiscaisExportacaoXMLWindow()
        {
            InitializeComponent();
        }

        #region Eventos

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
            }
            else if (e.Key.Equals(Key.F2))
            {
                ExportarXMLs();
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CarregarInformacoes();
        }

        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            ExportarXMLs();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion Eventos

        #region Metodos

        private void CarregarInformacoes()
        {
            try
            {
                ckbExpotarXMLModelo55.IsChecked = Convert.ToBoolean(Parametros.Configuracao.isExportarXMLModelo55);
                // Goes to the first day of the current month, then back one month, so today's
                // month anchor minus one month gives the first day of the previous month.
                dtpPeriodoInicial.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                // The same anchor minus one day gives the last day of the previous month, so the
                // default range covers that whole month.
                dtpPediodoFinal.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        private void ExportarXMLs()
        {
            try
            {
                // Writes the checkbox back to the shared configuration first, because the folder
                // creation and the model 55 branch below read this value in the same run.
                Parametros.Configuracao.isExportarXMLModelo55 = ckbExpotarXMLModelo55.IsChecked.ToString().IsBool();
                DateTime periodoInicial = dtpPeriodoInicial.SelectedDate.ToString().IsDate();
                DateTime periodoFinal = dtpPediodoFinal.SelectedDate.ToString().IsDate();

                // DateTime.MinValue is taken to mean a date that is missing or could not be read.
                if (periodoInicial.Equals(DateTime.MinValue) || periodoFinal.Equals(DateTime.MinValue))
                {
                    "A data inicial e final são obrigatórias.".ExibirMensagem(Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true, MessageBoxTamanho.Normal, true, false);
                    return;
                }

                DateTime dtFormatoMes = dtpPeriodoInicial.SelectedDate.ToString().IsDate();
                string mes = dtFormatoMes.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt"));
                // Builds the folder label as the month name in Portuguese, then the start and end
                // dates as yyyyMMdd in parentheses, joined by a hyphen.
                string mesReferencia = $"{mes} ({dtFormatoMes.ToString("yyyyMMdd")}-{dtpPediodoFinal.SelectedDate.ToString().IsDate().ToString("yyyyMMdd")})";

                string[] vetorDiretorio = Environment.CurrentDirectory.Split('\\');
                // Drops the last segment of the current directory, so the export tree is placed
                // under its parent folder; the rebuilt base keeps a trailing backslash.
                vetorDiretorio = vetorDiretorio.Take(vetorDiretorio.Length - 1).ToArray();

                string diretorio = string.Empty;
                foreach (var item in vetorDiretorio)
                    diretorio += item + "\\";

                string dirNFCe = diretorio + @"fiscal\xmls\" + mesReferencia + " (Modelo 65)";
                string dirNFe = diretorio + @"fiscal\xmls\" + mesReferencia + " (Modelo 55)";

                List<NotaFiscal> notasFiscais = NotasFiscaisDAO.ListarPorPeriodo(periodoInicial, periodoFinal, false);

                // The model 55 folder is created only when notes of that model exist and their
                // export is enabled, but the model 65 folder is created whenever model 65 notes
                // exist.
                if (notasFiscais.Where(x => x.Modelo.Equals(55)).ToList().Count > 0 && Parametros.Configuracao.isExportarXMLModelo55)
                    Directory.CreateDirectory(dirNFe);

                if (notasFiscais.Where(x => x.Modelo.Equals(65)).ToList().Count > 0)
                    Directory.CreateDirectory(dirNFCe);

                foreach (NotaFiscal notaFiscal in notasFiscais)
                {
                    // Notes of any other model are skipped.
                    switch (notaFiscal.Modelo)
                    {
                        case 65:
                            string caminhoArquivoNFCe = dirNFCe + "\\" + notaFiscal.Chave + "-procNFCe.xml";
                            // The old file is deleted first because AppendAllText would otherwise
                            // add to it, and exporting again would repeat the XML.
                            if (File.Exists(caminhoArquivoNFCe))
                                File.Delete(caminhoArquivoNFCe);

                            File.AppendAllText(caminhoArquivoNFCe, notaFiscal.XML);
                            break;

                        case 55:
                            if (Parametros.Configuracao.isExportarXMLModelo55)
                            {
                                string caminhoArquivoNFe = dirNFe + "\\" + notaFiscal.Chave + "-procNFe.xml";
                                if (File.Exists(caminhoArquivoNFe))
                                    File.Delete(caminhoArquivoNFe);

                                File.AppendAllText(caminhoArquivoNFe, notaFiscal.XML);
                            }
                            break;
                    }
                }

                // Opens the common xmls folder, not the folder for this period, and only when at
                // least one note was listed.
                if (notasFiscais.Count > 0)
                    $@"{diretorio}fiscal\xmls\".StartProcess();
                else
                    "Não há nenhuma nota fiscal no período informado.".ExibirMensagem(Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true, MessageBoxTamanho.Normal, true, false);
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        #endregion Metodos
    }
}
