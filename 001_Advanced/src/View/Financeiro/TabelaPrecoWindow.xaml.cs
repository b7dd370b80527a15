/*
 * Edits a price table, which is a name plus per-merchandise sale and cost prices shown in a grid.
 * On load it either shows an existing table (nonzero code) or resets to a blank one, and buttons
 * and the F2/F3/F4/F6 keys route to new, save, delete or restore, and copy. Saving runs on a
 * BackgroundWorker: DoWork writes the header and items through TabelasPrecoDAO, then
 * RunWorkerCompleted, back on the UI thread, reloads the grid, the title, any open RegistrosWindow
 * listing price tables and the button states. The TabelaPreco property is shared state that new
 * and copy replace. Button IsEnabled flags also gate the keyboard shortcuts, because each action
 * method returns early when its button is disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using MahApps.Metro.Controls;

namespace Advanced.View.Financeiro;
using static global::Advanced.Domain.Entities.Parametros;
/// <summary>
/// Interaction logic for TabelaPrecoWindow.xaml
/// </summary>
public partial class TabelaPrecoWindow : MetroWindow
{
    #region PROPRIEDADES E CONSTRUTORES
    /// <summary>
    /// Set by DoWork and read in RunWorkerCompleted; it stays false when TabelasPrecoDAO.Gravar
    /// returns false, so completion then refreshes nothing and shows no message.
    /// </summary>
    private bool IsGravou { get; set; }
    private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
    private TabelaPreco TabelaPreco { get; set; } = new TabelaPreco();
    /// <summary>
    /// One worker per window; GravarRegistro starts it only when it is not already busy.
    /// </summary>
    private BackgroundWorker BackgroundWorkerGravar { get; set; } = new BackgroundWorker();

    public TabelaPrecoWindow(PermissaoMenu permissao, TabelaPreco tabelaPreco)
    {
        InitializeComponent();

        Permissao = permissao;
        TabelaPreco = tabelaPreco;

        BackgroundWorkerGravar.DoWork += BackgroundWorkerGravar_DoWork;
        BackgroundWorkerGravar.RunWorkerCompleted += BackgroundWorkerGravar_RunWorkerCompleted;

        BackgroundWorkerGravar.WorkerSupportsCancellation = BackgroundWorkerGravar.WorkerReportsProgress = true;
    }
    #endregion

    #region EVENTOS E METODOS

    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        VerificarPermissoesUsuario();

        // Rebinds the first grid column to CodigoPesquisa in place of its XAML binding; the cast
        // assumes column 0 is a DataGridTextColumn and throws otherwise.
        if (Configuracao.isUtilizarCodigoPesquisa)
        {
            DataGridTextColumn dataGridCodigo = (DataGridTextColumn)dgMercadorias.Columns[0];
            dataGridCodigo.Binding = new Binding("CodigoPesquisa");
            dgMercadorias.Columns[0] = dataGridCodigo;
        }

        // A code of 0 marks a table not yet stored; the same test decides button states and the
        // save path.
        if (!TabelaPreco.CodigoTabelaPreco.Equals(0))
        {
            ExibirRegistro();
        }
        else
        {
            NovoRegistro();
        }
    }

    private void btnGravar_Click(object sender, RoutedEventArgs e)
    {
        GravarRegistro();
    }

    private void btnExcluir_Click(object sender, RoutedEventArgs e)
    {
        ExcluirRegistro();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Shortcuts call the same methods as the buttons, and those methods check the button's
    /// IsEnabled, so permissions and deleted state also block the keys.
    /// </summary>
    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key.Equals(Key.Escape))
        {
            Close();
        }
        else if (e.Key.Equals(Key.F2)) //NOVO
        {
            NovoRegistro();
        }
        else if (e.Key.Equals(Key.F3)) //GRAVAR
        {
            GravarRegistro();
        }
        else if (e.Key.Equals(Key.F4)) //EXCLUIR
        {
            ExcluirRegistro();
        }
        else if (e.Key.Equals(Key.F6)) //COPIAR
        {
            CopiarRegistro();
        }
    }

    private void txtPrecoMercadoria_GotFocus(object sender, RoutedEventArgs e)
    {
        (sender as TextBox)?.SelectAll();
    }

    private void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (dgMercadorias.ItemsSource == null)
        {
            return;
        }

        // The filter goes on the default view of whichever collection ListarMercadorias last
        // assigned, either the plain list or the grouped ListCollectionView.
        var view = CollectionViewSource.GetDefaultView(dgMercadorias.ItemsSource);

        // The term goes through Auxiliar.RemoverAcentos, Trim and ToLower, matching how names are
        // normalized below; typing "  ARROZ " filters by "arroz".
        var pesquisa = Auxiliar.RemoverAcentos(txtPesquisa.Text.Trim()).ToLower();

        // The raw text is tested, not the trimmed term, so spaces-only input keeps a filter with
        // an empty term, which Contains matches for every row.
        if (txtPesquisa.Text.Equals(string.Empty))
        {
            view.Filter = null;
            return;
        }

        // A filter is installed only when the source's element type is Mercadoria; otherwise any
        // previous filter stays in place.
        if (view.SourceCollection.AsQueryable().ElementType.Equals(typeof(Mercadoria)))
        {
            if (Configuracao.isUtilizarCodigoPesquisa)
            {
                view.Filter = o =>
                {
                    var m = o as Mercadoria;

                    // CodigoPesquisa is compared as stored, without lowercasing or accent removal,
                    // while the name side is normalized.
                    return Auxiliar.RemoverAcentos(m!.NomeMercadoria).ToLower().Contains(pesquisa) ||
                           m.CodigoPesquisa.Contains(pesquisa);
                };
            }
            else
            {
                view.Filter = o =>
                {
                    var m = o as Mercadoria;

                    // The numeric code is matched as text, so "12" matches codes 12, 112 and 120.
                    return Auxiliar.RemoverAcentos(m!.NomeMercadoria).ToLower().Contains(pesquisa) ||
                           m.CodigoMercadoria.ToString().Contains(pesquisa);
                };
            }
        }
    }

    private void btnCopiar_Click(object sender, RoutedEventArgs e)
    {
        CopiarRegistro();
    }

    private void btnNovo_Click(object sender, RoutedEventArgs e)
    {
        NovoRegistro();
    }

    private void txtPrecoCusto_GotFocus(object sender, RoutedEventArgs e)
    {
        (sender as TextBox)?.SelectAll();
    }

    private void txtPrecoCusto_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key.Equals(Key.Enter))
        {
            MoveToNextUIElement(e);
        }
    }

    private void txtPrecoMercadoria_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key.Equals(Key.Enter))
        {
            MoveToNextUIElement(e);
        }
    }

    /// <summary>
    /// Runs off the UI thread; e.Argument is the grid snapshot taken in GravarRegistro, and any
    /// exception thrown here arrives in RunWorkerCompleted as e.Error.
    /// </summary>
    private void BackgroundWorkerGravar_DoWork(object? sender, DoWorkEventArgs e)
    {
        IsGravou = false;

        if (TabelasPrecoDAO.Gravar(TabelaPreco))
        {
            var codigoTabelaPreco = TabelaPreco.CodigoTabelaPreco;

            // New-table branch: the grid snapshot is ignored. The id is read back right after
            // Gravar and assigned before ListarMercadorias, which queries by that code, and every
            // listed merchandise is then written to the new table.
            if (codigoTabelaPreco.Equals(0))
            {
                TabelaPreco.CodigoTabelaPreco = Connection.RecuperarAutoIncrement();

                var mercadorias =
                    TabelasPrecoDAO.ListarMercadorias(TabelaPreco.CodigoTabelaPreco)
                        .OrderBy(m => m.CodigoMercadoria)
                        .ToList();

                Auxiliar.AtualizarLoading($"Gravando Tabela de Preço... (0/{mercadorias.Count})");

                foreach (var item in mercadorias)
                {
                    // The counter is the 1-based position, e.g. "(3/50)" while writing the third
                    // of fifty items.
                    Auxiliar.AtualizarLoading($"Gravando Tabela de Preço... ({mercadorias.IndexOf(item) + 1}/{mercadorias.Count})");

                    TabelasPrecoDAO.GravarMercadoria(TabelaPreco, item);
                }
            }
            else
            {
                var itens =
                    (List<Mercadoria>)e.Argument!;

                Auxiliar.AtualizarLoading($"Gravando Tabela de Preço... (0/{itens.Count})");

                foreach (var item in itens)
                {
                    Auxiliar.AtualizarLoading($"Gravando Tabela de Preço... ({itens.IndexOf(item) + 1}/{itens.Count})");

                    // A row with both prices at zero is removed from the table instead of saved; a
                    // row with only one zero price is still saved.
                    if (item.Preco.Equals(0) && item.PrecoCusto.Equals(0))
                    {
                        TabelasPrecoDAO.ExcluirMercadoria(TabelaPreco, item);
                        continue;
                    }

                    TabelasPrecoDAO.GravarMercadoria(TabelaPreco, item);
                }
            }

            IsGravou = true;
        }
    }

    /// <summary>
    /// Runs on the UI thread. FinalizarLoading comes first so the loading overlay closes on the
    /// error and not-saved paths too.
    /// </summary>
    private void BackgroundWorkerGravar_RunWorkerCompleted(object? sender,
        RunWorkerCompletedEventArgs e)
    {
        Auxiliar.FinalizarLoading();

        if (e.Error != null)
        {
            Auxiliar.ExibirMensagem(e.Error.Message, Title, MessageBoxTipo.OK,
                MessageBoxImagem.Erro);
            return;
        }

        if (!IsGravou)
        {
            return;
        }

        //TITULO DA WINDOW
        Title = $"Tabela de Preço #{TabelaPreco.CodigoTabelaPreco}";
        txtCodigoTabelaPreco.Text = TabelaPreco.CodigoTabelaPreco.ToString();
        // Reloads from the database, so a new table now shows the rows written in DoWork.
        ListarMercadorias();

        RegistrosWindow? registros =
            Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w =>
                w.Tipo.Equals(typeof(TabelaPreco)));

        registros?.ListarRegistros();

        // Rerun because the code is now nonzero, which enables Excluir and Copiar when permissions
        // allow.
        VerificarExclusaoLiberacao();

        Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK,
            MessageBoxImagem.Informacao, 2);
    }

    /// <summary>
    /// Moves focus to the next element in tab order and marks the key handled only when focus
    /// actually moved.
    /// </summary>
    private void MoveToNextUIElement(KeyEventArgs e)
    {
        TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);

        if (Keyboard.FocusedElement is UIElement elementWithFocus)
        {
            if (elementWithFocus.MoveFocus(request))
            {
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Depth-first search that tests each child before descending into it and returns the first
    /// descendant of type T, or null when none exists.
    /// </summary>
    public static T? GetVisualChild<T>(Visual parent) where T : Visual
    {
        T? child = default;
        var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < numVisuals; i++)
        {
            Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
            child = v as T ?? GetVisualChild<T>(v);

            if (child != null)
            {
                break;
            }
        }

        return child;
    }

    private void chkAgruparCategorias_Unchecked(object sender, RoutedEventArgs e)
    {
        ListarMercadorias();
    }

    private void chkAgruparCategorias_Checked(object sender, RoutedEventArgs e)
    {
        ListarMercadorias();
    }

    #region AUXILIAR
    /// <summary>
    /// Enables the three buttons and then disables each one its rule forbids; Excluir and Copiar
    /// also need a stored table (nonzero code). The deleted badge is removed here, and
    /// VerificarExclusaoLiberacao adds it back when needed.
    /// </summary>
    private void VerificarPermissoesUsuario()
    {
        btnGravar.IsEnabled = btnCopiar.IsEnabled = btnExcluir.IsEnabled =
            true;

        if (leftCommands.Items.Contains(btnRegistroExcluido))
        {
            leftCommands.Items.Remove(btnRegistroExcluido);
        }

        if (!Permissao.isAlterar)
        {
            btnGravar.IsEnabled = false;
        }

        if (!Permissao.isExcluir || TabelaPreco.CodigoTabelaPreco.Equals(0))
        {
            btnExcluir.IsEnabled = false;
        }

        if (!Permissao.isAlterar || TabelaPreco.CodigoTabelaPreco.Equals(0))
        {
            btnCopiar.IsEnabled = false;
        }
    }

    private void GravarRegistro()
    {
        if (!btnGravar.IsEnabled)
        {
            return;
        }

        if (!ValidarCampos())
        {
            return;
        }

        // Moving focus off the editing control lets LostFocus-bound values reach the items before
        // they are snapshotted below.
        btnGravar.Focus();

        TabelaPreco.NomeTabelaPreco = txtNomeTabelaPreco.Text;

        Auxiliar.IniciarLoading("Gravando Tabela de Preço...");

        if (!BackgroundWorkerGravar.IsBusy)
        {
            // The grid is copied on the UI thread so DoWork never touches the control.
            // dgMercadorias.Items follows the view's current filter, so only rows passing the
            // search filter are sent.
            BackgroundWorkerGravar.RunWorkerAsync(dgMercadorias.Items.Cast<Mercadoria>().ToList());
        }
    }

    private void ExcluirRegistro()
    {
        if (!btnExcluir.IsEnabled)
        {
            return;
        }

        if (TabelaPreco.CodigoTabelaPreco.Equals(0))
        {
            return;
        }

        // The button's Tag supplies the action word, which is used both in the confirmation text
        // and in the ACAO_INATIVAR comparison that chooses Excluir or Liberar.
        var acao = btnExcluir.Tag.ToString();

        if (!Auxiliar.ExibirMensagem("Confirma " + acao!.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo,
                MessageBoxImagem.Interrogacao))
        {
            return;
        }

        if (acao.Equals(Parametros.ACAO_INATIVAR))
        {
            TabelasPrecoDAO.Excluir(TabelaPreco);
        }
        else
        {
            TabelasPrecoDAO.Liberar(TabelaPreco);
        }

        // Recomputes buttons, badge and field locking from TabelaPreco.DataHoraExclusao, then
        // refreshes any open listing of price tables.
        VerificarExclusaoLiberacao();

        RegistrosWindow? registros =
            Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w =>
                w.Tipo.Equals(typeof(TabelaPreco)));

        registros?.ListarRegistros();
    }

    /// <summary>
    /// Fills the header fields from TabelaPreco, loads its items and applies the active or deleted
    /// state.
    /// </summary>
    public void ExibirRegistro()
    {
        Title = $"Tabela de Preço #{TabelaPreco.CodigoTabelaPreco}";
        txtCodigoTabelaPreco.Text = TabelaPreco.CodigoTabelaPreco.ToString();
        txtNomeTabelaPreco.Text = TabelaPreco.NomeTabelaPreco;

        ListarMercadorias();

        VerificarExclusaoLiberacao();
    }

    private void ListarMercadorias()
    {
        // Sorts by name first; LINQ OrderBy is stable, so when the search-code sort below applies,
        // name remains the final tiebreak after CodigoPesquisaInt and TamanhoPadrao.Indice.
        var mercadorias =
            TabelasPrecoDAO.ListarMercadorias(TabelaPreco.CodigoTabelaPreco)
                .OrderBy(m => m.NomeMercadoria)
                .ToList();

        if (Configuracao.isUtilizarCodigoPesquisa)
        {
            mercadorias = mercadorias.OrderBy(m => m.CodigoPesquisaInt).ThenBy(m => m.TamanhoPadrao.Indice).ToList();
        }

        // Grouping sorts by category code and groups by category name; groups appear in order of
        // first appearance, so they follow category code, with the earlier order kept inside each
        // group.
        if (chkAgruparCategorias.IsChecked.ToString()!.IsBool())
        {
            var listCollectionView =
                new ListCollectionView(mercadorias.OrderBy(m => m.Categoria.CodigoCategoria).ToList());

            listCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Categoria.NomeCategoria"));

            dgMercadorias.ItemsSource = listCollectionView;
        }
        else
        {
            dgMercadorias.ItemsSource = mercadorias;
        }
    }

    /// <summary>
    /// A DataHoraExclusao of DateTime.MinValue means the table is active: fields unlock, the badge
    /// is removed, Excluir gets the BotaoExcluir style and Gravar follows the alter permission.
    /// Otherwise fields lock, Gravar is disabled, the badge shows who deleted the table and when,
    /// and the button becomes BotaoLiberar.
    /// </summary>
    private void VerificarExclusaoLiberacao()
    {
        VerificarPermissoesUsuario();

        if (TabelaPreco.DataHoraExclusao.Equals(DateTime.MinValue))
        {
            AlterarBloqueioCampos(true);

            if (leftCommands.Items.Contains(btnRegistroExcluido))
            {
                leftCommands.Items.Remove(btnRegistroExcluido);
            }

            btnExcluir.Style = (Style)FindResource("BotaoExcluir");

            if (Permissao.isAlterar)
            {
                btnGravar.IsEnabled = true;
            }
        }
        else
        {
            AlterarBloqueioCampos(false);

            btnGravar.IsEnabled = false;

            if (!leftCommands.Items.Contains(btnRegistroExcluido))
            {
                leftCommands.Items.Add(btnRegistroExcluido);
            }

            btnRegistroExcluido.ToolTip =
                "REGISTRO EXCLUÍDO POR " + TabelaPreco.UsuarioExclusao.NomeUsuario + " EM " +
                TabelaPreco.DataHoraExclusao;

            btnExcluir.Style = (Style)FindResource("BotaoLiberar");
        }
    }

    /// <summary>
    /// Locks or unlocks the name box, search box and grid together.
    /// </summary>
    private void AlterarBloqueioCampos(bool isLiberado)
    {
        txtNomeTabelaPreco.IsEnabled = txtPesquisa.IsEnabled = dgMercadorias.IsEnabled = isLiberado;
    }

    private void CopiarRegistro()
    {
        if (!btnCopiar.IsEnabled)
        {
            return;
        }

        if (!Auxiliar.ExibirMensagem("Confirma copiar o registro?", Title, MessageBoxTipo.YesNo,
                MessageBoxImagem.Interrogacao))
        {
            return;
        }

        // Insert a new table with the current name, read back its id, then let
        // TabelasPrecoDAO.CopiarMercadorias copy items from the current table to it, and switch
        // the window to the copy.
        var registros =
            dgMercadorias.Items.Cast<Mercadoria>().ToList();

        TabelaPreco novaTabelaPreco = new TabelaPreco
        {
            NomeTabelaPreco = txtNomeTabelaPreco.Text,
        };

        if (!TabelasPrecoDAO.Gravar(novaTabelaPreco))
        {
            return;
        }

        novaTabelaPreco.CodigoTabelaPreco = Connection.RecuperarAutoIncrement();

        TabelasPrecoDAO.CopiarMercadorias(TabelaPreco, novaTabelaPreco);

        // From here on the window edits the copy; the original table is reachable only through the
        // listing.
        TabelaPreco = novaTabelaPreco;

        ExibirRegistro();

        RegistrosWindow? registrosWindow =
            Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w =>
                w.Tipo.Equals(typeof(TabelaPreco)));

        registrosWindow?.ListarRegistros();
    }

    /// <summary>
    /// Only the name is required. Each missing field adds a bullet line to a single error message,
    /// and false is returned so saving stops.
    /// </summary>
    private bool ValidarCampos()
    {
        var campo = string.Empty;
        var status = true;

        if (txtNomeTabelaPreco.Text.Trim().Equals(string.Empty))
        {
            campo += "\n• Nome da Tabela de Preço";
        }

        if (!campo.Equals(string.Empty))
        {
            Auxiliar.ExibirMensagem(
                "Os campos obrigátórios abaixo não foram preenchidos:" + campo, Title, MessageBoxTipo.OK,
                MessageBoxImagem.Erro);
            status = false;
        }

        return status;
    }

    private void LimparCampos()
    {
        Title = "Nova Tabela de Preço";

        txtCodigoTabelaPreco.Text = txtNomeTabelaPreco.Text = txtPesquisa.Text = string.Empty;

        dgMercadorias.ItemsSource = null;
        // Replaces the table with a blank one (code 0), so the following state check disables
        // Excluir and Copiar. The grid stays empty until the first save fills it from the
        // database.
        TabelaPreco = new TabelaPreco();
        VerificarExclusaoLiberacao();
    }

    private void NovoRegistro()
    {
        LimparCampos();
        txtNomeTabelaPreco.Focus();
    }
    #endregion

    #endregion
}
