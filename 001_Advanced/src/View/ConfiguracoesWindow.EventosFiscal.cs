/*
 * Handles the settings window's events for database backup, the fiscal settings, paired selectors,
 * the server service and the table-tab list. Each paired selector is a combo box with a text box
 * that mirrors the code of the chosen item. SelectionChanged writes the code into the text box,
 * and LostFocus turns a typed code back into a selection. Backup and fiscal export work through
 * window properties such as DiretorioExportacaoBackup, PeriodoInicialFiscal and
 * RetornoEnvioDocumentosFiscal, which are set before the worker methods run. Long tasks show the
 * Auxiliar loading indicator. AjustarDataHoraEmissao and EnviarDocumentosFiscais close it
 * themselves on both success and error.
 */
namespace Advanced.View
{
    #region Usings
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing.Printing;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Net.Mail;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Xml;
    using MahApps.Metro.Controls;
    using Advanced.Domain.Entities;
    using Advanced.Domain.Entities.Vendas;
    using Advanced.Domain.Entities.Cadastros;
    using Advanced.Domain.Entities.Fiscal;
    using Advanced.Domain.Entities.Utils.Extensions;
    using Advanced.Functions;
    using Advanced.Repository;
    using Advanced.Repository.Fiscal;
    using Advanced.Repository.Advanced.Fiscal;
    using Advanced.Domain.Entities.Financeiro;

    #endregion

