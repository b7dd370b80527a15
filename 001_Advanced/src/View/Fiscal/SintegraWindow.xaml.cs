/*
 * Builds a Sintegra fiscal text file from the company configuration and the data returned by
 * SintegraDAO, one fixed-width line per record. On load the window fills in a default period,
 * inventory date and output path. The Exportar button or F2 copies the control values into public
 * properties, saves the NFC-e choice in the configuration and calls ExportarSintegra, which can
 * also run from those properties alone. ExportarSintegra puts the period into SintegraDAO's static
 * properties, resets the per-type counters and calls the record writers in a fixed order, ending
 * with type 90, whose totals come from those counters. Empty required fields are collected in
 * ValidacaoCampos and reported once the file is finished.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal.Sintegra;
using Advanced.Functions;
using Advanced.Repository;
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
    /// Lógica interna para SintegraWindow.xaml
    /// </summary>
    public partial class SintegraWindow : MetroWindow
    {
        /// <summary>
        /// PrepararExportacaoSintegra fills these from the controls; a caller that invokes
        /// ExportarSintegra directly must set them first, including Diretorio.
        /// </summary>
        public bool IsExportarInventarioEstoque { get; set; }
        public bool IsExportarNFCe { get; set; }
        /// <summary>
        /// When true, ExportarSintegra neither creates the target folder and empty file nor shows
        /// the result message; PrepararExportacaoSintegra always sets it to false.
        /// </summary>
        public bool IsExportouDaTelaConfiguracaoFiscal { get; set; }
        /// <summary>
        /// The dates are kept as day/month/year text. The record writers split them on '/' and
        /// reorder the parts, so text of any other shape gives an index error or wrong fields.
        /// </summary>
        public string PeriodoInicial { get; set; } = string.Empty;
        public string PeriodoFinal { get; set; } = string.Empty;
        /// <summary>
        /// Full path of the output file: the folder plus the name from RecuperarNomeArquivo.
        /// </summary>
        public string Diretorio { get; set; } = string.Empty;
        public string DataInventario { get; set; } = string.Empty;
        /// <summary>
        /// Every record writer adds one line here per empty required field. It is reset at the
        /// start of each export and, if not empty, shown in the closing warning.
        /// </summary>
        string ValidacaoCampos { get; set; } = string.Empty;
        /// <summary>
        /// Count of lines written per record type. The counters are reset before writing and summed
        /// by CriarRegistroTipo90; type 61R lines also count under ContadorRegistroTipo61.
        /// </summary>
        private int ContadorRegistroTipo50 { get; set; }
        private int ContadorRegistroTipo51 { get; set; }
        private int ContadorRegistroTipo53 { get; set; }
        private int ContadorRegistroTipo54 { get; set; }
        private int ContadorRegistroTipo61 { get; set; }
        private int ContadorRegistroTipo74 { get; set; }
        private int ContadorRegistroTipo75 { get; set; }

        public SintegraWindow()
        {
            InitializeComponent();
        }

        #region EVENTOS

        /// <summary>
        /// Escape closes the window and returns at once; F2 runs the same export as the Exportar
        /// button.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
                return;
            }

            if (e.Key.Equals(Key.F2))
            {
                PrepararExportacaoSintegra();
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CarregarInformacoes();
        }

        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            PrepararExportacaoSintegra();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSelecionarDiretorio_Click(object sender, RoutedEventArgs e)
        {
            // The dialog result is not checked; only a non-blank SelectedPath is used. The file
            // name comes from the final period picker's date at this moment, so changing that date
            // afterwards does not rename the file.
            System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFolderDialog.ShowDialog();

            if (!string.IsNullOrWhiteSpace(openFolderDialog.SelectedPath))
            {
                txtDiretorio.Text = openFolderDialog.SelectedPath + "\\" + RecuperarNomeArquivo(dtpPediodoFinal.SelectedDate.ToString()!);
            }
        }

        #endregion EVENTOS

        #region MÉTODOS

        /// <summary>
        /// Sets the period to the whole previous calendar month and the inventory date to the last
        /// day of the previous year, then builds a default output path beside the program folder.
        /// Any error goes to Auxiliar.RecuperarErro instead of being thrown.
        /// </summary>
        private void CarregarInformacoes()
        {
            try
            {
                ckbExportarNFCe.IsChecked = Parametros.Configuracao.isExportarNFCeSintegra;
                // The first of the current month minus one month is the first day of the previous
                // month. The next line takes one day from the same first-of-month to get that
                // month's last day, so the period always spans one whole month and moves back into
                // the prior year when run in January.
                dtpPeriodoInicial.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                dtpPediodoFinal.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);
                dtpDataInventario.SelectedDate = new DateTime(DateTime.Now.Year - 1, 12, 31);

                // Splits the working directory on backslashes and keeps only the segments whose
                // text differs from the last one, which normally leaves the parent folder. The
                // loop then rejoins them, each followed by a backslash.
                string[] diretorios = Environment.CurrentDirectory.Split('\\').Where(val => val != Environment.CurrentDirectory.Split('\\')[Environment.CurrentDirectory.Split('\\').Length - 1]).ToArray();
                string dir = string.Empty;
                foreach (string valor in diretorios) { dir += valor + "\\"; }
                // The default target is a fiscal\Sintegra subfolder of that parent, with the file
                // named after the final period date.
                dir += "fiscal\\Sintegra\\" + RecuperarNomeArquivo(dtpPediodoFinal.SelectedDate.ToString()!);

                txtDiretorio.Text = dir;
            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro, true);
            }
        }

        /// <summary>
        /// Copies the current control values into the properties that ExportarSintegra reads. It
        /// saves the NFC-e checkbox into the shared configuration before exporting, so the choice
        /// is kept even if the export fails.
        /// </summary>
        private void PrepararExportacaoSintegra()
        {
            // SelectedDate.ToString() follows the current culture; removing the midnight time
            // suffix leaves only the date part, which later code expects as day/month/year.
            PeriodoInicial = dtpPeriodoInicial.SelectedDate.ToString().Replace(" 00:00:00", string.Empty);
            PeriodoFinal = dtpPediodoFinal.SelectedDate.ToString().Replace(" 00:00:00", string.Empty);
            DataInventario = dtpDataInventario.SelectedDate.ToString().Replace(" 00:00:00", string.Empty);
            // IsChecked is a nullable bool; its text form is passed to Auxiliar.IsBool for
            // conversion.
            IsExportarInventarioEstoque = Auxiliar.IsBool(ckbInventarioEstoque.IsChecked.ToString()!);
            IsExportarNFCe = Auxiliar.IsBool(ckbExportarNFCe.IsChecked.ToString()!);
            Diretorio = txtDiretorio.Text;
            IsExportouDaTelaConfiguracaoFiscal = false;

            Parametros.Configuracao.isExportarNFCeSintegra = IsExportarNFCe;
            ConfiguracoesDAO.Gravar(false);

            ExportarSintegra();
        }

        /// <summary>
        /// Public so the export can run from the properties alone. Any exception from the DAO
        /// calls, the file system or the record writers is caught and passed to
        /// Auxiliar.RecuperarErro, and no success message appears in that case.
        /// </summary>
        public void ExportarSintegra()
        {
            try
            {
                // SintegraDAO keeps the period in static properties, so they must be set before
                // any RecuperarRegistroTipo call below reads them.
                SintegraDAO.PeriodoInicial = PeriodoInicial;
                SintegraDAO.PeriodoFinal = PeriodoFinal;
                SintegraDAO.DataInventario = DataInventario;
                // The mercadoria list is replaced with a new empty list at the start of every
                // export.
                SintegraDAO.ListaMercadorias = new List<int>();
                ValidacaoCampos = string.Empty;

                // The folder and an empty file are created only when the file is missing and the
                // flag is false; otherwise the StreamWriter below must be able to open the path as
                // it stands.
                if (!File.Exists(Diretorio) && !IsExportouDaTelaConfiguracaoFiscal)
                {
                    string diretorioOrigem = AppDomain.CurrentDomain.BaseDirectory.ToString();
                    string diretorio = diretorioOrigem.Remove(diretorioOrigem.LastIndexOf("\\"));

                    Directory.CreateDirectory(Path.GetDirectoryName(Diretorio)!);
                    File.Create(Diretorio).Close();
                }

                // A StreamWriter opened on a path overwrites any existing file. Disposing it at
                // the end of the using block flushes the lines written so far, even when an
                // exception leaves the block early.
                using (StreamWriter arquivo = new StreamWriter(Diretorio))
                {
                    // The counters are zeroed before any writer runs, because CriarRegistroTipo90
                    // derives its totals from them and the same window may run several exports.
                    ContadorRegistroTipo50 = 0;
                    ContadorRegistroTipo51 = 0;
                    ContadorRegistroTipo53 = 0;
                    ContadorRegistroTipo54 = 0;
                    ContadorRegistroTipo61 = 0;
                    ContadorRegistroTipo74 = 0;
                    ContadorRegistroTipo75 = 0;

                    // The record order is fixed: header types 10 and 11, the document records, the
                    // optional inventory type 74, the product records 75 and, last, the type 90
                    // trailer, which needs every counter already incremented.
                    CriarRegistroTipo10(arquivo);
                    CriarRegistroTipo11(arquivo);
                    CriarRegistroTipo50(arquivo);
                    CriarRegistroTipo51(arquivo);
                    CriarRegistroTipo53(arquivo);
                    CriarRegistroTipo54(arquivo);
                    CriarRegistroTipo61(arquivo);
                    CriarRegistroTipo61R(arquivo);

                    // Type 74 lines are written only when the inventory option is set; otherwise
                    // its counter stays zero and type 90 leaves it out.
                    if (IsExportarInventarioEstoque)
                    {
                        CriarRegistroTipo74(arquivo);
                    }

                    CriarRegistroTipo75(arquivo);
                    CriarRegistroTipo90(arquivo);
                    arquivo.Close();

                    // The message is shown after the file is closed. Any entry in ValidacaoCampos
                    // turns the success message into a warning that lists the empty fields.
                    if (!IsExportouDaTelaConfiguracaoFiscal)
                    {
                        if (!ValidacaoCampos.Equals(string.Empty))
                        {
                            Auxiliar.ExibirMensagem($"Arquivo exportado com sucesso.\n\nDurante a exportação foram encontrados campos inválidos, isso pode ocasionar erro na validação do arquivo:\n\n{ValidacaoCampos}", "Exportar Sintegra",
                                MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                        }
                        else
                        {
                            Auxiliar.ExibirMensagem($"Arquivo exportado com sucesso.\n\nDisponível em:\n{Diretorio}", "Exportar Sintegra",
                                MessageBoxTipo.OK, MessageBoxImagem.Sucesso);
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro, true);
            };
        }

        /// <summary>
        /// Expects day/month/year text, optionally followed by a midnight time suffix. The month
        /// becomes its full name through the "pt" culture and is combined with the configured CNPJ
        /// and the year as Sintegra_{cnpj}_{mes}_{ano}.txt. A parsing error is reported through
        /// Auxiliar.RecuperarErro and an empty string is returned.
        /// </summary>
        public string RecuperarNomeArquivo(string periodoFinal)
        {
            string retorno = string.Empty;

            try
            {
                string[] data = periodoFinal.Replace(" 00:00:00", string.Empty).Split('/');
                string mes = (new DateTime(Auxiliar.IsInt(data[2]), Auxiliar.IsInt(data[1]), Auxiliar.IsInt(data[0]))).ToString("MMMM", System.Globalization.CultureInfo.CreateSpecificCulture("pt"));
                string cnpj = Parametros.Configuracao.CpfCnpjCliente;
                string ano = data[2];

                retorno = $"Sintegra_{cnpj}_{mes}_{ano}.txt";
            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro, true);
            }

            return retorno;
        }

        /// <summary>
        /// Produces a text field of exactly tamanho characters. The text first passes through
        /// Auxiliar.RemoverAcentos and Auxiliar.RemoverPontos. Shorter text is then padded with
        /// spaces on the right, and longer text keeps its first tamanho characters. For example,
        /// "Rua" with 5 gives "Rua  ".
        /// </summary>
        private string PreencherString(string str, int tamanho)
        {
            string retorno = Auxiliar.RemoverPontos(Auxiliar.RemoverAcentos(str));

            if (retorno.Length < tamanho)
            {
                retorno = retorno.PadRight(tamanho, ' ');
            }
            else retorno = retorno.Substring(0, tamanho);

            return retorno;
        }

        /// <summary>
        /// Numeric variant with the same cleanup. Short values get leading zeros, so "123" with 6
        /// gives "000123". Long values keep their leftmost characters, so "1234567" with 6 gives
        /// "123456".
        /// </summary>
        private string PreencherNumero(string str, int tamanho)
        {
            string retorno = Auxiliar.RemoverPontos(Auxiliar.RemoverAcentos(str));

            if (retorno.Length < tamanho)
            {
                retorno = retorno.PadLeft(tamanho, '0');
            }
            else retorno = retorno.Substring(0, tamanho);

            return retorno;
        }

        /// <summary>
        /// Writes the single header line from the company configuration. The field widths add to
        /// 126 characters: 2 + 14 + 14 + 35 + 30 + 2 + 10 + 8 + 8 + 1 + 1 + 1.
        /// </summary>
        private void CriarRegistroTipo10(StreamWriter arquivo)
        {
            // PeriodoInicial and PeriodoFinal are split on '/' and put back together as year,
            // month, day, so day/month/year text becomes eight digits in yyyyMMdd order.
            string[] inicial = PeriodoInicial.Split('/');
            string[] final = PeriodoFinal.Split('/');
            Tipo10 tipo10 = new Tipo10()
            {
                CNPJ = Parametros.Configuracao.CpfCnpjCliente,
                IE = Parametros.Configuracao.InscricaoEstadual,
                NomeContribuinte = Parametros.Configuracao.RazaoSocial,
                Municipio = Parametros.Configuracao.CidadePadrao.NomeCidade,
                UF = Parametros.Configuracao.CidadePadrao.Estado,
                DataInicial = $"{inicial[2]}{inicial[1]}{inicial[0]}",
                DataFinal = $"{final[2]}{final[1]}{final[0]}",
                CodigoEstrutura = "3", CodigoNatureza = "3",
                CodigoFinalidade = "1"
            };

            // Empty company fields are recorded for the closing warning but do not stop the
            // export; the line is still written with spaces or zeros in their place.
            if (tipo10.CNPJ.Equals(string.Empty)) { ValidacaoCampos += "CNPJ da empresa;\n"; }
            if (tipo10.IE.Equals(string.Empty)) { ValidacaoCampos += "Inscrição Estadual da empresa;\n"; }
            if (tipo10.NomeContribuinte.Equals(string.Empty)) { ValidacaoCampos += "Nome da empresa;\n"; }
            if (tipo10.Municipio.Equals(string.Empty)) { ValidacaoCampos += "Cidade da empresa;\n"; }
            if (tipo10.UF.Equals(string.Empty)) { ValidacaoCampos += "UF da empresa;\n"; }

            string registroTipo10 = "10";
            registroTipo10 += PreencherNumero(tipo10.CNPJ, 14);
            registroTipo10 += PreencherString(tipo10.IE, 14);
            registroTipo10 += PreencherString(tipo10.NomeContribuinte, 35);
            registroTipo10 += PreencherString(tipo10.Municipio, 30);
            registroTipo10 += PreencherString(tipo10.UF, 2);
            registroTipo10 += PreencherNumero(tipo10.Fax, 10);
            registroTipo10 += PreencherNumero(tipo10.DataInicial, 8);
            registroTipo10 += PreencherNumero(tipo10.DataFinal, 8);
            registroTipo10 += PreencherString(tipo10.CodigoEstrutura, 1);
            registroTipo10 += PreencherString(tipo10.CodigoNatureza, 1);
            registroTipo10 += PreencherString(tipo10.CodigoFinalidade, 1);

            arquivo.WriteLine(registroTipo10);
        }

        /// <summary>
        /// Second header line, with the company address and contact. The widths 2 + 34 + 5 + 22 +
        /// 15 + 8 + 28 + 12 also sum to 126. Complemento is written but not checked.
        /// </summary>
        private void CriarRegistroTipo11(StreamWriter arquivo)
        {
            Tipo11 tipo11 = new Tipo11()
            {
                Logradouro = Parametros.Configuracao.Endereco,
                Numero = Parametros.Configuracao.Numero,
                Bairro = Parametros.Configuracao.Bairro,
                CEP = Parametros.Configuracao.CEP,
                NomeContato = Parametros.Configuracao.NomeCliente,
                Telefone = Parametros.Configuracao.Telefone
            };

            if (tipo11.Logradouro.Equals(string.Empty)) { ValidacaoCampos += "Endereço da empresa;\n"; }
            if (tipo11.Numero.Equals(string.Empty)) { ValidacaoCampos += "Número da empresa;\n"; }
            if (tipo11.Bairro.Equals(string.Empty)) { ValidacaoCampos += "Bairro da empresa;\n"; }
            if (tipo11.CEP.Equals(string.Empty)) { ValidacaoCampos += "CEP da empresa;\n"; }
            if (tipo11.NomeContato.Equals(string.Empty)) { ValidacaoCampos += "Nome do contato da empresa;\n"; }
            if (tipo11.Telefone.Equals(string.Empty)) { ValidacaoCampos += "Telefone para contato da empresa;\n"; }

            string registroTipo11 = "11";
            registroTipo11 += PreencherString(tipo11.Logradouro, 34);
            registroTipo11 += PreencherNumero(tipo11.Numero, 5);
            registroTipo11 += PreencherString(tipo11.Complemento, 22);
            registroTipo11 += PreencherString(tipo11.Bairro, 15);
            registroTipo11 += PreencherNumero(tipo11.CEP, 8);
            registroTipo11 += PreencherString(tipo11.NomeContato, 28);
            registroTipo11 += PreencherNumero(tipo11.Telefone, 12);

            arquivo.WriteLine(registroTipo11);
        }

        /// <summary>
        /// Writes one line per document that SintegraDAO returns for the period. The widths sum to
        /// 126, and each line written adds one to ContadorRegistroTipo50.
        /// </summary>
        private void CriarRegistroTipo50(StreamWriter arquivo)
        {
            List<Tipo50> listaRetorno = SintegraDAO.RecuperarRegistroTipo50();

            foreach (Tipo50 tipo50 in listaRetorno)
            {
                if (tipo50.CNPJ.Equals(string.Empty)) { ValidacaoCampos += $"CNPJ do cliente {tipo50.NomeEntidade};\n"; }
                if (tipo50.IE.Equals(string.Empty)) { ValidacaoCampos += $"Inscrição Estadual do cliente {tipo50.NomeEntidade};\n"; }
                if (tipo50.UF.Equals(string.Empty)) { ValidacaoCampos += $"Cidade do cliente {tipo50.NomeEntidade};\n"; }
                if (tipo50.DataEmissao.Equals(string.Empty)) { ValidacaoCampos += $"Data de emissão da nota fiscal {tipo50.Numero};\n"; }

                // A date longer than ten characters is read as day/month/year followed by a time;
                // its first ten characters are reordered to yyyyMMdd. Shorter values go to
                // PreencherNumero unchanged.
                if (tipo50.DataEmissao.Length > 10)
                {
                    string[] dta = tipo50.DataEmissao.Substring(0, 10).Split('/');
                    tipo50.DataEmissao = $"{dta[2]}{dta[1]}{dta[0]}";
                }

                string registroTipo50 = "50";
                registroTipo50 += PreencherNumero(tipo50.CNPJ, 14);
                registroTipo50 += PreencherString(tipo50.IE, 14);
                registroTipo50 += PreencherNumero(tipo50.DataEmissao, 8);
                registroTipo50 += PreencherString(tipo50.UF, 2);
                registroTipo50 += PreencherNumero(tipo50.Modelo, 2);
                registroTipo50 += PreencherString(tipo50.Serie, 3);
                // A number longer than six characters loses only its first character here, and
                // PreencherNumero then keeps the leftmost six. So "1234567" becomes "234567",
                // while "12345678" becomes "2345678" and then "234567".
                if (tipo50.Numero.Length > 6) { tipo50.Numero = tipo50.Numero.Substring(1, tipo50.Numero.Length - 1); }
                registroTipo50 += PreencherNumero(tipo50.Numero, 6);
                registroTipo50 += PreencherNumero(tipo50.CFOP, 4);
                registroTipo50 += PreencherString(tipo50.Emitente, 1);
                registroTipo50 += PreencherNumero(tipo50.ValorTotal, 13);
                registroTipo50 += PreencherNumero(tipo50.BaseCalculoICMS, 13);
                registroTipo50 += PreencherNumero(tipo50.ValorICMS, 13);
                registroTipo50 += PreencherNumero(tipo50.IsentaNaoTributada, 13);
                registroTipo50 += PreencherNumero(tipo50.Outras, 13);
                registroTipo50 += PreencherNumero(tipo50.Aliquota, 4);
                registroTipo50 += PreencherString(tipo50.Situacao, 1);

                arquivo.WriteLine(registroTipo50);
                ContadorRegistroTipo50++;
            }
        }

        /// <summary>
        /// Follows the type 50 pattern, but with IPI amounts and a 20-character Brancos field in
        /// place of the model and ICMS values. The widths still sum to 126.
        /// </summary>
        private void CriarRegistroTipo51(StreamWriter arquivo)
        {
            List<Tipo51> listaRetorno = SintegraDAO.RecuperarRegistroTipo51();

            foreach (Tipo51 tipo51 in listaRetorno)
            {
                if (tipo51.CNPJ.Equals(string.Empty)) { ValidacaoCampos += $"CNPJ do cliente {tipo51.NomeEntidade};\n"; }
                if (tipo51.InscricaoEstadual.Equals(string.Empty)) { ValidacaoCampos += $"Inscrição Estadual do cliente {tipo51.NomeEntidade};\n"; }
                if (tipo51.UF.Equals(string.Empty)) { ValidacaoCampos += $"Estado do cliente {tipo51.NomeEntidade};\n"; }
                if (tipo51.DataEmissao.Equals(string.Empty)) { ValidacaoCampos += $"Data de emissão da nota fiscal {tipo51.Numero};\n"; }

                if (tipo51.DataEmissao.Length > 10)
                {
                    string[] dta = tipo51.DataEmissao.Substring(0, 10).Split('/');
                    tipo51.DataEmissao = $"{dta[2]}{dta[1]}{dta[0]}";
                }

                string registroTipo51 = "51";
                registroTipo51 += PreencherNumero(tipo51.CNPJ, 14);
                registroTipo51 += PreencherString(tipo51.InscricaoEstadual, 14);
                registroTipo51 += PreencherNumero(tipo51.DataEmissao, 8);
                registroTipo51 += PreencherString(tipo51.UF, 2);
                registroTipo51 += PreencherString(tipo51.Serie, 3);
                if (tipo51.Numero.Length > 6) { tipo51.Numero = tipo51.Numero.Substring(1, tipo51.Numero.Length - 1); }
                registroTipo51 += PreencherNumero(tipo51.Numero, 6);
                registroTipo51 += PreencherNumero(tipo51.CFOP, 4);
                registroTipo51 += PreencherNumero(tipo51.ValorTotal, 13);
                registroTipo51 += PreencherNumero(tipo51.ValorIPI, 13);
                registroTipo51 += PreencherNumero(tipo51.IsentaIPI, 13);
                registroTipo51 += PreencherNumero(tipo51.OutrasIPI, 13);
                registroTipo51 += PreencherString(tipo51.Brancos, 20);
                registroTipo51 += PreencherString(tipo51.SituacaoNotaFiscal, 1);

                arquivo.WriteLine(registroTipo51);
                ContadorRegistroTipo51++;
            }
        }

        /// <summary>
        /// Substitution-tax lines per document, built like type 50; the trailing 29-character
        /// Brancos field completes the 126 width.
        /// </summary>
        private void CriarRegistroTipo53(StreamWriter arquivo)
        {
            List<Tipo53> listaRetorno = SintegraDAO.RecuperarRegistroTipo53();

            foreach (Tipo53 tipo53 in listaRetorno)
            {
                if (tipo53.CNPJ.Equals(string.Empty)) { ValidacaoCampos += $"CNPJ do cliente {tipo53.NomeEntidade};\n"; }
                if (tipo53.InscricaoEstadual.Equals(string.Empty)) { ValidacaoCampos += $"Inscrição Estadual do cliente {tipo53.NomeEntidade};\n"; }
                if (tipo53.UF.Equals(string.Empty)) { ValidacaoCampos += $"Estado do cliente {tipo53.NomeEntidade};\n"; }
                if (tipo53.DataEmissao.Equals(string.Empty)) { ValidacaoCampos += $"Data de emissão da nota fiscal {tipo53.Numero};\n"; }

                if (tipo53.DataEmissao.Length > 10)
                {
                    string[] dta = tipo53.DataEmissao.Substring(0, 10).Split('/');
                    tipo53.DataEmissao = $"{dta[2]}{dta[1]}{dta[0]}";
                }

                string registroTipo53 = "53";
                registroTipo53 += PreencherNumero(tipo53.CNPJ, 14);
                registroTipo53 += PreencherString(tipo53.InscricaoEstadual, 14);
                registroTipo53 += PreencherNumero(tipo53.DataEmissao, 8);
                registroTipo53 += PreencherString(tipo53.UF, 2);
                registroTipo53 += PreencherNumero(tipo53.Modelo, 2);
                registroTipo53 += PreencherString(tipo53.Serie, 3);
                if (tipo53.Numero.Length > 6) { tipo53.Numero = tipo53.Numero.Substring(1, tipo53.Numero.Length - 1); }
                registroTipo53 += PreencherNumero(tipo53.Numero, 6);
                registroTipo53 += PreencherNumero(tipo53.CFOP, 4);
                registroTipo53 += PreencherString(tipo53.Emitente, 1);
                registroTipo53 += PreencherNumero(tipo53.BaseCalculoICMSSubstituicaoTributaria, 13);
                registroTipo53 += PreencherNumero(tipo53.ICMSRetido, 13);
                registroTipo53 += PreencherNumero(tipo53.DespesasAcessorias, 13);
                registroTipo53 += PreencherString(tipo53.Situacao, 1);
                registroTipo53 += PreencherString(tipo53.CodigoAntecipacao, 1);
                registroTipo53 += PreencherString(tipo53.Brancos, 29);

                arquivo.WriteLine(registroTipo53);
                ContadorRegistroTipo53++;
            }
        }

        /// <summary>
        /// Item lines. Unlike the document records, no field is checked for emptiness and no date
        /// is reformatted. The widths are 2 + 14 + 2 + 3 + 6 + 4 + 3 + 3 + 14 + 11 + 12×5 + 4 =
        /// 126.
        /// </summary>
        private void CriarRegistroTipo54(StreamWriter arquivo)
        {
            List<Tipo54> listaRetorno = SintegraDAO.RecuperarRegistroTipo54();

            foreach (Tipo54 tipo54 in listaRetorno)
            {
                string registroTipo54 = "54";
                registroTipo54 += PreencherNumero(tipo54.CNPJ, 14);
                registroTipo54 += PreencherNumero(tipo54.Modelo, 2);
                registroTipo54 += PreencherString(tipo54.Serie, 3);
                // Same number trimming as type 50: only the first character is dropped, then the
                // field is cut to six.
                if (tipo54.Numero.Length > 6) { tipo54.Numero = tipo54.Numero.Substring(1, tipo54.Numero.Length - 1); }
                registroTipo54 += PreencherNumero(tipo54.Numero, 6);
                registroTipo54 += PreencherNumero(tipo54.CFOP, 4);
                registroTipo54 += PreencherString(tipo54.CST, 3);
                registroTipo54 += PreencherNumero(tipo54.NumeroItem, 3);
                registroTipo54 += PreencherString(tipo54.CodigoProduto, 14);
                registroTipo54 += PreencherNumero(tipo54.Quantidade, 11);
                registroTipo54 += PreencherNumero(tipo54.ValorProduto, 12);
                registroTipo54 += PreencherNumero(tipo54.ValorDesconto, 12);
                registroTipo54 += PreencherNumero(tipo54.BaseCalculoICMS, 12);
                registroTipo54 += PreencherNumero(tipo54.BaseCalculoICMSSubstituicao, 12);
                registroTipo54 += PreencherNumero(tipo54.ValorIPI, 12);
                registroTipo54 += PreencherNumero(tipo54.AliquotaICMS, 4);

                arquivo.WriteLine(registroTipo54);
                ContadorRegistroTipo54++;
            }
        }

        /// <summary>
        /// The DAO receives the NFC-e choice, so the lines returned depend on that option.
        /// </summary>
        private void CriarRegistroTipo61(StreamWriter arquivo)
        {
            List<Tipo61> listaRetorno = SintegraDAO.RecuperarRegistroTipo61(IsExportarNFCe);

            foreach (Tipo61 tipo61 in listaRetorno)
            {
                if (tipo61.DataEmissao.Length > 10)
                {
                    string[] dta = tipo61.DataEmissao.Substring(0, 10).Split('/');
                    tipo61.DataEmissao = $"{dta[2]}{dta[1]}{dta[0]}";
                }

                string registroTipo61 = "61";
                // Tipo61.Brancos fills the two 14-character fields and the final single character.
                // PreencherString pads each to its width, which keeps the line at 126.
                registroTipo61 += PreencherString(tipo61.Brancos, 14);
                registroTipo61 += PreencherString(tipo61.Brancos, 14);
                registroTipo61 += PreencherNumero(tipo61.DataEmissao, 8);
                registroTipo61 += PreencherNumero(tipo61.Modelo, 2);
                registroTipo61 += PreencherString(tipo61.Serie, 3);
                registroTipo61 += PreencherString(tipo61.Subserie, 2);
                registroTipo61 += PreencherNumero(tipo61.NumeroInicial, 6);
                registroTipo61 += PreencherNumero(tipo61.NumeroFinal, 6);
                registroTipo61 += PreencherNumero(tipo61.ValorTotal, 13);
                registroTipo61 += PreencherNumero(tipo61.BaseCalculoICMS, 13);
                registroTipo61 += PreencherNumero(tipo61.ValorICMS, 12);
                registroTipo61 += PreencherNumero(tipo61.ValorIsentaOuNaoTributada, 13);
                registroTipo61 += PreencherNumero(tipo61.ValorOutras, 13);
                registroTipo61 += PreencherNumero(tipo61.Aliquota, 4);
                registroTipo61 += PreencherString(tipo61.Brancos, 1);

                arquivo.WriteLine(registroTipo61);
                ContadorRegistroTipo61++;
            }
        }

        /// <summary>
        /// Summary lines per product. The type text "61R" takes three characters, and the remaining
        /// widths 6 + 14 + 13 + 16 + 16 + 4 + 54 bring the line to 126.
        /// </summary>
        private void CriarRegistroTipo61R(StreamWriter arquivo)
        {
            List<Tipo61R> listaRetorno = SintegraDAO.RecuperarRegistroTipo61R(IsExportarNFCe);

            foreach (Tipo61R tipo61R in listaRetorno)
            {
                // A value longer than ten characters is read as day/month/year plus a time and
                // reduced to month and year, giving the six digits MMyyyy.
                if (tipo61R.MesAnoEmissao.Length > 10)
                {
                    string[] dta = tipo61R.MesAnoEmissao.Substring(0, 10).Split('/');
                    tipo61R.MesAnoEmissao = $"{dta[1]}{dta[2]}";
                }

                string registroTipo61R = "61R";
                registroTipo61R += PreencherNumero(tipo61R.MesAnoEmissao, 6);
                registroTipo61R += PreencherString(tipo61R.CodigoProduto, 14);
                registroTipo61R += PreencherNumero(tipo61R.Quantidade, 13);
                registroTipo61R += PreencherNumero(tipo61R.ValorBruto, 16);
                registroTipo61R += PreencherNumero(tipo61R.BaseCalculoICMS, 16);
                registroTipo61R += PreencherNumero(tipo61R.AliquotaProduto, 4);
                registroTipo61R += PreencherString(tipo61R.Brancos, 54);

                arquivo.WriteLine(registroTipo61R);
                // 61R lines increment the type 61 counter, so the trailer reports both kinds
                // together under "61".
                ContadorRegistroTipo61++;
            }
        }

        /// <summary>
        /// Inventory lines, written only when IsExportarInventarioEstoque is set. The DAO uses the
        /// DataInventario that ExportarSintegra assigned.
        /// </summary>
        private void CriarRegistroTipo74(StreamWriter arquivo)
        {
            List<Tipo74> listaRetorno = SintegraDAO.RecuperarRegistroTipo74();

            foreach (Tipo74 tipo74 in listaRetorno)
            {
                // Length over nine means a full day/month/year. The whole string is split without
                // first being cut to ten characters, so the value is expected to hold only the
                // date.
                if (tipo74.DataInventario.Length > 9)
                {
                    string[] dta = tipo74.DataInventario.Split('/');
                    tipo74.DataInventario = $"{dta[2]}{dta[1]}{dta[0]}";
                }

                // The ownership code and UF are overwritten on every line, whatever the DAO
                // returned; the UF comes from the default city in the configuration.
                tipo74.CodigoPosseMercadorias = "1";
                tipo74.UFPossuidorProprietario = Parametros.Configuracao.CidadePadrao.Estado;

                string registroTipo74 = "74";
                registroTipo74 += PreencherNumero(tipo74.DataInventario, 8);
                registroTipo74 += PreencherString(tipo74.CodigoProduto, 14);
                registroTipo74 += PreencherNumero(tipo74.Quantidade, 13);
                registroTipo74 += PreencherNumero(tipo74.ValorProduto, 13);
                registroTipo74 += PreencherString(tipo74.CodigoPosseMercadorias, 1);
                registroTipo74 += PreencherNumero(tipo74.CNPJPossuidorProprietario, 14);
                registroTipo74 += PreencherString(tipo74.IEPossuidorProprietario, 14);
                registroTipo74 += PreencherString(tipo74.UFPossuidorProprietario, 2);
                registroTipo74 += PreencherString(tipo74.Brancos, 45);

                arquivo.WriteLine(registroTipo74);
                ContadorRegistroTipo74++;
            }
        }

        /// <summary>
        /// Product lines. An empty NCM or unit adds an entry to the warning list, and both dates
        /// are reordered to yyyyMMdd in the same way as type 74.
        /// </summary>
        private void CriarRegistroTipo75(StreamWriter arquivo)
        {
            List<Tipo75> listaRetorno = SintegraDAO.RecuperarRegistroTipo75();

            foreach (Tipo75 tipo75 in listaRetorno)
            {
                if (tipo75.NCM.Equals(string.Empty)) { ValidacaoCampos += $"NCM da mercadoria {tipo75.Descricao};\n"; }
                if (tipo75.Unidade.Equals(string.Empty)) { ValidacaoCampos += $"Unidade da mercadoria {tipo75.Descricao};\n"; }

                if (tipo75.DataInicial.Length > 9)
                {
                    string[] dta = tipo75.DataInicial.Split('/');
                    tipo75.DataInicial = $"{dta[2]}{dta[1]}{dta[0]}";
                }

                if (tipo75.DataFinal.Length > 9)
                {
                    string[] dta = tipo75.DataFinal.Split('/');
                    tipo75.DataFinal = $"{dta[2]}{dta[1]}{dta[0]}";
                }

                string registroTipo75 = "75";
                registroTipo75 += PreencherNumero(tipo75.DataInicial, 8);
                registroTipo75 += PreencherNumero(tipo75.DataFinal, 8);
                registroTipo75 += PreencherString(tipo75.CodigoProduto, 14);
                registroTipo75 += PreencherString(tipo75.NCM, 8);
                registroTipo75 += PreencherString(tipo75.Descricao, 53);
                registroTipo75 += PreencherString(tipo75.Unidade, 6);
                registroTipo75 += PreencherNumero(tipo75.AliquotaIPI, 5);
                registroTipo75 += PreencherNumero(tipo75.AliquotaICMS, 4);
                registroTipo75 += PreencherNumero(tipo75.ReducaoBaseCalculoICMS, 5);
                registroTipo75 += PreencherNumero(tipo75.BaseCalculoICMSSubstituicao, 13);

                arquivo.WriteLine(registroTipo75);
                ContadorRegistroTipo75++;
            }
        }

        /// <summary>
        /// Trailer line. After the company CNPJ and IE, it writes the two-character type and an
        /// eight-digit count for each type with a non-zero counter, then "99" with the total line
        /// count, then spaces, and ends with "1".
        /// </summary>
        private void CriarRegistroTipo90(StreamWriter arquivo)
        {
            int totalRegistros = 0;
            string registroTipo90 = "90";
            registroTipo90 += PreencherNumero(Parametros.Configuracao.CpfCnpjCliente, 14);
            registroTipo90 += PreencherString(Parametros.Configuracao.InscricaoEstadual, 14);

            if (!ContadorRegistroTipo50.Equals(0))
            {
                registroTipo90 += "50";
                registroTipo90 += PreencherNumero(ContadorRegistroTipo50.ToString(), 8);
                totalRegistros++;
            }

            if (!ContadorRegistroTipo51.Equals(0))
            {
                registroTipo90 += "51";
                registroTipo90 += PreencherNumero(ContadorRegistroTipo51.ToString(), 8);
                totalRegistros++;
            }

            if (!ContadorRegistroTipo53.Equals(0))
            {
                registroTipo90 += "53";
                registroTipo90 += PreencherNumero(ContadorRegistroTipo53.ToString(), 8);
                totalRegistros++;
            }

            if (!ContadorRegistroTipo54.Equals(0))
            {
                registroTipo90 += "54";
                registroTipo90 += PreencherNumero(ContadorRegistroTipo54.ToString(), 8);
                totalRegistros++;
            }

            if (!ContadorRegistroTipo61.Equals(0))
            {
                registroTipo90 += "61";
                registroTipo90 += PreencherNumero(ContadorRegistroTipo61.ToString(), 8);
                totalRegistros++;
            }

            if (!ContadorRegistroTipo74.Equals(0))
            {
                registroTipo90 += "74";
                registroTipo90 += PreencherNumero(ContadorRegistroTipo74.ToString(), 8);
                totalRegistros++;
            }

            if (!ContadorRegistroTipo75.Equals(0))
            {
                registroTipo90 += "75";
                registroTipo90 += PreencherNumero(ContadorRegistroTipo75.ToString(), 8);
                totalRegistros++;
            }

            registroTipo90 += "99";
            // The constant 3 covers the type 10, 11 and 90 lines, which have no counter. For
            // example, 5 type 50 lines, 2 type 61 and 4 type 61R give a 61 count of 6 and a total
            // of 3 + 5 + 6 = 14.
            int totalRegisto = 3 + ContadorRegistroTipo50 + ContadorRegistroTipo51 + ContadorRegistroTipo53 +
                    ContadorRegistroTipo54 + ContadorRegistroTipo61 + ContadorRegistroTipo74 + ContadorRegistroTipo75;
            registroTipo90 += PreencherNumero(totalRegisto.ToString(), 8);
            totalRegistros++;

            // totalRegistros now holds the number of entries n, including 99, and each entry takes
            // 10 characters, so padding of 95 − 10n keeps the line at 126. With types 50, 54 and
            // 75 present, n is 4, the padding is 55, and 30 + 40 + 55 + 1 = 126. At most eight
            // entries fit, which leaves 15 spaces.
            totalRegistros = (95 - (totalRegistros * 10));
            registroTipo90 += PreencherString("", totalRegistros);
            registroTipo90 += "1";

            arquivo.WriteLine(registroTipo90);
        }

        #endregion MÉTODOS
    }
}
