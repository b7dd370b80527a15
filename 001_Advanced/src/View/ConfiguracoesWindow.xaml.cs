using MahApps.Metro.Controls;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel.Design;
using System.Diagnostics;

namespace Advanced.View;

public partial class ConfiguracoesWindow : MetroWindow
{
    private bool IsAtualizouBancoDados { get; set; }
    private bool IsExportouBackupBancoDados { get; set; }
    private bool IsImportouBackupBancoDados { get; set; }
    private bool IsEnviarEmailExportacaoDocumentosFiscal { get; set; }

    private bool FieldModified { get; set; }
    private string DiretorioExportacaoBackup { get; set; } = string.Empty;
    private string DiretorioImportacaoBackup { get; set; } = string.Empty;
    private string PeriodoInicialFiscal { get; set; } = string.Empty;
    private string PeriodoFinalFiscal { get; set; } = string.Empty;
    private string RetornoEnvioDocumentosFiscal { get; set; } = string.Empty;
    private string DiretorioArquivoExportacaoDocumentosFiscal { get; set; } = string.Empty;
    private string StrResultadoBroadcast { get; set; } = string.Empty;
    private string StrLogomarca { get; set; } = string.Empty;
    private string StrCapa { get; set; } = string.Empty;
    private IEnumerable<string> UFs { get; set; } = Array.Empty<string>();
    #region Métodos

    /// <summary>
    /// Construtor do objeto <see cref="ConfiguracoesWindow"/>
    /// </summary>
    public ConfiguracoesWindow()
    {
        InitializeComponent();

        cboBalanca.ItemsSource = BalancasDAO.ListarMin();
        // One list instance backs both combo boxes.
        cboMercadoriaSelfService.ItemsSource = cboMercadoriaCouvertArtistico.ItemsSource = MercadoriasDAO.ListarMercadoriasTamanhos();
        cboOperacaoPadraoVenda.ItemsSource = cboOperacaoPadraoCompra.ItemsSource = OperacoesDAO.ListarMin();
        cboMercadoriaTaxaEntrega.ItemsSource = cboMercadoriaTaxaGarcom.ItemsSource = MercadoriasDAO.ListarMin();
        dgCredenciadoras.ItemsSource = CredenciadorasDAO.Listar(true);
        cboTabelaPrecoPadrao.ItemsSource = TabelasPrecoDAO.ListarMin();
        // UF names follow the declaration order of the Estados enum.
        UFs = Enum.GetNames(typeof(Estados));
        cboUf.ItemsSource = UFs;
        // Requires Configuracao.CidadePadrao to be set, since its Estado selects the city list.
        cboCidadePadrao.ItemsSource = CidadesDAO.Listar(Configuracao.CidadePadrao.Estado);

        // One list instance backs all three printer combo boxes.
        cboImpressoraConferencia.ItemsSource = cboImpressoraComandas.ItemsSource = cboImpressoraDeliverys.ItemsSource = ImpressorasDAO.ListarMin();

        // This runs before CarregarConfiguracoes, which is called on Loaded. The checkbox still
        // holds its XAML state here, and null counts as unchecked.
        if (!this.chkSocial.IsChecked.HasValue || !this.chkSocial.IsChecked.Value)
            this.OcultarRedeSocial();
    }

    #endregion

    #region Eventos