    /// <summary>
    /// Lógica interna para ConfiguracoesWindow.xaml
    /// </summary>
    public partial class ConfiguracoesWindow : MetroWindow
    {
        #region Eventos
        /// <summary>
        /// Exportar backup do banco de dados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExportarBackupBancoDados_Click(object sender, RoutedEventArgs e)
        {
            // Nothing starts unless a backup directory has been typed in. With blank or
            // whitespace-only text, focus moves back to the field and an error is shown, and no
            // loading indicator is opened.
            if (string.IsNullOrWhiteSpace(this.txtDiretorioBackupBancoDados.Text))
            {
                this.txtDiretorioBackupBancoDados.Focus();
                Auxiliar.ExibirMensagem("Diretório para exportar o backup não foi informado.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }
            // The loading indicator opens here and is not closed in this handler, so it stays up
            // while ExportarBd runs.
            Auxiliar.IniciarLoading("Realizando Backup...");

            // The target directory and the "already exported" flag are set before ExportarBd is
            // called, so they are in place for this request when the export starts.
            this.DiretorioExportacaoBackup = this.txtDiretorioBackupBancoDados.Text;
            this.IsExportouBackupBancoDados = false;

            this.ExportarBd();
        }

        /// <summary>
        /// Importar backup do banco de dados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImportarBackupBancoDados_Click(object sender, RoutedEventArgs e)
        {
            // User code 1 skips the check entirely, because of short-circuit evaluation. Any other
            // user gets the permission login against the admin user list, and a result of 0 counts
            // as refusal and stops the import.
            if (Parametros.Usuario.CodigoUsuario != 1 && Advanced.Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para importar backups do banco de dados.", Repository.Cadastros.UsuariosDAO.ListarUsuarioAdmin()) == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }

            // A Windows Forms file dialog is used from WPF, filtered to .sql files.
            var openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = "sql",
                Filter = "SQL (*.sql)|*.sql"
            };
            // The dialog's result value is ignored. A cancelled dialog is caught instead by
            // FileName staying empty, which returns before any loading indicator is shown.
            openFileDialog.ShowDialog();
            if (string.IsNullOrWhiteSpace(openFileDialog.FileName))
            {
                return;
            }

            // The chosen path is stored in DiretorioImportacaoBackup before ImportarBd is called.
            // The loading indicator opened next is not closed in this handler.
            this.DiretorioImportacaoBackup = openFileDialog.FileName;
            Auxiliar.IniciarLoading("Importando Backup...");
            this.ImportarBd();
        }

        /// <summary>
        /// Marcar ou desmarcar menu como favorito.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgFavoritos_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any mouse-up over the grid with a row selected toggles that row, so clicking the
            // same row twice turns its favourite flag on and then off.
            PermissaoMenu menu = this.dgFavoritos.SelectedItem as PermissaoMenu;
            if (menu == null)
            {
                return;
            }

            menu.isFavorito = !menu.isFavorito;

            // A DataGrid's Items is an ItemCollection, which derives from CollectionView, so the
            // cast holds. Refresh re-reads the items so the grid shows the toggled flag.
            CollectionView viewListarProdutosMercadorias = (CollectionView)this.dgFavoritos.Items;
            viewListarProdutosMercadorias.Refresh();
        }
        
        /// <summary>
        /// Ajustar a data de emissão das notas fiscais.
        /// </summary>
        private void AjustarDataHoraEmissao()
        {
            // Lists the notes registered between PeriodoInicialFiscal and PeriodoFinalFiscal, then
            // reads each qualifying note's XML. It takes the emission time from ide/dhEmi and the
            // receipt time from infProt/dhRecbto. When the day differs, it rewrites both the XML
            // text and the stored emission date so that they equal the receipt time minus two
            // seconds. Any exception stops the remaining notes and goes to RecuperarErro.
            try
            {
                // Listar notas fiscais do período.
                var notasFiscais = NotasFiscaisDAO.ListarPorPeriodoCadastro(this.PeriodoInicialFiscal.IsDate(), this.PeriodoFinalFiscal.IsDate());

                // Verificar a necessidade de ajustar as datas das notas fiscais.
                foreach (NotaFiscal notaFiscal in notasFiscais)
                {
                    // Only notes with Status 100 and non-empty XML are examined. The progress
                    // counter uses the note's position in the full list, so skipped notes still
                    // advance the numbering, for example 3/10 even if notes 1 and 2 were skipped.
                    if (notaFiscal.Status == 100 && !string.IsNullOrWhiteSpace(notaFiscal.XML))
                    {
                        // Informar progresso do ajuste de data da emissão.
                        Auxiliar.AtualizarLoading($"Ajustando Data de Emissão ({notasFiscais.IndexOf(notaFiscal) + 1}/{notasFiscais.Count})");

                        // Buscar data emissão e data autorização.
                        XmlDocument xmlNFE = new XmlDocument();
                        // LoadXml throws on malformed XML, which ends the loop for every remaining
                        // note.
                        xmlNFE.LoadXml(notaFiscal.XML);

                        // These start at DateTime.MinValue and 0, so a missing tag leaves that
                        // value in place. A note without a positive nNF is never changed.
                        DateTime dtEmissao = DateTime.MinValue;
                        DateTime dtAutorizacao = DateTime.MinValue;
                        int nNF = 0;

                        // Buscar tags especificas.
                        XmlNodeList nodeListIde = xmlNFE.GetElementsByTagName("ide");
                        XmlNodeList nodeListProt = xmlNFE.GetElementsByTagName("infProt");

                        // Formatar tags.
                        string dhEmissao = string.Empty;
                        string dhEmissaoXML = string.Empty;

                        // If several ide elements exist, the last one read wins. dhEmissaoXML
                        // keeps the raw dhEmi text, and AjustarDataEmissao later receives it as
                        // the value to be replaced.
                        foreach (XmlNode n in nodeListIde)
                        {
                            if (n["dhEmi"]?.InnerText != null)
                            {
                                dtEmissao = n.GetXmlDataProperty<DateTime>("dhEmi");
                                dhEmissaoXML = n.GetXmlDataProperty<string>("dhEmi");
                            }
                            nNF = n.GetXmlDataProperty<int>("nNF");
                            n.GetXmlDataProperty<int>("mod");
                            n.GetXmlDataProperty<string>("serie");
                        }
                        // A note must carry a dhRecbto. Without one, dtAutorizacao stays at
                        // DateTime.MinValue, and subtracting two seconds from it throws
                        // ArgumentOutOfRangeException, which sends control to the catch block.
                        foreach (XmlNode n in nodeListProt)
                        {
                            if (n["dhRecbto"]?.InnerText != null)
                            {
                                dtAutorizacao = n.GetXmlDataProperty<DateTime>("dhRecbto");
                            }
                        }
                        // The receipt time is moved back two seconds before any comparison. The
                        // note is rewritten only when nNF is positive and the month-day of dhEmi
                        // differs from that adjusted time. For example, a receipt at 00:00:01
                        // becomes 23:59:59 of the previous day. An emission on the receipt day
                        // then no longer matches and gets rewritten to 23:59:59.
                        ;

                        // Diminui 2 segundos na data de autorização.
                        dtAutorizacao = dtAutorizacao.AddMilliseconds(-2000);

                        // The new dhEmi text is built in the form yyyy-MM-ddTHH:mm:ss followed by
                        // an offset. The offset is -02:00 when the local time zone is in daylight
                        // saving at that moment, and -03:00 otherwise.
                        dhEmissao = dtAutorizacao.ToString("yyyy-MM-dd") + "T" + dtAutorizacao.ToString("HH:mm:ss") + (TimeZoneInfo.Local.IsDaylightSavingTime(dtAutorizacao) ? "-02:00" : "-03:00");

                        // Validar se a data não for igual a de autorização.
                        if (nNF > 0 && dtEmissao.ToString("MM-dd") != dtAutorizacao.ToString("MM-dd"))
                        {
                            // Alterar datas no XML.
                            NotasFiscaisDAO.AjustarDataEmissao(notaFiscal, dhEmissaoXML, dhEmissao);
                            // Alterar data de emissão no registro da nota fiscal.
                            NotasFiscaisDAO.AtualizarDataEmissao(notaFiscal, dtAutorizacao);
                        }
                    }
                }

                // This message appears after the loop even when no note needed a change.
                Auxiliar.ExibirMensagem("A data de emissão das notas fiscais foram ajustadas com sucesso.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
            // Runs after both the success path and the catch block, so the loading indicator
            // closes either way.
            Auxiliar.FinalizarLoading();
        }

        /// <summary>
        /// Exportar documentos fiscais.
        /// </summary>
        private void EnviarDocumentosFiscais()
        {
            // Builds the fiscal files for the PeriodoInicialFiscal–PeriodoFinalFiscal range and
            // records the send information. It then may open the output folder. On failure, the
            // message is kept in RetornoEnvioDocumentosFiscal and shown to the user. The loading
            // indicator is closed in every case.
            try
            {
                // Buscar documentos selecionados.
                var documentos = this.dgDocumentos.Items.Cast<ModelExibicao>().ToList();

                // Exportar documentos fiscais.
                var envioDocumentoFiscal = new Advanced.Functions.ObrigacaoFiscal.EnvioDocumentoFiscal(this.PeriodoInicialFiscal, this.PeriodoFinalFiscal, false);
                // The files must be generated before GerarInfoEnvio is read and before
                // DiretorioArquivo is taken, since both describe the result of this run.
                envioDocumentoFiscal.GerarArquivosFiscais();

                EnvioDocumentosFiscaisDAO.Gravar(envioDocumentoFiscal.GerarInfoEnvio());
                // The output directory is kept on the window so other code can find where the
                // files went.
                this.DiretorioArquivoExportacaoDocumentosFiscal = envioDocumentoFiscal.DiretorioArquivo;

                // Abrir diretório
                if (string.IsNullOrWhiteSpace(this.RetornoEnvioDocumentosFiscal) && Directory.Exists(this.DiretorioArquivoExportacaoDocumentosFiscal) && !this.IsEnviarEmailExportacaoDocumentosFiscal)
                {
                    // The folder opens only when no earlier error text is stored, the directory
                    // exists and the e-mail option is off. RetornoEnvioDocumentosFiscal is set in
                    // the catch block and not cleared here, so after one failure later successful
                    // runs do not open the folder.
                    this.DiretorioArquivoExportacaoDocumentosFiscal.StartProcess();
                }
            }
            catch (Exception ex)
            {
                // The error text is stored before it is shown, and it feeds the folder-opening
                // condition above.
                this.RetornoEnvioDocumentosFiscal = ex.Message;
                ex.RecuperarErro(false);
                Auxiliar.ExibirMensagem("Ocorreu um erro durante a exportação dos documentos fiscais. Tente novamente ou entre em contato com o suporte técnico: \n" + this.RetornoEnvioDocumentosFiscal, this.Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso);
            }
            Auxiliar.FinalizarLoading();
        }

        /// <summary>
        /// Alterar registro selecionado.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboOperacaoPadraoVenda_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The mirror box is reset to "0" first, so a cleared selection leaves "0" rather than
            // the previous code.
            this.txtRegistroOperacaoPadraoVenda.Text = "0";

            // SelectedValue must be an OperacaoMin. Any other value, or no selection, stops at the
            // null check with "0" shown.
            OperacaoMin operacao = this.cboOperacaoPadraoVenda.SelectedValue as OperacaoMin;
            if (operacao == null)
            {
                return;
            }

            this.txtRegistroOperacaoPadraoVenda.Text = operacao.CodigoOperacao.ToString();
        }

        /// <summary>
        /// Validar combobox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboOperacaoPadraoVenda_LostFocus(object sender, RoutedEventArgs e)
        {
            // A nonzero parsed code is looked up among the combo's items by CodigoOperacao.
            // FindIndex gives -1 when no item matches, which clears the selection. Setting
            // SelectedIndex raises SelectionChanged, and that handler rewrites the mirror box. For
            // example, typing "7" with an operation coded 7 selects it and shows 7. Typing "99"
            // with no such code empties both boxes.
            int codigo = this.cboOperacaoPadraoVenda.Text.IsInt();
            if (codigo != 0)
            {
                List<OperacaoMin> lista = this.cboOperacaoPadraoVenda.Items.Cast<OperacaoMin>().ToList();
                // The Cast throws if any item in the combo is not an OperacaoMin.
                this.cboOperacaoPadraoVenda.SelectedIndex = lista.FindIndex(i => i.CodigoOperacao == codigo);
            }
            if (this.cboOperacaoPadraoVenda.SelectedIndex == -1)
            {
                this.cboOperacaoPadraoVenda.Text = this.txtRegistroOperacaoPadraoVenda.Text = string.Empty;
            }
        }

        /// <summary>
        /// Alterar registro selecionado.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboOperacaoPadraoCompra_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same reset-then-copy rule as the sale operation, for the purchase operation box.
            this.txtRegistroOperacaoPadraoCompra.Text = "0";

            OperacaoMin operacao = this.cboOperacaoPadraoCompra.SelectedValue as OperacaoMin;
            if (operacao == null)
            {
                return;
            }

            this.txtRegistroOperacaoPadraoCompra.Text = operacao.CodigoOperacao.ToString();
        }

        /// <summary>
        /// Validar combobox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboOperacaoPadraoCompra_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same code lookup as the sale operation combo, matching CodigoOperacao among the
            // purchase operations. An unmatched code empties both boxes.
            int codigo = this.cboOperacaoPadraoCompra.Text.IsInt();
            if (codigo != 0)
            {
                List<OperacaoMin> lista = this.cboOperacaoPadraoCompra.Items.Cast<OperacaoMin>().ToList();
                this.cboOperacaoPadraoCompra.SelectedIndex = lista.FindIndex(i => i.CodigoOperacao == codigo);
            }
            if (this.cboOperacaoPadraoCompra.SelectedIndex == -1)
            {
                this.cboOperacaoPadraoCompra.Text = this.txtRegistroOperacaoPadraoCompra.Text = string.Empty;
            }
        }

