/*
 * Handles the settings window's general events. Most pairs of combo box and "txtRegistro" box work
 * in two directions: SelectionChanged copies the chosen item's code into the text box, and
 * LostFocus turns a typed code back into a selection or clears both boxes. Other handlers format
 * decimal fields in pt-BR, pick or remove the logo and cover images, and open the printer editor.
 * The rest clear error logs, search change logs, and check the inputs before generating QR codes.
 * The state they share is StrLogomarca, StrCapa, Configuracao and the FieldModified flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Functions;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using MahApps.Metro.Controls;

namespace Advanced.View;

public partial class ConfiguracoesWindow
{
    /// <summary>
    /// Reads the combo text as a price table code. Typing "3" selects the item whose
    /// CodigoTabelaPreco is 3. If no item has that code, FindIndex returns -1 and the index is set
    /// to -1. A parsed value of 0 skips the lookup and keeps the current selection.
    /// </summary>
    private void cboTabelaPrecoPadrao_LostFocus(object sender, RoutedEventArgs e)
    {
        int codigo = Auxiliar.IsInt(cboTabelaPrecoPadrao.Text);

        if (!codigo.Equals(0))
        {
            var dado = cboTabelaPrecoPadrao.Items.Cast<TabelaPrecoMin>().ToList();
            cboTabelaPrecoPadrao.SelectedIndex = dado.FindIndex(i => i.CodigoTabelaPreco.Equals(codigo));
        }

        // An index of -1 means either the code matched nothing or nothing was selected at all. In
        // both cases the combo text and its registro box are emptied, so no free text is left that
        // points to no record.
        if (cboTabelaPrecoPadrao.SelectedIndex.Equals(-1))
        {
            cboTabelaPrecoPadrao.Text = txtRegistroTabelaPrecoPadrao.Text = String.Empty;
        }
    }

    /// <summary>
    /// The box is reset to "0" first. If the selection is cleared or is not a Cidade, it therefore
    /// shows "0" instead of the previous city's code.
    /// </summary>
    private void cboCidadePadrao_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        txtRegistroCidadePadrao.Text = "0";

        if (cboCidadePadrao.SelectedValue is not Cidade cidade) return;

        txtRegistroCidadePadrao.Text = cidade.CodigoCidade.ToString();
    }

    /// <summary>
    /// Works the same way as the price table lookup, matching the typed number against CodigoCidade
    /// among the loaded items.
    /// </summary>
    private void cboCidadePadrao_LostFocus(object sender, RoutedEventArgs e)
    {
        int codigo = Auxiliar.IsInt(cboCidadePadrao.Text);

        if (codigo != 0)
        {
            List<Cidade> dado = cboCidadePadrao.Items.Cast<Cidade>().ToList();
            cboCidadePadrao.SelectedIndex = dado.FindIndex(i => i.CodigoCidade == codigo);
        }

        if (cboCidadePadrao.SelectedIndex == -1)
        {
            cboCidadePadrao.Text = txtRegistroCidadePadrao.Text = String.Empty;
        }
    }

    /// <summary>
    /// Rewrites the text as a number in "N" format with pt-BR culture, which gives two decimals and
    /// a comma separator. For example, the value 12.5 is shown as "12,50".
    /// </summary>
    private void txtMarkupPadrao_LostFocus(object sender, RoutedEventArgs e)
    {
        txtMarkupPadrao.Text =
            Auxiliar.IsDecimal(txtMarkupPadrao.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
    }

    private void btnSelecionarLogomarca_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            OpenFileDialog diag = new OpenFileDialog { Filter = "Imagens (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png" };

            if (diag.ShowDialog() == true)
            {
                FileInfo fi = new FileInfo(diag.FileName);
                long bytes = fi.Length;

                // The limit is 500000 bytes. A file of exactly 500000 bytes is accepted, and a
                // larger one shows a warning and is not loaded.
                if (bytes > 500000)
                {
                    Auxiliar.ExibirMensagem("Não é possível realizar upload de imagens com mais de 500KB.", Title,
                        MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }

                // The logo is only remembered in StrLogomarca and shown as a preview. Unlike the
                // cover, nothing is persisted here.
                StrLogomarca = diag.FileName;
                imgLogomarca.Source = new BitmapImage(new Uri(diag.FileName, UriKind.RelativeOrAbsolute));
            }
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex, true);
        }
    }

    private void btnRemoverLogomarca_Click(object sender, RoutedEventArgs e)
    {
        // Clears the configuration value, the pending path and the preview together, so all three
        // agree that there is no logo.
        Configuracao.Logomarca = StrLogomarca = string.Empty;
        imgLogomarca.Source = null;
    }

    private void btnRemoverCapa_Click(object sender, RoutedEventArgs e)
    {
        Configuracao.Capa = StrCapa = string.Empty;
        imgCapa.Source = null;
    }

    /// <summary>
    /// Uses three decimals with "N3". For example, 10 becomes "10,000".
    /// </summary>
    private void txtTaxaGarcom_LostFocus(object sender, RoutedEventArgs e)
    {
        txtTaxaGarcom.Text =
            Auxiliar.IsDecimal(txtTaxaGarcom.Text).ToString("N3", CultureInfo.CreateSpecificCulture("pt-BR"));
    }

    /// <summary>
    /// FieldModified decides whether the city list is reloaded. While it is false, the selection
    /// change leaves the cities as they are. The flag is then set to true, so every later change
    /// reloads cboCidadePadrao for the chosen UF.
    /// </summary>
    private void cboUf_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (FieldModified)
        {
            var uf = cboUf.SelectedItem.ToString() ?? string.Empty;

            cboCidadePadrao.ItemsSource = CidadesDAO.Listar(uf);
        }

        FieldModified = true;
    }

    private void chkSocial_Unchecked(object sender, RoutedEventArgs e)
    {
        OcultarRedeSocial();
    }

    private void chkSocial_Checked(object sender, RoutedEventArgs e)
    {
        ExibirRedeSocial();
    }

    private void btnAdicionarCapa_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            OpenFileDialog diag = new OpenFileDialog { Filter = "Imagens (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png" };

            if (diag.ShowDialog() == true)
            {
                FileInfo fi = new FileInfo(diag.FileName);
                long bytes = fi.Length;

                if (bytes > 500000)
                {
                    Auxiliar.ExibirMensagem("Não é possível realizar upload de imagens com mais de 500KB.", Title,
                        MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }

                // The cover is written at once through ConfiguracoesDAO.AtualizarCapa. StrCapa and
                // the preview change only when that call returns true. If it fails, the user gets
                // an error message and the current cover stays on screen.
                if (ConfiguracoesDAO.AtualizarCapa(diag.FileName))
                {
                    StrCapa = diag.FileName;

                    Auxiliar.ExibirMensagem("Capa salva com sucesso.", "Arquivo Salvo", MessageBoxTipo.OK,
                        MessageBoxImagem.Sucesso, 2);

                    imgCapa.Source = new BitmapImage(new Uri(diag.FileName, UriKind.RelativeOrAbsolute));
                }
                else
                {
                    Auxiliar.ExibirMensagem("Erro ao salvar arquivo.", "Arquivo Não Salvo", MessageBoxTipo.OK,
                        MessageBoxImagem.Atencao, 3);
                }
            }
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex, true);
        }
    }

    private void txtFacebook_TextChanged(object sender, TextChangedEventArgs e)
    {
    }

    /// <summary>
    /// Same pattern as the city combo: the code box falls back to "0" unless an ImpressoraMin is
    /// selected.
    /// </summary>
    private void cboImpressoraConferencia_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        txtRegistroImpressoraConferencia.Text = "0";
        if (cboImpressoraConferencia.SelectedValue is not ImpressoraMin impressora) return;

        txtRegistroImpressoraConferencia.Text = impressora.CodigoImpressora.ToString();
    }

    private void cboImpressoraComandas_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        txtRegistroImpressoraComandas.Text = "0";
        if (cboImpressoraComandas.SelectedValue is not ImpressoraMin impressora) return;

        txtRegistroImpressoraComandas.Text = impressora.CodigoImpressora.ToString();
    }

    private void cboImpressoraDeliverys_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        txtRegistroImpressoraDeliverys.Text = "0";
        if (cboImpressoraDeliverys.SelectedValue is not ImpressoraMin impressora) return;

        txtRegistroImpressoraDeliverys.Text = impressora.CodigoImpressora.ToString();
    }

    /// <summary>
    /// Turns a typed printer code into a selection among the loaded ImpressoraMin items. If no item
    /// matches and nothing stays selected, both the combo text and the code box are cleared.
    /// </summary>
    private void cboImpressoraDeliverys_LostFocus(object sender, RoutedEventArgs e)
    {
        int codigo = Auxiliar.IsInt(cboImpressoraDeliverys.Text);

        if (!codigo.Equals(0))
        {
            var lista = cboImpressoraDeliverys.Items.Cast<ImpressoraMin>().ToList();
            cboImpressoraDeliverys.SelectedIndex = lista.FindIndex(i => i.CodigoImpressora.Equals(codigo));
        }

        if (cboImpressoraDeliverys.SelectedIndex.Equals(-1))
        {
            cboImpressoraDeliverys.Text = txtRegistroImpressoraDeliverys.Text = string.Empty;
        }
    }

    private void cboImpressoraConferencia_LostFocus(object sender, RoutedEventArgs e)
    {
        int codigo = Auxiliar.IsInt(cboImpressoraConferencia.Text);

        if (!codigo.Equals(0))
        {
            var lista = cboImpressoraConferencia.Items.Cast<ImpressoraMin>().ToList();
            cboImpressoraConferencia.SelectedIndex = lista.FindIndex(i => i.CodigoImpressora.Equals(codigo));
        }

        if (cboImpressoraConferencia.SelectedIndex.Equals(-1))
        {
            cboImpressoraConferencia.Text = txtRegistroImpressoraConferencia.Text = string.Empty;
        }
    }

    private void cboImpressoraComandas_LostFocus(object sender, RoutedEventArgs e)
    {
        int codigo = Auxiliar.IsInt(cboImpressoraComandas.Text);

        if (!codigo.Equals(0))
        {
            var lista = cboImpressoraComandas.Items.Cast<ImpressoraMin>().ToList();
            cboImpressoraComandas.SelectedIndex = lista.FindIndex(i => i.CodigoImpressora.Equals(codigo));
        }

        if (cboImpressoraComandas.SelectedIndex.Equals(-1))
        {
            cboImpressoraComandas.Text = txtRegistroImpressoraComandas.Text = string.Empty;
        }
    }

    /// <summary>
    /// Opens the editor for the printer that was double-clicked. Any ImpressoraWindow already open
    /// is closed first, so only one editor is shown at a time.
    /// </summary>
    private void dgImpressoras_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        Impressora impressora = dgImpressoras.SelectedItem as Impressora;

        if (impressora == null) return;

        if (Auxiliar.IsAbertoWindow<ImpressoraWindow>())
            Functions.Functions.ObterWindow<ImpressoraWindow>().Close();

        new ImpressoraWindow(impressora).Show();
    }

    /// <summary>
    /// Opens the same editor with an empty Impressora for a new printer, after closing any editor
    /// that is already open.
    /// </summary>
    private void btnNovaImpressora_Click(object sender, RoutedEventArgs e)
    {
        if (Auxiliar.IsAbertoWindow<ImpressoraWindow>())
            Functions.Functions.ObterWindow<ImpressoraWindow>().Close();

        new ImpressoraWindow(new Impressora()).Show();
    }

    private void btnExcluirLogErrosServidor_Click(object sender, RoutedEventArgs e)
    {
        if (!Auxiliar.ExibirMensagem("Confirma limpar o log de erros do servidor?", Title, MessageBoxTipo.YesNo,
                MessageBoxImagem.Interrogacao))
            return;

        // The file is deleted only if it exists. CarregarConfiguracoesLogs is then called either
        // way, so the log views are reloaded after the user confirms.
        if (File.Exists(@"C:\AlveTra\log\errosservidor.json"))
            File.Delete(@"C:\AlveTra\log\errosservidor.json");

        CarregarConfiguracoesLogs();
    }

    private void btnExcluirLogErros_Click(object sender, RoutedEventArgs e)
    {
        if (!Auxiliar.ExibirMensagem("Confirma limpar o log de erros?", Title, MessageBoxTipo.YesNo,
                MessageBoxImagem.Interrogacao))
            return;

        if (File.Exists(@"C:\AlveTra\log\erros.json"))
            File.Delete(@"C:\AlveTra\log\erros.json");

        CarregarConfiguracoesLogs();
    }

    private void cboUsuarioLogsAlteracoes_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        txtRegistroUsuarioLogsAlteracoes.Text = "0";
        if (cboUsuarioLogsAlteracoes.SelectedValue is not UsuarioMin usuario) return;

        txtRegistroUsuarioLogsAlteracoes.Text = usuario.CodigoUsuario.ToString();
    }

    /// <summary>
    /// false selects the local error log; the server log handler passes true.
    /// </summary>
    private void dgLogsErros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        SelecionarDetalheLog(false);
    }

    private void dgLogsErrosServidor_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        SelecionarDetalheLog(true);
    }

    private void cboUsuarioLogsAlteracoes_LostFocus(object sender, RoutedEventArgs e)
    {
        int codigo = Auxiliar.IsInt(cboUsuarioLogsAlteracoes.Text);

        if (!codigo.Equals(0))
        {
            var lista = cboUsuarioLogsAlteracoes.Items.Cast<UsuarioMin>().ToList();
            cboUsuarioLogsAlteracoes.SelectedIndex = lista.FindIndex(i => i.CodigoUsuario.Equals(codigo));
        }

        if (cboUsuarioLogsAlteracoes.SelectedIndex.Equals(-1))
        {
            cboUsuarioLogsAlteracoes.Text = txtRegistroUsuarioLogsAlteracoes.Text = String.Empty;
        }
    }

    /// <summary>
    /// Both dates are required. If either is missing, the search returns without any message.
    /// </summary>
    private void btnPesquisarLogsAlteracoes_Click(object sender, RoutedEventArgs e)
    {
        if (!dtpDataInicialLogsAlteracoes.SelectedDate.HasValue || !dtpDataFinalLogsAlteracoes.SelectedDate.HasValue)
        {
            return;
        }

        // No table selected means an empty table filter. The user filter comes from the registro
        // box, which holds "0" when no user is chosen. Results are shown newest first by
        // CodigoLog.
        dgLogsAlteracoes.ItemsSource = LogSQLDAO
            .Listar(dtpDataInicialLogsAlteracoes.SelectedDate.Value, dtpDataFinalLogsAlteracoes.SelectedDate.Value,
                cboTabelaLogsAlteracoes.SelectedValue?.ToString() ?? String.Empty,
                Auxiliar.IsInt(txtRegistroUsuarioLogsAlteracoes.Text)).OrderByDescending(l => l.CodigoLog);
    }

    private void dgLogsAlteracoes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        LogSQL log = dgLogsAlteracoes.SelectedItem as LogSQL;

        if (log == null) return;

        // A detail box appears only when Observacao has text. Observacao2 is added after a blank
        // line, and the title combines the record key, the timestamp and the table name.
        if (!string.IsNullOrWhiteSpace(log.Observacao))
            Auxiliar.ExibirMensagem(
                log.Observacao + "\n\n" + log.Observacao2,
                $"{log.PrimaryKey} - {log.DataHoraLog} - {log.NomeTabela}", MessageBoxTipo.OK, MessageBoxImagem.Informacao,
                0, false, MessageBoxTamanho.Grande, false, true);
    }

    private void btnSelecionarDiretorioExecutavelAnyDesk_Click(object sender, RoutedEventArgs e)
    {
        // Uses the Windows Forms dialog and ignores its result. If the user cancels, FileName
        // stays empty and the current path is kept.
        System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
        dlg.DefaultExt = "exe";
        dlg.Filter = "EXE (*.exe)|*.exe";

        dlg.ShowDialog();

        if (!string.IsNullOrWhiteSpace(dlg.FileName))
        {
            txtDiretorioExecutavelAnyDesk.Text = dlg.FileName;
        }
    }

    private void btnGerarQrCode_Click(object sender, RoutedEventArgs e)
    {
        // The lifted comparison is false when numComandas or its Value is null. In that case this
        // check passes, and only a count of zero or less stops the generation.
        if (numComandas?.Value <= 0)
        {
            Auxiliar.ExibirMensagem("Informar o Número de comandas.", "Definir quantidade a ser gerada", MessageBoxTipo.OK, MessageBoxImagem.Atencao, tempo: 3);
            return;
        }
        // A directory is required, because txtQrCodeDir is where the codes are meant to be
        // written.
        if (string.IsNullOrEmpty(txtQrCodeDir.Text))
        {
            Auxiliar.ExibirMensagem("Informar o diretório.", "Definir quantidade a ser gerada", MessageBoxTipo.OK, MessageBoxImagem.Atencao, tempo: 3);
            return;
        }
        // The loading indicator is shown before GerarQRCode is called, once both checks have
        // passed.
        Auxiliar.IniciarLoading("Gerando QR code...");
        GerarQRCode();
    }

    private void btnDiretorioQRcode_Click(object sender, RoutedEventArgs e)
    {
        // If the folder dialog is cancelled, SelectedPath is empty and the directory already
        // entered is kept.
        System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
        dlg.ShowDialog();

        if (!string.IsNullOrWhiteSpace(dlg.SelectedPath))
        {
            txtQrCodeDir.Text = dlg.SelectedPath;
        }
    }
}
