/*
 * Lists stock entries (Entrada) in a grid, filters them in place, and starts new entries, XML
 * imports, the entries report and an XML export. ListarRegistros loads every entry from
 * EntradasDAO into the grid, then PesquisarRegistros wraps that list in its default collection
 * view and installs a filter predicate built from the search box, the date pickers and the
 * adjustment checkbox. Each of those controls re-runs PesquisarRegistros, so the filter is always
 * rebuilt from the current control values. The constructor resolves Permissao once, and the window
 * shares it with every EntradaWindow it opens, uses it to disable buttons and saves the favorite
 * flag through it. Keyboard shortcuts call the same routines as the buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Estoque;
using Advanced.Functions;
using Advanced.Functions.ObrigacaoFiscal;
using Advanced.Repository;
using Advanced.Repository.Estoque;

namespace Advanced.View.Estoque
{
    public partial class EntradasWindow
    {
        #region PROPRIEDADES
        /// <summary>
        /// Starts as an empty PermissaoMenu, so Permissao is never null, even when the constructor
        /// finds no menu entry matching the window title.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        #endregion

        #region METODOS
        /// <summary>
        /// Construtor.
        /// </summary>
        public EntradasWindow()
        {
            // The permission lookup matches a menu entry by the window's Title; when none matches,
            // a new PermissaoMenu with default flags is used.
            InitializeComponent();

            #region PERMISSÕES
            // Permissões do usuário
            Permissao = Parametros.PermissoesMenu.Where(w => w.NomeMenu.Equals(Title)).FirstOrDefault() ?? new PermissaoMenu();
            #endregion

            txtPesquisa.Focus();
        }

        /// <summary>
        /// Novo Registro.
        /// </summary>
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }
        /// <summary>
        /// Imprimir Registros.
        /// </summary>
        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            ImprimirRegistros();
        }
        /// <summary>
        /// Fechar.
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Direciona a visualização do registro ao dar 2 clicks sobre o mesmo.
        /// </summary>
        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on anything other than an Entrada row, such as the header or empty
            // space, are ignored.
            if (dgRegistros.SelectedItem is not Entrada registro) return;

            // Fechar janela caso ela exista
            if (Auxiliar.IsAbertoWindow<EntradaWindow>())
                Functions.Functions.ObterWindow<EntradaWindow>().Close();

            // Any EntradaWindow already open is closed first, so at most one is open at a time.
            new EntradaWindow(Permissao, registro).Show();
        }
        /// <summary>
        /// Pesquisar.
        /// </summary>
        private void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e)
        {
            PesquisarRegistros();
        }
        /// <summary>
        /// Evento de Input de Teclas na Janela.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Esc closes, F2 starts a new entry, F3 prints, F4 exports XMLs, F5 reloads the list
            // and F6 imports; Importar checks btnImportar itself, so F6 obeys the same permission
            // as the button.
            if (e.Key.Equals(Key.Escape))
                Close();
            else if (e.Key.Equals(Key.F2))
                NovoRegistro();
            else if (e.Key.Equals(Key.F3))
                ImprimirRegistros();
            else if (e.Key.Equals(Key.F4))
                ExportarNotasEntradas();
            else if (e.Key.Equals(Key.F5))
                ListarRegistros();
            else if (e.Key.Equals(Key.F6))
                Importar();
        }
        /// <summary>
        /// Ao Carregar a Tela.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Permissions are applied before the list loads, so the disabled buttons and the
            // favorite icon are already set when the data appears.
            VerificarPermissoesUsuario();
            ListarRegistros();
        }
        /// <summary>
        /// Favoritar.
        /// </summary>
        private void btnFavoritar_Click(object sender, RoutedEventArgs e)
        {
            // The favorite state is read from the icon's current brush: white becomes yellow, and
            // any other colour becomes white.
            if (iconFavoritar.Foreground.ToString().Equals("#FFFFFFFF"))
                // Amarelo
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFF00");
            else
                // Branco
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFFFF");

            // The flag is flipped and saved, then the main window's menu is rebuilt if that window
            // is open, so its favorites reflect the change.
            Permissao.isFavorito = !Permissao.isFavorito;
            PermissoesMenuDAO.GravarFavorito(Permissao);

            if (Auxiliar.IsAbertoWindow<MainWindow>())
                Functions.Functions.ObterWindow<MainWindow>().CarregarMenu();
        }

        /// <summary>
        /// Checking or unchecking the box re-runs the search, because the filter reads the checkbox
        /// state.
        /// </summary>
        private void chkMostrarEntradasAjusteEstoque_Checked(object sender, RoutedEventArgs e)
        {
            PesquisarRegistros();
        }
        private void chkMostrarEntradasAjusteEstoque_Unchecked(object sender, RoutedEventArgs e)
        {
            PesquisarRegistros();
        }
        /// <summary>
        /// These pickers re-filter when the selection changes, while the emission pickers below do
        /// so only on LostFocus.
        /// </summary>
        private void dtpDataInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            PesquisarRegistros();
        }
        private void dtpDataFinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            PesquisarRegistros();
        }
        private void dtpDataEmissaoFinal_LostFocus(object sender, RoutedEventArgs e)
        {
            PesquisarRegistros();
        }
        private void dtpDataEmissaoInicial_LostFocus(object sender, RoutedEventArgs e)
        {
            PesquisarRegistros();
        }
        private void btnImportar_Click(object sender, RoutedEventArgs e)
        {
            Importar();
        }
        private void btnExportarNotasEntradas_Click(object sender, RoutedEventArgs e)
        {
            ExportarNotasEntradas();
        }
        private void btnBaixarxml_Click(object sender, RoutedEventArgs e)
        {
            // Opens the site through Auxiliar.StartProcess.
            Auxiliar.StartProcess("https://www.fsist.com.br/");
        }
        #endregion

        #region FUNÇÕES E ROTINAS
        /// <summary>
        /// Inicia a tela de registro de uma nova entrada.
        /// </summary>
        private void NovoRegistro()
        {
            // Fechar janela caso ela exista
            if (Auxiliar.IsAbertoWindow<EntradaWindow>())
                Functions.Functions.ObterWindow<EntradaWindow>().Close();

            // A blank Entrada is passed, so EntradaWindow opens in insert mode with the shared
            // permissions.
            new EntradaWindow(Permissao, new Entrada()).Show();
        }
        /// <summary>
        /// Lista os registros.
        /// </summary>
        public void ListarRegistros()
        {
            // Replacing ItemsSource with a fresh list discards the previous view's filter, so the
            // search is re-applied at once.
            dgRegistros.ItemsSource = EntradasDAO.Listar();
            PesquisarRegistros();
        }
        /// <summary>
        /// Imprimir Registros.
        /// </summary>
        private void ImprimirRegistros()
        {
            // Both emission pickers are required; the report receives them as dd/MM/yyyy strings.
            if (!dtpDataEmissaoInicial.SelectedDate.HasValue || !dtpDataEmissaoFinal.SelectedDate.HasValue)
            {
                Auxiliar.ExibirMensagem("Selecione o período.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            Auxiliar.IniciarLoading("Preparando Relatório...", true);

            var envioDocumentoFiscal = new EnvioDocumentoFiscal(dtpDataEmissaoInicial.SelectedDate.Value.ToString("dd/MM/yyyy"), dtpDataEmissaoFinal.SelectedDate.Value.ToString("dd/MM/yyyy"));
            envioDocumentoFiscal.GerarRelatorioLivroEntrada();

            Auxiliar.FinalizarLoading();
        }
        /// <summary>
        /// Pesquisar.
        /// </summary>
        private void PesquisarRegistros()
        {
            // An empty picker gives an empty string here; when IsDate returns DateTime.MinValue,
            // the start bound stays open.
            var dataInicial = Auxiliar.IsDate(dtpDataEmissaoInicial.SelectedDate.ToString());
            if (dataInicial.Equals(DateTime.MinValue))
                dataInicial = DateTime.MinValue;

            // An open end bound becomes DateTime.MaxValue; a picked date is pushed to 23:59 of
            // that day so entries made on it pass, e.g. 10/03 00:00 becomes 10/03 23:59.
            var dataFinal = Auxiliar.IsDate(dtpDataEmissaoFinal.SelectedDate.ToString());
            if (dataFinal.Equals(DateTime.MinValue))
                dataFinal = DateTime.MaxValue;
            else
            {
                dataFinal = dataFinal.AddHours(23);
                dataFinal = dataFinal.AddMinutes(59);
            }

            // On the first call ItemsSource can still be null, so an empty sequence stands in and
            // GetDefaultView gets a non-null source.
            ICollectionView registros = CollectionViewSource.GetDefaultView(dgRegistros.ItemsSource ?? Enumerable.Empty<object>());
            // The search text is trimmed, stripped of accents and lowercased before matching.
            var pesquisa = Auxiliar.RemoverAcentos(txtPesquisa.Text.Trim()).ToLower();

            // With no search text, the predicate checks only the dates and the adjustment rule.
            if (pesquisa.Equals(string.Empty))
                registros.Filter = o =>
                    {
                        var entrada = o as Entrada;
                        

                        // The date bounds are checked against DataHoraEntrada, the entry time;
                        // dataFinal is never MinValue at this point, so the upper comparison
                        // always runs. The checkbox rule: when checked, only entries with a
                        // non-null Observacao pass; when unchecked, entries whose Observacao
                        // contains "Ajuste de Estoque." are hidden, and a null Observacao passes.
                        return (dataInicial.Equals(DateTime.MinValue) || entrada.DataHoraEntrada >= dataInicial) &&
                        (dataFinal.Equals(DateTime.MinValue) || entrada.DataHoraEntrada <= dataFinal) &&
                        (Convert.ToBoolean(chkMostrarEntradasAjusteEstoque.IsChecked) ? entrada.Observacao != null : !(entrada.Observacao?.Contains("Ajuste de Estoque.") ?? false));

                    };
            else
                registros.Filter = o =>
                {
                    var entrada = o as Entrada;

                    // A row matches when the text appears in any one field: the accent-stripped
                    // lowercased Observacao, the entry code, the NF number, the lowercased entity
                    // name, the NF total, or the entry and emission date strings in
                    // current-culture format. For example, "12" matches an NF number 1203 or any
                    // date containing 12. The checkbox is read each time the predicate runs, not
                    // captured.
                    return ((Auxiliar.RemoverAcentos((entrada.Observacao ?? string.Empty).ToLower()).Contains(pesquisa) ||
                    entrada.CodigoEntrada.ToString().Contains(pesquisa) ||
                    entrada.NF.Numero.ToString().Contains(pesquisa) ||
                    entrada.Entidade.NomeEntidade.ToLower().Contains(pesquisa) ||
                    entrada.NF.ValorTotal.ToString().Contains(pesquisa) ||
                    entrada.DataHoraEntrada.ToString().Contains(pesquisa) ||
                    entrada.NF.DataHoraEmissao.ToString().Contains(pesquisa))) &&
                    (Convert.ToBoolean(chkMostrarEntradasAjusteEstoque.IsChecked) ? entrada.Observacao != null : !(entrada.Observacao?.Contains("Ajuste de Estoque.") ?? false)) &&
                    (dataInicial.Equals(DateTime.MinValue) || entrada.DataHoraEntrada >= dataInicial) &&
                        (dataFinal.Equals(DateTime.MinValue) || entrada.DataHoraEntrada <= dataFinal);
                };

            // The grid is bound to the filtered view, so it shows only the rows that pass.
            dgRegistros.ItemsSource = registros;
        }
        /// <summary>
        /// Verificar Permissão.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            // A saved favorite is shown by turning the icon yellow on load.
            if (Permissao.isFavorito)
                // Amarelo
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFF00");

            // Desativar insert e edit
            if (!Permissao.isAlterar)
            {
                // Without edit permission, both the new-entry and import buttons are disabled.
                btnNovo.IsEnabled =
                btnImportar.IsEnabled = false;
            }
        }

        private void Importar()
        {
            // Returning on a disabled button carries the permission check to the F6 shortcut.
            if (!btnImportar.IsEnabled)
                return;

            // When fiscal use is enabled, importing needs a default purchase operation; a
            // CodigoOperacao of 0 counts as not configured.
            if (Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                if (Parametros.Configuracao.OperacaoPadraoCompra.CodigoOperacao.Equals(0))
                {
                    Auxiliar.ExibirMensagem("A operação padrão de compra não foi configurada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
            }

            // The dialog returns a tuple: Item1 is true when the user confirmed, and Item2 is the
            // chosen key.
            var opcoes = new Dictionary<int, string>
            {
                { 1, "Importar por Arquivo" },
                { 2, "Importar por Diretório" }
            };
            var resultado = Functions.Functions.ExibirOpcoes("SELECIONE O MODO DE IMPORTAÇÃO", opcoes);
            if (resultado.Item1)
            {
                if (resultado.Item2.Equals(1))
                {
                    // Single-file import runs modally; a non-zero CodigoEntrada afterwards means
                    // an entry was created.
                    var entradaXMLsWindow = new EntradaXMLWindow();
                    entradaXMLsWindow.ShowDialog();
                    if (!entradaXMLsWindow.CodigoEntrada.Equals(0))
                    {
                        ListarRegistros();

                        // Fechar janela caso ela exista
                        if (Auxiliar.IsAbertoWindow<EntradaWindow>())
                            Functions.Functions.ObterWindow<EntradaWindow>().Close();

                        // The list is reloaded, then the new entry is read back and opened for
                        // editing in place of any open EntradaWindow.
                        var entrada = EntradasDAO.Recuperar(entradaXMLsWindow.CodigoEntrada);
                        new EntradaWindow(Permissao, entrada).Show();
                    }
                }
                else
                {
                    var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                    folderBrowserDialog.ShowDialog();
                    // SelectedPath stays empty when the dialog is cancelled, and nothing is done.
                    if (!folderBrowserDialog.SelectedPath.Equals(string.Empty))
                    {
                        // Only *.xml files directly in the chosen folder are taken; subfolders are
                        // not searched.
                        string[] arquivos = Directory.GetFiles(folderBrowserDialog.SelectedPath, "*.xml");
                        if (arquivos.Length.Equals(0))
                            Auxiliar.ExibirMensagem("Nenhum arquivo com a extensão 'XML' foi encontrado no diretório selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                        else
                        {
                            var entradaXMLsWindow = new EntradaXMLsWindow()
                            {
                                Arquivos = arquivos
                            };
                            entradaXMLsWindow.ShowDialog();

                            // After a confirmed batch import, the list is reloaded and this window
                            // closes.
                            if (entradaXMLsWindow.DialogResult.Equals(true))
                            {
                                ListarRegistros();
                                Close();
                            }
                        }
                    }
                }
            }
        }
        private void ExportarNotasEntradas()
        {
            // Export needs both emission pickers; otherwise only a warning is shown.
            var dataInicial = dtpDataEmissaoInicial.SelectedDate;
            var dataFinal = dtpDataEmissaoFinal.SelectedDate;

            if (dataInicial.HasValue && dataFinal.HasValue)
            {
                Auxiliar.IniciarLoading("Preparando Arquivos...", true);
                // The notes come back as key/XML pairs, and the key names each output file.
                var notasEntradas = EntradasDAO.ListarNotasEntradas(dataInicial.Value, dataFinal.Value);

                // The output folder is deleted recursively and recreated on every export, so files
                // from earlier exports are removed, even when this run finds no notes.
                var diretorio = DefinirDiretorio();
                if (Directory.Exists(diretorio))
                    Directory.Delete(diretorio, true);

                Directory.CreateDirectory(diretorio);

                if (notasEntradas.Count > 0)
                {
                    foreach (var nota in notasEntradas)
                    {
                        Auxiliar.AtualizarLoading("Baixando Notas...");

                        var chave = nota.Key;
                        var extension = ".xml";
                        // The file path is the folder (ending in a backslash) plus the key plus
                        // .xml; notes with an empty key are skipped.
                        var path = diretorio + chave + extension;

                        if (!string.IsNullOrEmpty(chave))
                        {
                            // Any existing file is deleted first, so AppendAllText writes exactly
                            // one copy of the note.
                            if (File.Exists(path))
                                File.Delete(path);

                            // If the XML fails to parse, FormatarXml returns an empty string and
                            // an empty file is written.
                            File.AppendAllText(path, FormatarXml(nota.Value));
                        }
                    }

                    Auxiliar.FinalizarLoading();
                    Auxiliar.ExibirMensagem("Notas Exportadas com sucesso.", "Exportação bem sucedido", MessageBoxTipo.OK, MessageBoxImagem.Informacao, 5);
                }
                else
                {
                    // With no notes, the loading indicator closes without a message.
                    Auxiliar.FinalizarLoading();
                }
            }
            else
            {
                Auxiliar.ExibirMensagem("Favor selecionar período inicial e final.", "Selecionar Período", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            }
        }
        /// <summary>
        /// Returns the parent of the current directory plus fiscal\Entradas\, with a trailing
        /// backslash.
        /// </summary>
        private string DefinirDiretorio()
        {
            var pastas = Environment.CurrentDirectory.Split('\\');
            var diretorio = string.Empty;
            for (var i = 0; i < pastas.Count(); i++)
            {
                // Every segment but the last is kept: for C:\App\bin the segments are C:, App and
                // bin, the loop stops at index 2, and the result is C:\App\fiscal\Entradas\.
                if (i > pastas.Count() - 2)
                    break;

                diretorio += pastas[i] + "\\";
            }

            return diretorio + @"fiscal\Entradas\";
        }
        /// <summary>
        /// Re-indents an XML string by loading it into an XmlDocument and writing its content with
        /// an indenting XmlTextWriter into a memory stream.
        /// </summary>
        private static string FormatarXml(string xml)
        {
            var formattedXml = string.Empty;
            var stringBuilder = new MemoryStream();
            // The writer encodes in UTF-16 into the memory stream, and the StreamReader later
            // reads those bytes back as text.
            var xmlTextWriter = new XmlTextWriter(stringBuilder, System.Text.Encoding.Unicode);
            var xmlDocument = new XmlDocument();

            try
            {
                // Carrega o XML
                xmlDocument.LoadXml(xml);

                // Formata o XML
                xmlTextWriter.Formatting = Formatting.Indented;
                // WriteContentTo writes the document's children, and Flush pushes buffered output
                // into the stream before it is read.
                xmlDocument.WriteContentTo(xmlTextWriter);
                xmlTextWriter.Flush();
                stringBuilder.Flush();

                // Retorna o XML formatado.
                stringBuilder.Position = 0;
                // The stream position is reset to 0 beforehand, so the whole written text is read
                // and not an empty tail.
                formattedXml = new StreamReader(stringBuilder).ReadToEnd();
            }
            catch (XmlException ex)
            {
                // Only an XmlException is caught: it is reported and the method returns an empty
                // string, while any other exception propagates.
                Auxiliar.RecuperarErro(ex);
            }

            stringBuilder.Close();
            xmlTextWriter.Close();
            return formattedXml;
        }
        /// <summary>
        /// Builds one InfoProduto per det element of each NF-e XML in the emission range, taking
        /// the CFOP from the stored entry items that share the det's item number.
        /// </summary>
        private List<Entrada.InfoProduto> ObterItensDeXml()
        {
            var dataInicial = Auxiliar.IsDate(dtpDataEmissaoInicial.SelectedDate.ToString());
            var dataFinal = Auxiliar.IsDate(dtpDataEmissaoFinal.SelectedDate.ToString());

            // An empty picker gives DateTime.MinValue from IsDate, and that value is passed to the
            // query as is.
            var xmls = EntradasDAO.ObterXmls(dataInicial, dataFinal);
            var infoProdutos = new List<Entrada.InfoProduto>();

            try
            {
                // Verifica de tem registros
                if (xmls.Count > 0)
                {
                    // Percorrer cada registro de XML
                    foreach (var xml in xmls)
                    {
                        var textoXML = xml.Value;
                        // The XML's key is used to list that entry's stored items, which supply
                        // the CFOP below.
                        var itens = EntradasDAO.ListarItens(xml.Key);
                        var xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(textoXML);

                        // Buscar tag principal
                        var infNFe = xmlDocument.GetElementsByTagName("infNFe")[0];

                        // Informações da Nota
                        var chave = infNFe?.Attributes.GetNamedItem("Id").Value?.Replace("NFe", string.Empty);
                        // Emission date and number are read from infNFe's first child; the key
                        // comes from the Id attribute with "NFe" removed.
                        var dataEmissao = infNFe.FirstChild["dhEmi"]?.InnerText;
                        var numero = infNFe.FirstChild["nNF"]?.InnerText;
                        // When parsing fails, dtEmissao keeps its default of DateTime.MinValue.
                        DateTime.TryParse(dataEmissao, out DateTime dtEmissao);

                        // Percorrer os produtos
                        var produtos = xmlDocument.GetElementsByTagName("det");
                        foreach (XmlNode produto in produtos)
                        {
                            // The first attribute of det is taken as the item number and matched
                            // against CodigoItem.
                            var codigoItem = Auxiliar.IsInt(produto.Attributes.Item(0).Value);
                            var informacoesProduto = produto.FirstChild;
                            var infoProduto = new Entrada.InfoProduto();

                            // Informações do  Produto
                            if (informacoesProduto != null)
                            {
                                // The dot is swapped for a comma so the value parses under a
                                // comma-decimal culture, e.g. "10.50" becomes 10,50; a missing or
                                // unparsable value gives 0.
                                decimal.TryParse(informacoesProduto["vProd"]?.InnerText.Replace('.', ','), out decimal valorTotalProduto);
                                // When no stored item matches the item number, the CFOP lookup
                                // throws; the outer catch then ends the whole loop and the method
                                // returns the products gathered so far.
                                infoProduto = new Entrada.InfoProduto
                                {
                                    Chave = chave,
                                    Numero = Auxiliar.IsInt(numero),
                                    DataEmissao = dtEmissao,
                                    CodigoProduto = informacoesProduto["cProd"]?.InnerText,
                                    Descricao = informacoesProduto["xProd"]?.InnerText,
                                    RegistroCFOP = itens.FirstOrDefault(x => x.CodigoItem == codigoItem).CFOP.CodigoCFOP.ToString(),
                                    Valor = valorTotalProduto
                                };
                            }

                            // Obtém a tag de impostos do produto
                            var impostos = produto.ChildNodes[1];

                            // Pega as informações de ST
                            var icms = impostos.FirstChild.FirstChild;
                            // The tax group is det's second child, and ICMS data is its first
                            // child's first child; a missing vICMSST leaves 0.
                            if (icms != null)
                            {
                                decimal.TryParse(icms["vICMSST"]?.InnerText.Replace('.', ','), out decimal valorICMSST);
                                infoProduto.valorICMSST = valorICMSST;
                            }

                            // Pega as informações de IPI
                            var ipi = impostos.ChildNodes[1].LastChild;
                            // IPI is taken from the last child of the second tax node, and only
                            // when that child is IPITrib.
                            if (ipi != null && ipi.LocalName == "IPITrib")
                            {
                                decimal.TryParse(ipi["vIPI"]?.InnerText.Replace('.', ','), out decimal valorIPI);
                                infoProduto.valorIPI = valorIPI;
                            }

                            // The product is added even when det has no first child, carrying only
                            // the tax values.
                            infoProdutos.Add(infoProduto);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported through RecuperarErro, and the partial list is still
                // returned.
                Auxiliar.RecuperarErro(ex);
            }
            return infoProdutos;
        }
        #endregion
    }
}