        /// <summary>
        /// Alterar registro selecionado.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboMercadoriaTaxaGarcom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This pair reads SelectedItem rather than SelectedValue, and mirrors CodigoMercadoria
            // of a MercadoriaMin.
            this.txtRegistroMercadoriaTaxaGarcom.Text = "0";

            MercadoriaMin mercadoria = this.cboMercadoriaTaxaGarcom.SelectedItem as MercadoriaMin;
            if (mercadoria == null)
            {
                return;
            }

            this.txtRegistroMercadoriaTaxaGarcom.Text = mercadoria.CodigoMercadoria.ToString();
        }

        /// <summary>
        /// Validar combobox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboMercadoriaTaxaGarcom_LostFocus(object sender, RoutedEventArgs e)
        {
            // A typed nonzero code selects the MercadoriaMin with that CodigoMercadoria. If
            // nothing ends up selected, both the combo text and the mirror box are emptied.
            int codigo = this.cboMercadoriaTaxaGarcom.Text.IsInt();
            if (!codigo.Equals(0))
            {
                List<MercadoriaMin> lista = this.cboMercadoriaTaxaGarcom.Items.Cast<MercadoriaMin>().ToList();
                this.cboMercadoriaTaxaGarcom.SelectedIndex = lista.FindIndex(i => i.CodigoMercadoria == codigo);
            }
            if (this.cboMercadoriaTaxaGarcom.SelectedIndex.Equals(-1))
            {
                this.cboMercadoriaTaxaGarcom.Text = this.txtRegistroMercadoriaTaxaGarcom.Text = string.Empty;
            }
        }

