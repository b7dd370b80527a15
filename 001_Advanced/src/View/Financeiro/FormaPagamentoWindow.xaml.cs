/*
 * Edits one payment-method record in a WPF window, with the menu permission passed in deciding
 * which actions are allowed. On load, permissions are applied and, for a record with a non-zero
 * code, the controls are filled from the entity. Saving copies the controls back into the entity
 * and persists it through FormasPagamentoDAO. The delete button either inactivates or releases the
 * record, depending on its Tag. After a save or delete, VerificarExclusaoLiberacao recomputes
 * button states and field locks from the entity's exclusion timestamp, and any open
 * RegistrosWindow listing FormaPagamento is refreshed.
 */
using System;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Financeiro;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Financeiro;

public partial class FormaPagamentoWindow
{
    /// <summary>
    /// Shared state for every method below; a CodigoFormaPagamento of 0 marks a record that has not
    /// been saved yet.
    /// </summary>
    private FormaPagamento FormaPagamento { get; set; } = new FormaPagamento();
    private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();

    /// <summary>
    /// Both values are stored before the window loads because MetroWindow_Loaded reads them.
    /// </summary>
    public FormaPagamentoWindow(PermissaoMenu permissao, FormaPagamento formaPagamento)
    {
        FormaPagamento = formaPagamento;
        Permissao = permissao;
        InitializeComponent();
    }

    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        VerificarPermissoesUsuario();

        // Only an existing record is loaded into the controls, and the credenciadora grid is
        // filled only on this path.
        if (FormaPagamento.CodigoFormaPagamento != 0)
        {
            ExibirRegistro();
        }