    /// <summary>
    /// Evento de carregamento da janela
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        CarregarConfiguracoes();
    }

    /// <summary>
    /// Evento de clique do botão fechar
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Evento de clique do botão gravar
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void btnGravar_Click(object sender, RoutedEventArgs e)
    {
        GravarConfiguracoes(true);
    }

    /// <summary>
    /// Evento que captura as teclas pressionadas na janela
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="KeyEventArgs"/></param>
    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        // Escape closes, F3 saves and F2 resets. Other keys are left unhandled.
        if (e.Key == Key.Escape)
        {
            this.Close();
            return;
        }
        if (e.Key == Key.F3)
        {
            this.GravarConfiguracoes(true);
            return;
        }

        if (e.Key == Key.F2)
        {
            this.ResetarConfiguracoes();
            return;
        }
    }

    /// <summary>
    /// Evento de clique do botão resetar configurações
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void btnResetarConfiguracoes_Click(object sender, RoutedEventArgs e)
    {
        ResetarConfiguracoes();
    }

    /// <summary>
    /// Evento que formata o texto digitado como hora
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void Hora_LostFocus(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is TextBox txtHora)
            {
                // The colon is stripped so that "12:45" parses as the number 1245.
                int TempoMinutos = Conversores.ToInteger(txtHora.Text.Replace(":", string.Empty));
                // The escaped colon is a literal. The integer is padded to four digits, so 930
                // becomes "09:30" and 5 becomes "00:05".
                txtHora.Text = TempoMinutos.ToString(@"00\:00");
            }
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }
    }

    /// <summary>
    /// Evento de escolha da balança
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="SelectionChangedEventArgs"/></param>
    private void cboBalanca_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Reset before the type check, so a cleared or unexpected selection leaves "0".
        this.txtRegistroBalanca.Text = "0";
        if (this.cboBalanca.SelectedValue is not BalancaMin balanca)
            return;
        this.txtRegistroBalanca.Text = balanca.CodigoBalanca.ToString();
    }

    /// <summary>
    /// Evento de escolha da mercadoria selfservice
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="SelectionChangedEventArgs"/></param>
    private void cboMercadoriaSelfService_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Reset before the type check, so a cleared or unexpected selection leaves "0".
        this.txtRegistroMercadoriaSelfService.Text = "0";
        if (this.cboMercadoriaSelfService.SelectedValue is not MercadoriaTamanho mercadoria)
            return;
        this.txtRegistroMercadoriaSelfService.Text = mercadoria.CodigoMercadoria.ToString();
    }

    /// <summary>
    /// Evento para localizar a balança preenchida no ComboBox
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void cboBalanca_LostFocus(object sender, RoutedEventArgs e)
    {
        // A typed numeric code selects the matching item. FindIndex gives -1 when no code matches,
        // which clears the selection.
        int codigo = this.cboBalanca.Text.IsInt();
        if (codigo != 0)
        {
            List<BalancaMin> items = this.cboBalanca.Items.Cast<BalancaMin>().ToList();
            this.cboBalanca.SelectedIndex = items.FindIndex(i => i.CodigoBalanca.Equals(codigo));
        }

        // With no selection, both the combo text and the code box are emptied, so stale text never
        // stays.
        if (this.cboBalanca.SelectedIndex == -1)
            cboBalanca.Text = txtRegistroBalanca.Text = string.Empty;
    }

    /// <summary>
    /// Evento para localizar a mercadoria preenchida no ComboBox
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void cboMercadoriaSelfService_LostFocus(object sender, RoutedEventArgs e)
    {
        // A typed numeric code selects the matching item. A code with no match yields -1 and
        // clears the selection.
        int codigo = this.cboMercadoriaSelfService.Text.IsInt();
        if (codigo != 0)
        {
            List<MercadoriaTamanho> items = this.cboMercadoriaSelfService.Items.Cast<MercadoriaTamanho>().ToList();
            this.cboMercadoriaSelfService.SelectedIndex = items.FindIndex(i => i.CodigoMercadoria == codigo);
        }

        // With no selection, both the combo text and the code box are emptied.
        if (this.cboMercadoriaSelfService.SelectedIndex == -1)
            cboMercadoriaSelfService.Text = txtRegistroMercadoriaSelfService.Text = string.Empty;
    }

    /// <summary>
    /// Evento para abrir o cadastro da balança selecionada
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="MouseButtonEventArgs"/></param>
    private void dgBalancas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (this.dgBalancas.SelectedItem is not Balanca balanca)
            return;

        // Any open BalancaWindow is closed before a new one is shown, keeping a single instance.
        if (Auxiliar.IsAbertoWindow<BalancaWindow>())
            Functions.Functions.ObterWindow<BalancaWindow>().Close();
        new BalancaWindow(balanca).Show();
    }

    /// <summary>
    /// Evento de clique do botão de nova balança
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void btnNovaBalanca_Click(object sender, RoutedEventArgs e)
    {
        if (Auxiliar.IsAbertoWindow<BalancaWindow>())
            Functions.Functions.ObterWindow<BalancaWindow>().Close();
        new BalancaWindow(new Balanca()).Show();
    }

    /// <summary>
    /// Sub-rotina para atualizar o Banco de Dados
    /// </summary>
    private async Task AtualizarBdAsync()
    {
        // Schema update runs before data import, and this order is kept.
        Connection.AtualizarBanco();
        Connection.ImportarDados();

        IsAtualizouBancoDados = true;

        // The loading overlay closes first. The menu refresh, tab reload and success message run
        // only when MainWindow is open.
        Auxiliar.FinalizarLoading();
        if (Auxiliar.IsAbertoWindow<MainWindow>())
        {
            // Queues the refresh on the application dispatcher, where window and control access is
            // allowed.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Functions.Functions.ObterWindow<MainWindow>()?.CarregarMenu();

                CarregarTabControl();
                
                Auxiliar.ExibirMensagem("Atualização concluída com sucesso.", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Informacao);
            });
        }
    }

    /// <summary>
    /// Sub-rotina para exportar o Backup do Banco de Dados
    /// </summary>
    private void ExportarBd()
    {
        // When the backup returns false, nothing is saved and only the loading overlay is closed.
        IsExportouBackupBancoDados = Connection.RealizarBackup(DiretorioExportacaoBackup);
        
        Auxiliar.FinalizarLoading();
        if (IsExportouBackupBancoDados)
        {
            // The directory and daily-backup flag are persisted only after a successful backup.
            Configuracao.DiretorioBackup = txtDiretorioBackupBancoDados.Text;
            Configuracao.isRealizarBackupDiario = this.chkRealizarBackupDiario.IsChecked.ToString().IsBool();

            Auxiliar.GravarConfiguracoesRegistro();
            ConfiguracoesDAO.Gravar(false);

            // Settings have already been saved at this point. Without WinRAR the .sql stays
            // uncompressed and no success message is shown.
            if (!File.Exists("C:\\Program Files\\WinRAR\\winrar.exe"))
            {
                Auxiliar.ExibirMensagem("O arquivo 'winrar.exe' não foi encontrado na pasta downloads.", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao);
                return;
            }

            // The base path is the backup directory, then the database name, then today's date as
            // yyyy-MM-dd. WinRAR archives the .sql file at this same base path into a .zip beside
            // it.
            string caminho = $"{Configuracao.DiretorioBackup}\\{Conexao.GetInstance().BancoDados}_{DateTime.Now:yyyy-MM-dd}";
            // WinRAR's "a" command adds to an existing archive. Deleting the zip first makes a
            // second run on the same day produce a fresh archive.
            if (File.Exists($"{caminho}.zip"))
                File.Delete($"{caminho}.zip");

            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = @"C:\Program Files\WinRAR\winrar.exe";
            // -ep1 stores the file without its folder path inside the archive.
            process.StartInfo.Arguments = $"a -ep1 \"{caminho}.zip\" \"{caminho}.sql\"";
            process.Start();
            // Blocks the calling thread until WinRAR exits, so the exit code below is final.
            process.WaitForExit();

            // The dump is removed only after a zero exit code, so a failed compression keeps the
            // .sql file.
            if (process.ExitCode == 0 && File.Exists($"{caminho}.sql"))
                File.Delete($"{caminho}.sql");
            
            Auxiliar.ExibirMensagem("Backup realizado com sucesso.", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Sucesso);
        }
    }

    /// <summary>
    /// Sub-rotina para importar o Backup do Banco de Dados
    /// </summary>
    private void ImportarBd()
    {
        // The service is stopped for the import and restarted only if it was found beforehand.
        bool isAtivoService = Auxiliar.VerificarExistenciaServico(Parametros.NOME_SERVICO);
        if (isAtivoService == true)
            Auxiliar.PararServico(Parametros.NOME_SERVICO, false);
        IsImportouBackupBancoDados = Connection.ImportarBackup(DiretorioImportacaoBackup);
        if (isAtivoService == true)
            Auxiliar.IniciarServico(Parametros.NOME_SERVICO, false);
        
        Auxiliar.FinalizarLoading();
        // The menu and tabs reload only after a successful import.
        if (IsImportouBackupBancoDados)
        {
            if (Auxiliar.IsAbertoWindow<MainWindow>())
                Functions.Functions.ObterWindow<MainWindow>().CarregarMenu();

            CarregarTabControl();
            Auxiliar.ExibirMensagem("Importação do backup realizada com sucesso.", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Informacao);
        }
    }

    /// <summary>
    /// Evento de clique do botão Atualizar Banco de Dados
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private async void btnAtualizarBancoDados_Click(object sender, RoutedEventArgs e)
    {
        Auxiliar.IniciarLoading("Atualizando Banco de Dados...", true);
        
        // Cleared before the run, so the flag is true only if both database calls returned.
        IsAtualizouBancoDados = false;
        await AtualizarBdAsync();
    }

    /// <summary>
    /// Evento de clique do botão de editor de SQL do Banco de Dados
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void btnEditorBancoDados_Click(object sender, RoutedEventArgs e)
    {
        // User code 1 skips the prompt. Anyone else is blocked when the admin login prompt returns
        // 0.
        if (Usuario.CodigoUsuario != 1 && Functions.Functions.ExibirPermissaoLogin("Você n\u00E3o possui permissão para abrir o editor de SQL.", UsuariosDAO.ListarUsuarioAdmin()) == 0)
        {
            Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao);
            return;
        }
        
        // Any open editor is closed first, so only one instance exists.
        if(Auxiliar.IsAbertoWindow<EditorSQLWindow>())
            Functions.Functions.ObterWindow<EditorSQLWindow>().Close();
        new EditorSQLWindow().Show();
    }

    /// <summary>
    /// Evento de clique do botão para selecionar o diretório de backup do Banco de Dados
    /// </summary>
    /// <param name="sender"><seealso cref="object"/></param>
    /// <param name="e"><seealso cref="RoutedEventArgs"/></param>
    private void btnSelecionarDiretorioBackupBancoDados_Click(object sender, RoutedEventArgs e)
    {
        System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
        folderDialog.ShowDialog();
        // A blank path keeps the current directory text.
        if (!string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
            this.txtDiretorioBackupBancoDados.Text = folderDialog.SelectedPath;
    }

    #endregion
}