        /// <summary>
        /// Alterar registro selecionado.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboMercadoriaTaxaEntrega_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same pattern for the delivery fee product, also read from SelectedItem.
            this.txtRegistroMercadoriaTaxaEntrega.Text = "0";

            MercadoriaMin mercadoria = this.cboMercadoriaTaxaEntrega.SelectedItem as MercadoriaMin;
            if (mercadoria == null)
            {
                return;
            }

            this.txtRegistroMercadoriaTaxaEntrega.Text = mercadoria.CodigoMercadoria.ToString();
        }

        /// <summary>
        /// Validar combobox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboMercadoriaTaxaEntrega_LostFocus(object sender, RoutedEventArgs e)
        {
            // A code typed here is matched against CodigoMercadoria. When the final index is -1,
            // both the combo text and the code box are cleared.
            int codigo = this.cboMercadoriaTaxaEntrega.Text.IsInt();
            if (codigo != 0)
            {
                List<MercadoriaMin> lista = this.cboMercadoriaTaxaEntrega.Items.Cast<MercadoriaMin>().ToList();
                this.cboMercadoriaTaxaEntrega.SelectedIndex = lista.FindIndex(i => i.CodigoMercadoria == codigo);
            }
            if (this.cboMercadoriaTaxaEntrega.SelectedIndex == -1)
            {
                this.cboMercadoriaTaxaEntrega.Text = this.txtRegistroMercadoriaTaxaEntrega.Text = string.Empty;
            }
        }

        /// <summary>
        /// Marcar ou desmarcar documento.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgDocumentos_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Toggles IsMarcado on the clicked document row. Clicking a row with no selection does
            // nothing.
            ModelExibicao modelExibicao = this.dgDocumentos.SelectedItem as ModelExibicao;
            if (modelExibicao == null)
            {
                return;
            }

            modelExibicao.IsMarcado = !modelExibicao.IsMarcado;

            // Refresh redraws the rows so the new IsMarcado value is shown.
            CollectionView viewListarProdutosMercadorias = (CollectionView)this.dgDocumentos.Items;
            viewListarProdutosMercadorias.Refresh();
        }

        /// <summary>
        /// Selecionar certificado do sistema.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelecionarCertificado_Click(object sender, RoutedEventArgs e)
        {
            // Buscar certificado do sistema.
            (string nome, string numero, DateTime validade) certificado = EnvioFiscal.SelecionarCertificadoDigital().ToValueTuple();

            // Pegar certificado selecionado.
            if (!string.IsNullOrWhiteSpace(certificado.nome))
            {
                // Apresentar dados do certificado.
                this.txtNomeCertificado.Text = certificado.nome;
                // Only a result with a non-blank name fills the three fields. The validity is
                // shown with ToShortDateString, so its format follows the current culture.
                this.txtNumeroCertificado.Text = certificado.numero;
                this.txtValidadeCertificado.Text = certificado.validade.ToShortDateString();
            }
        }

        /// <summary>
        /// Selecionar diretório dos esquemas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelecionarDiretorioEsquemasValidacao_Click(object sender, RoutedEventArgs e)
        {
            // The dialog result is not checked. A cancelled dialog leaves SelectedPath empty, so
            // the previous directory text is kept.
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.ShowDialog();

            if (!string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                this.txtDiretorioEsquemasValidacao.Text = folderBrowserDialog.SelectedPath;
        }

        /// <summary>
        /// Exportar documentos fiscais.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVisualizarDocumentos_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to ExportarDocumentos. The view button does not go through
            // EnviarDocumentosFiscais.
            ExportarDocumentos();
        }

        /// <summary>
        /// Exportar documentos fiscais.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEnviarDocumentos_Click(object sender, RoutedEventArgs e)
        {
            // The send button delegates to EnviarDocumentosFiscaisPorEmail.
            EnviarDocumentosFiscaisPorEmail();
        }

        /// <summary>
        /// Formatar o texto exibido.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCouvertArtistico_LostFocus(object sender, RoutedEventArgs e)
        {
            // The text is parsed with IsDecimal and rewritten with the "N" format in the current
            // culture, which gives two decimals with group separators. For example, 1234.5 shows
            // as "1.234,50" under pt-BR or "1,234.50" under en-US.
            txtCouvertArtistico.Text = txtCouvertArtistico.Text.IsDecimal().ToString("N");
        }

        /// <summary>
        /// Alterar registro selecionado.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboMercadoriaCouvertArtistico_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same reset-then-copy rule, with MercadoriaTamanho items read through SelectedValue.
            this.txtRegistroMercadoriaCouvertArtistico.Text = "0";
            MercadoriaTamanho mercadoria = this.cboMercadoriaCouvertArtistico.SelectedValue as MercadoriaTamanho;
            if (mercadoria == null)
            {
                return;
            }

            this.txtRegistroMercadoriaCouvertArtistico.Text = mercadoria.CodigoMercadoria.ToString();
        }

        /// <summary>
        /// Validar combobox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboMercadoriaCouvertArtistico_LostFocus(object sender, RoutedEventArgs e)
        {
            // A typed code is matched on CodigoMercadoria among the MercadoriaTamanho items. An
            // unmatched code empties both boxes.
            int codigo = this.cboMercadoriaCouvertArtistico.Text.IsInt();
            if (codigo != 0)
            {
                List<MercadoriaTamanho> lista = this.cboMercadoriaCouvertArtistico.Items.Cast<MercadoriaTamanho>().ToList();
                this.cboMercadoriaCouvertArtistico.SelectedIndex = lista.FindIndex(i => i.CodigoMercadoria == codigo);
            }
            if (this.cboMercadoriaCouvertArtistico.SelectedIndex == -1)
            {
                this.cboMercadoriaCouvertArtistico.Text = this.txtRegistroMercadoriaCouvertArtistico.Text = string.Empty;
            }
        }

        /// <summary>
        /// Clicar para cadastrar nova credenciadora.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNovaCredenciadora_Click(object sender, RoutedEventArgs e)
        {
            // Verificar se existe uma janela aberta.
            if (Auxiliar.IsAbertoWindow<CredenciadoraWindow>())
            {
                // Fechar janela aberta.
                Advanced.Functions.Functions.ObterWindow<CredenciadoraWindow>().Close();
            }

            // Any open CredenciadoraWindow is closed first, so only one is open at a time. The new
            // window gets an empty Credenciadora to fill in.
            new CredenciadoraWindow(new Credenciadora()).Show();
        }

        /// <summary>
        /// Dois cliques para abrir tela.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgCredenciadoras_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no row selected does nothing. Otherwise the selected
            // Credenciadora instance itself is passed to the new window, after any open one is
            // closed.
            Credenciadora credenciadora = this.dgCredenciadoras.SelectedItem as Credenciadora;
            if (credenciadora == null)
            {
                return;
            }

            // Verificar se existe uma janela aberta.
            if (Auxiliar.IsAbertoWindow<CredenciadoraWindow>())
            {
                // Fechar janela aberta.
                Advanced.Functions.Functions.ObterWindow<CredenciadoraWindow>().Close();
            }

            new CredenciadoraWindow(credenciadora).Show();
        }

        /// <summary>
        /// Iniciar serviço do servidor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnIniciarServidor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The user must confirm first. Answering no returns without touching the service.
                if (!Auxiliar.ExibirMensagem("Confirmar iniciar o servidor?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao))
                {
                    return;
                }

                // The server settings are reloaded only when IniciarServico reports success, so a
                // failed start leaves the displayed status unchanged.
                if (Auxiliar.IniciarServico(Parametros.NOME_SERVICO, true))
                {
                    CarregarConfiguracoesServidor();
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Parar serviço do servidor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPararServidor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Auxiliar.ExibirMensagem("Confirmar parar o servidor?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao))
                {
                    return;
                }

                // As with starting, the settings reload only when PararServico returns true.
                if (Auxiliar.PararServico(Parametros.NOME_SERVICO, true))
                {
                    CarregarConfiguracoesServidor();
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Clicar para atualizar status do servidor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAtualizarStatusServidor_Click(object sender, RoutedEventArgs e)
        {
            // Only reloads the server settings, with no confirmation or error handling of its own.
            CarregarConfiguracoesServidor();
        }

        /// <summary>
        /// Criar serviço do servidor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCriarServico_Click(object sender, RoutedEventArgs e)
        {
            // Creation needs the service executable next to the application's base directory and
            // no existing service. It also needs the user's confirmation. The checks stop in that
            // order at the first failure.
            try
            {
                // Validar executável.
                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + Parametros.NOME_EXECUTAVEL_SERVICO))
                {
                    Auxiliar.ExibirMensagem("O executável do servidor não foi encontrado.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                    return;
                }

                // Validar se existe o serviço.
                if (Auxiliar.VerificarExistenciaServico(Parametros.NOME_SERVICO))
                {
                    // An existing service blocks creation, so a repeated click cannot create a
                    // second one.
                    Auxiliar.ExibirMensagem("O servidor já existe.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                    return;
                }

                if (!Auxiliar.ExibirMensagem("Confirma criar o servidor?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao))
                {
                    return;
                }

                // After creation, the settings are reloaded so the new service status shows before
                // the success message.
                Auxiliar.CriarServico();

                this.CarregarConfiguracoesServidor();

                Auxiliar.ExibirMensagem("Servidor criado com sucesso.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Excluir serviço do servidor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExcluirServico_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deletion requires this executable to exist in the base directory and the service
                // to be present, and asks for confirmation before acting.
                string caminhoExecutavel = (AppDomain.CurrentDomain.BaseDirectory + "Advanced.Servidor.exe");
                // Validar executável.
                if (!File.Exists(caminhoExecutavel))
                {
                    Auxiliar.ExibirMensagem("O executável do servidor não foi encontrado.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                    return;
                }

                // Validar se existe o serviço.
                if (!Auxiliar.VerificarExistenciaServico(Parametros.NOME_SERVICO))
                {
                    Auxiliar.ExibirMensagem("O servidor não existe.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                    return;
                }

                if (!Auxiliar.ExibirMensagem("Confirma excluir o servidor?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao))
                {
                    return;
                }

                // Parar o serviço.
                Auxiliar.PararServico(Parametros.NOME_SERVICO, false);

                // Excluir o serviço.
                if (File.Exists(caminhoExecutavel))
                {
                    // The service is stopped before it is removed. Passing false to PararServico
                    // here comes before ExcluirServico is called.
                    Auxiliar.ExcluirServico();
                }

                // The status is reloaded so the window no longer shows the removed service.
                this.CarregarConfiguracoesServidor();

                Auxiliar.ExibirMensagem("Servidor excluído com sucesso.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Dois cliques para excluir comanda.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgComandas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Buscar comanda selecionada.
            Pedido comanda = this.dgComandas.SelectedItem as Pedido;

            // Validar se existe comanda selecionada.
            if (comanda == null)
            {
                return;
            }

            // Verificar se foi clicado na coluna X para excluir.
            if ((e.Source as DataGrid)?.CurrentColumn.Header.ToString() == "X")
            {
                // Only a double-click whose current column header is "X" deletes, and only after
                // confirmation. A double-click on any other column does nothing.
                if (!Auxiliar.ExibirMensagem("Confirma excluir a comanda cadastrada?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao))
                {
                    return;
                }

                // Buscar comandas selecionadas.
                List<Pedido> comandas = this.dgComandas.Items.Cast<Pedido>().ToList();

                // Excluir comanda selecionada.
                comandas.Remove(comanda);
                
                // Atualizar a exibição da tabela.
                this.dgComandas.ItemsSource = comandas;
                // The grid's rows are copied into a new list, the item is removed, and that list
                // becomes the ItemsSource. The change lives only in the grid here, and nothing is
                // written to storage by this handler.
                CollectionView viewComandas = (CollectionView)this.dgComandas.Items;
                viewComandas.Refresh();
            }
        }

        /// <summary>
        /// Clicar para realizar cadastro de nova comanda.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNovaComanda_Click(object sender, RoutedEventArgs e)
        {
            // Solicitar o código da comanda.
            int codigoComanda = Advanced.Functions.Functions.ExibirInput("Digite o código da comanda:", "Adicionar Comanda", false).Valor.IsInt();
           
            // The input is parsed with IsInt, and only a positive code goes on. Zero or any other
            // non-positive result leaves the grid untouched.
            if (codigoComanda > 0)
            {
                // Buscar comandas selecionadas.
                List<Pedido> comandas = this.dgComandas.Items.Cast<Pedido>().ToList();
                Pedido comanda = new Pedido()
                {
                    CodigoPedido = codigoComanda
                };

                // A code already in the grid is not added again. For example, with tabs 5 and 8
                // listed, entering 8 leaves the list unchanged, and entering 12 appends it. The
                // ItemsSource is reassigned in both cases.
                if (!(comandas.Where(c => c.CodigoPedido.Equals(comanda.CodigoPedido)).Count() > 0))
                {
                    // Incluir comanda informada.
                    comandas.Add(comanda);
                }
                // Atualizar a exibição da tabela.
                this.dgComandas.ItemsSource = comandas;
                CollectionView viewComandas = (CollectionView)this.dgComandas.Items;
                viewComandas.Refresh();
            }
        }
        /// <summary>
        /// Alterar registro selecionado.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboTabelaPrecoPadrao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same reset-then-copy rule for the default price table, mirroring CodigoTabelaPreco.
            this.txtRegistroTabelaPrecoPadrao.Text = "0";

            TabelaPrecoMin tabelaPreco = this.cboTabelaPrecoPadrao.SelectedValue as TabelaPrecoMin;
            if (tabelaPreco == null)
            {
                return;
            }

            this.txtRegistroTabelaPrecoPadrao.Text = tabelaPreco.CodigoTabelaPreco.ToString();
        }
        /// <summary>
        /// Formatar o texto exibido.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtTaxaEntregaDelivery_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unlike the cover charge field, this one is always formatted with the pt-BR culture,
            // whatever the machine culture is. A value of 1234.5 shows as "1.234,50".
            txtTaxaEntregaDelivery.Text = txtTaxaEntregaDelivery.Text.IsDecimal().ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }
        #endregion
    }
}