        txtNomeFormaPagamento.Focus();
    }

    /// <summary>
    /// F3 and F4 reach the same methods as the buttons, whose IsEnabled guards also block the
    /// shortcuts.
    /// </summary>
    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
        else if (e.Key == Key.F2)
        {
            NovoRegistro();
        }
        else if (e.Key == Key.F3)
        {
            GravarRegistro();
        }
        else if (e.Key == Key.F4)
        {
            ExcluirRegistro();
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

    private void btnNovo_Click(object sender, RoutedEventArgs e)
    {
        NovoRegistro();
    }
    
    private void btnNovaCredenciadora_Click(object sender, RoutedEventArgs e)
    {
        // Any open CredenciadoraWindow is closed first, so only one is open at a time.
        if (Auxiliar.IsAbertoWindow<CredenciadoraWindow>())
        {
            var window = Functions.Functions.ObterWindow<CredenciadoraWindow>();
            window?.Close();
        }

        new CredenciadoraWindow(new Credenciadora()).Show();
    }

    private void dgCredenciadoras_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Double-clicking a header or an empty area leaves SelectedItem null, so nothing opens.
        var credenciadora = dgCredenciadoras.SelectedItem as Credenciadora;

        if (credenciadora == null)
        {
            return;
        }

        if (Auxiliar.IsAbertoWindow<CredenciadoraWindow>())
        {
            var window = Functions.Functions.ObterWindow<CredenciadoraWindow>();
            window?.Close();
        }

        new CredenciadoraWindow(credenciadora).Show();
    }

    private void VerificarPermissoesUsuario()
    {
        // Resets to a fully enabled baseline and removes the deleted marker before applying
        // restrictions, so repeated calls never keep a stale state; deleting is also blocked for
        // an unsaved record.
        btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

        if (leftCommands.Items.Contains(btnRegistroExcluido))
        {
            leftCommands.Items.Remove(btnRegistroExcluido);
        }

        if (!Permissao.isAlterar)
        {
            btnGravar.IsEnabled = false;
        }

        if (!Permissao.isExcluir || FormaPagamento.CodigoFormaPagamento == 0)
        {
            btnExcluir.IsEnabled = false;
        }
    }

    private void ExibirRegistro()
    {
        Title = $"Forma de Pagamento #{FormaPagamento.CodigoFormaPagamento}";

        dgCredenciadoras.ItemsSource = CredenciadorasDAO.Listar();

        txtCodigoFormaPagamento.Text = FormaPagamento.CodigoFormaPagamento.ToString();
        txtNomeFormaPagamento.Text = FormaPagamento.NomeFormaPagamento;
        chkConvenio.IsChecked = FormaPagamento.isConvenio;
        chkOcultarNaFrenteCaixa.IsChecked = FormaPagamento.OcultarNaFrenteCaixa;
        chkNaoExportarVellavik.IsChecked = FormaPagamento.NaoExportar;
        // Items are matched on the text before the first dash, so "X - desc" matches a stored "X";
        // if nothing matches, FindIndex returns -1 and no item is selected.
        cboTipoFormaPagamentoNF.SelectedIndex = cboTipoFormaPagamentoNF.Items.Cast<ComboBoxItem>().ToList()
            .FindIndex(x => x.Content.ToString().Split('-').First().Trim() == FormaPagamento.TipoFormaPagamentoNF);
        txtAtalho.Text = FormaPagamento.Atalho;

        // The invoice check runs last, so it alone decides whether the NF-type combo is enabled
        // after loading.
        VerificarExclusaoLiberacao();

        VerificarExistenciaNFEmitida();
    }

    private void VerificarExistenciaNFEmitida()
    {
        // Any positive count locks the NF type and shows the count in the label.
        var nfEmitidas = FormasPagamentoDAO.VerificarQuantidadeExistenteNF(FormaPagamento.CodigoFormaPagamento);
        var isExiste = nfEmitidas > 0;

        cboTipoFormaPagamentoNF.IsEnabled = !isExiste;
        lblExisteNFe.Visibility = isExiste ? Visibility.Visible : Visibility.Collapsed;

        if (isExiste)
        {
            lblExisteNFe.Content = $"** Existe {nfEmitidas} Notas Fiscais emitidas com esse ''Tipo Forma Pagamento''.";
        }
    }

    #region FUNCTIONS

    private void ExcluirRegistro()
    {
        // Needed for F4, which bypasses the button's disabled state.
        if (!btnExcluir.IsEnabled)
        {
            return;
        }

        if (FormaPagamento.CodigoFormaPagamento == 0)
        {
            return;
        }

        // The Tag supplies both the verb in the prompt and the choice: ACAO_INATIVAR inactivates,
        // and any other value releases the record.
        var titleAcao = btnExcluir.Tag.ToString();

        if (!Auxiliar.ExibirMensagem($"Confirma {titleAcao.ToLower()} o registro?",
            Title,
            MessageBoxTipo.YesNo,
            MessageBoxImagem.Interrogacao,
            0,
            true))
        {
            return;
        }

        if (titleAcao == Parametros.ACAO_INATIVAR)
        {
            FormasPagamentoDAO.Excluir(FormaPagamento);
        }
        else
        {
            FormasPagamentoDAO.Liberar(FormaPagamento);
        }

        // Re-derives the button style, marker and field locks from the entity's exclusion data.
        VerificarExclusaoLiberacao();

        var window = Application.Current.Windows.OfType<RegistrosWindow>()
            .FirstOrDefault(w => w.Tipo == typeof(FormaPagamento));
        window?.ListarRegistros();
    }

    private void GravarRegistro(bool isExibirMensagem = true)
    {
        if (!btnGravar.IsEnabled)
        {
            return;
        }

        // chkConvenio falls back to false, while the next two checkboxes are read assuming a
        // non-null value.
        FormaPagamento.NomeFormaPagamento = txtNomeFormaPagamento.Text;
        FormaPagamento.isConvenio = chkConvenio.IsChecked ?? false;
        FormaPagamento.NaoExportar = chkNaoExportarVellavik.IsChecked!.Value;
        FormaPagamento.OcultarNaFrenteCaixa = chkOcultarNaFrenteCaixa.IsChecked!.Value;
        // Stores only the code part of the combo text, for example "X - desc" becomes "X",
        // matching how ExibirRegistro looks it up.
        FormaPagamento.TipoFormaPagamentoNF = cboTipoFormaPagamentoNF.Text.Split('-').FirstOrDefault().Trim();
        FormaPagamento.Atalho = txtAtalho.Text;

        // On a failed save nothing else happens, but the entity keeps the values copied from the
        // controls.
        var gravar = FormasPagamentoDAO.Gravar(FormaPagamento, true);

        if (gravar)
        {
            if (FormaPagamento.CodigoFormaPagamento == 0)
            {
                // The new key is read from the connection's last auto-increment value, so this has
                // to follow the insert directly.
                FormaPagamento.CodigoFormaPagamento = Connection.RecuperarAutoIncrement();
                txtCodigoFormaPagamento.Text = FormaPagamento.CodigoFormaPagamento.ToString();

                Title = $"Forma de Pagamento #{FormaPagamento.CodigoFormaPagamento}";
            }

            var window = Application.Current.Windows.OfType<RegistrosWindow>()
                .FirstOrDefault(w => w.Tipo == typeof(FormaPagamento));
            window?.ListarRegistros();

            VerificarExclusaoLiberacao();

            if (isExibirMensagem)
            {
                Auxiliar.ExibirMensagem("Registro gravado com sucesso.",
                    Title,
                    MessageBoxTipo.OK,
                    MessageBoxImagem.Informacao,
                    2,
                    true);
            }
        }
    }

    /// <summary>
    /// DateTime.MinValue means the record is active: fields unlock and the delete button keeps its
    /// delete style. Any other value locks the fields, disables saving, shows the marker with the
    /// user and time, and switches the button to its release style.
    /// </summary>
    private void VerificarExclusaoLiberacao()
    {
        // Restores the permission baseline first, so each branch only adjusts from a known state.
        VerificarPermissoesUsuario();

        if (FormaPagamento.DataHoraExclusao == DateTime.MinValue)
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
                $"REGISTRO EXCLUÍDO POR {FormaPagamento.UsuarioExclusao.NomeUsuario} EM {FormaPagamento.DataHoraExclusao}";
            btnExcluir.Style = (Style)FindResource("BotaoLiberar");
        }
    }

    private void AlterarBloqueioCampos(bool isLiberado)
    {
        txtNomeFormaPagamento.IsEnabled = chkConvenio.IsEnabled = txtAtalho.IsEnabled = isLiberado;
        // The NF type stays locked while the issued-invoice label is visible, even when the other
        // fields are released.
        cboTipoFormaPagamentoNF.IsEnabled = isLiberado && lblExisteNFe.Visibility != Visibility.Visible;
    }

    private void LimparCampos()
    {
        Title = "Nova Forma de Pagamento";

        txtCodigoFormaPagamento.Text = txtNomeFormaPagamento.Text = txtAtalho.Text = string.Empty;
        chkConvenio.IsChecked = chkOcultarNaFrenteCaixa.IsChecked = chkNaoExportarVellavik.IsChecked = false;
        cboTipoFormaPagamentoNF.SelectedIndex = 0;
        // Hidden is not Visible, so AlterarBloqueioCampos will unlock the combo for the blank
        // record.
        lblExisteNFe.Visibility = Visibility.Hidden;

        // A fresh entity has code 0, so VerificarPermissoesUsuario disables delete until the
        // record is saved.
        FormaPagamento = new FormaPagamento();

        VerificarExclusaoLiberacao();
    }

    private void NovoRegistro()
    {
        LimparCampos();
        txtNomeFormaPagamento.Focus();
    }

    #endregion
}
