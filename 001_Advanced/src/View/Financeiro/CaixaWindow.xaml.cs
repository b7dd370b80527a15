/*
 * Edits one cash-register record (Caixa): its name and three optional printer links for
 * conference, order tickets and delivery. On load the window fills the printer combos and grid,
 * then shows the passed record, or clears for a new one when its code is 0. Saving copies the name
 * and the printer codes held in the txtRegistro text boxes into Caixa, resolving each code through
 * ImpressorasDAO. Deleting either inactivates or releases, depending on the delete button's Tag.
 * After each save or delete, VerificarExclusaoLiberacao recomputes button state and field locking
 * from the exclusion timestamp, and an open RegistrosWindow listing Caixa records is refreshed.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Repository;
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using Advanced.Domain.Entities;

namespace Advanced.View.Financeiro;
/// <summary>
/// Lógica interna para CaixaWindow.xaml
/// </summary>
public partial class CaixaWindow : MetroWindow
{

    #region "PROPRIEDADES DA CLASSE"
    /// <summary>
    /// The record being edited; it is replaced with a fresh instance on a new record, and a
    /// CodigoCaixa of 0 marks it as not yet saved throughout the window.
    /// </summary>
    private Caixa Caixa { get; set; } = new();
    private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();

    #endregion
    #region "CONTRUTORES DA CAMADA"

    public CaixaWindow(PermissaoMenu permissao, Caixa caixa)
    {
        Caixa = caixa;
        Permissao = permissao;
        InitializeComponent();
    }
    #endregion
    #region "EVENTOS DA CLASSE"
    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {

        // Printers are listed before the record is shown, because ExibirRegistro selects entries
        // in those combos.
        VerificarPermissoesUsuario();
        ListarImpressoras();

        if (!Caixa.CodigoCaixa.Equals(0))
        {
            ExibirRegistro();
            return;
        }

        NovoRegistro();

    }

    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        // The shortcuts call the same methods as the buttons, so the IsEnabled guards inside
        // GravarRegistro and ExcluirRegistro also apply to key presses.
        if (e.Key.Equals(Key.Escape)) { Close(); return; }
        if (e.Key.Equals(Key.F2)) { NovoRegistro(); return; }
        if (e.Key.Equals(Key.F3)) { GravarRegistro(); return; }
        if (e.Key.Equals(Key.F4)) { ExcluirRegistro(); return; }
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
    #endregion

    /// <summary>
    /// Closes the ImpressoraWindow that is already open, if any, before opening a blank one for a
    /// new printer.
    /// </summary>
    private void btnNovaImpressora_Click(object sender, RoutedEventArgs e)
    {
        if (Auxiliar.IsAbertoWindow<ImpressoraWindow>())
        {
            Functions.Functions.ObterWindow<ImpressoraWindow>().Close();
        }
        new ImpressoraWindow(new Impressora()).Show();
    }

    private void cboImpressoraConferencia_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The code box is reset to "0" first, so clearing the selection, or a value that is not an
        // ImpressoraMin, leaves no printer for GravarRegistro to save.
        txtRegistroImpressoraConferencia.Text = "0";
        if (cboImpressoraConferencia.SelectedValue is not ImpressoraMin Impressora) { return; }
        txtRegistroImpressoraConferencia.Text = Impressora.CodigoImpressora.ToString();
    }

    private void cboImpressoraComandas_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        txtRegistroImpressoraComandas.Text = "0";
        if (cboImpressoraComandas.SelectedValue is not ImpressoraMin Impressora) { return; }
        txtRegistroImpressoraComandas.Text = Impressora.CodigoImpressora.ToString();
    }

    private void cboImpressoraDeliverys_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        txtRegistroImpressoraDeliverys.Text = "0";
        if (cboImpressoraDeliverys.SelectedValue is not ImpressoraMin Impressora) { return; }
        txtRegistroImpressoraDeliverys.Text = Impressora.CodigoImpressora.ToString();
    }

    private void cboImpressoraDeliverys_LostFocus(object sender, RoutedEventArgs e)
    {
        // Lets the user type a printer code into the editable combo. For example, typing "5"
        // selects the item whose CodigoImpressora is 5, and setting SelectedIndex raises
        // SelectionChanged, which fills the code box.
        int codigo = cboImpressoraDeliverys.Text.IsInt();

        if (!codigo.Equals(0))
        {
            var i = cboImpressoraDeliverys.Items.Cast<ImpressoraMin>().ToList();
            cboImpressoraDeliverys.SelectedIndex = i.FindIndex((ImpressoraMin i) => i.CodigoImpressora.Equals(codigo));
        }
        // FindIndex returns -1 when no item matches; that case, or text with no code and no
        // selection, clears both the combo text and the code box.
        if (cboImpressoraDeliverys.SelectedIndex.Equals(-1)) { cboImpressoraDeliverys.Text = txtRegistroImpressoraDeliverys.Text = string.Empty; }
    }

    private void cboImpressoraConferencia_LostFocus(object sender, RoutedEventArgs e)
    {
        int codigo = cboImpressoraConferencia.Text.IsInt();

        if (!codigo.Equals(0))
        {
            var i = cboImpressoraConferencia.Items.Cast<ImpressoraMin>().ToList();
            cboImpressoraConferencia.SelectedIndex = i.FindIndex((ImpressoraMin i) => i.CodigoImpressora.Equals(codigo));
        }
        if (cboImpressoraConferencia.SelectedIndex.Equals(-1)) { cboImpressoraConferencia.Text = txtRegistroImpressoraConferencia.Text = string.Empty; }
    }

    private void cboImpressoraComandas_LostFocus(object sender, RoutedEventArgs e)
    {
        int codigo = cboImpressoraComandas.Text.IsInt();

        if (!codigo.Equals(0))
        {
            var i = cboImpressoraComandas.Items.Cast<ImpressoraMin>().ToList();
            cboImpressoraComandas.SelectedIndex = i.FindIndex((ImpressoraMin i) => i.CodigoImpressora.Equals(codigo));
        }
        if (cboImpressoraComandas.SelectedIndex.Equals(-1)) { cboImpressoraComandas.Text = txtRegistroImpressoraComandas.Text = string.Empty; }
    }

    private void dgImpressoras_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Opens the double-clicked printer for editing, first closing any ImpressoraWindow already
        // open.
        if (dgImpressoras.SelectedItem is not Impressora impressora) { return; }
        if (Auxiliar.IsAbertoWindow<ImpressoraWindow>())
        {
            Functions.Functions.ObterWindow<ImpressoraWindow>().Close();
        }
        new ImpressoraWindow(impressora).Show();
    }

    private void VerificarPermissoesUsuario()
    {
        // Both buttons are re-enabled and then narrowed by permission, so repeated calls never
        // leave a stale disabled state; the excluded-record marker is removed here and re-added by
        // VerificarExclusaoLiberacao when needed.
        btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

        if (leftCommands.Items.Contains(btnRegistroExcluido)) { leftCommands.Items.Remove(btnRegistroExcluido); }

        if (!Permissao.isAlterar) { btnGravar.IsEnabled = false; }
        // Delete stays off for an unsaved record (code 0).
        if (!Permissao.isExcluir || Caixa.CodigoCaixa.Equals(0)) { btnExcluir.IsEnabled = false; }
    }

    #region "MÉTODOS DA TELA"
    private void LimparCampos()
    {
        Title = "Novo Caixa";
        txtCodigoCaixa.Text = txtNomeCaixa.Text = string.Empty;
        // A new instance has code 0, so the check that follows disables delete and unlocks the
        // fields.
        Caixa = new Caixa();
        VerificarExclusaoLiberacao();
    }

    private void NovoRegistro()
    {
        LimparCampos();
        txtNomeCaixa.Focus();
    }

    private void ExibirRegistro()
    {
        Title = $"Caixa #{Caixa.CodigoCaixa}";
        txtCodigoCaixa.Text = Caixa.CodigoCaixa.ToString();
        txtNomeCaixa.Text = Caixa.NomeCaixa;
        // The null-conditional makes a missing printer compare false, so only links with a
        // positive code are shown; the combo Text is set to the name as well.
        if (Caixa.ImpressoraComanda?.CodigoImpressora > 0)
        {
            txtRegistroImpressoraComandas.Text = Caixa.ImpressoraComanda.CodigoImpressora.ToString();
            cboImpressoraComandas.SelectedItem = Caixa.ImpressoraComanda;
            cboImpressoraComandas.Text = Caixa.ImpressoraComanda.NomeImpressora;
        }
        if (Caixa.Impressora?.CodigoImpressora > 0)
        {
            txtRegistroImpressoraConferencia.Text = Caixa.Impressora.CodigoImpressora.ToString();
            cboImpressoraConferencia.SelectedValue = Caixa.Impressora;
            cboImpressoraConferencia.Text = Caixa.Impressora.NomeImpressora;
        }
        if (Caixa.ImpressoraDelivery?.CodigoImpressora > 0)
        {
            txtRegistroImpressoraDeliverys.Text = Caixa.ImpressoraDelivery.CodigoImpressora.ToString();
            cboImpressoraDeliverys.SelectedItem = Caixa.ImpressoraDelivery;
            cboImpressoraDeliverys.Text = Caixa.ImpressoraDelivery.NomeImpressora;
        }
        VerificarExclusaoLiberacao();
    }

    private void ExcluirRegistro()
    {
        if (!btnExcluir.IsEnabled) { return; }
        // Together with the guard above, keyboard deletes are ignored for unsaved records or
        // without permission.
        if (Caixa.CodigoCaixa.Equals(0)) { return; }

        // The Tag text decides the action: when it equals Parametros.ACAO_INATIVAR the record is
        // inactivated through Excluir, and otherwise it is released through Liberar. The same
        // text, lowercased, forms the confirmation question.
        string acao = btnExcluir.Tag.ToString();

        if (!$"Confirma {acao.ToLower()} o registro?".ExibirMensagem(Title)) { return; }

        if (acao.Equals(Parametros.ACAO_INATIVAR)) { CaixasDAO.Excluir(Caixa); }
        else { CaixasDAO.Liberar(Caixa); }

        VerificarExclusaoLiberacao();

        #region "ATUALIZAR A JANELA DE REGISTROS"
        // Refreshes the first open RegistrosWindow whose Tipo is Caixa, so its list reflects the
        // change.
        var windows = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo.Equals(typeof(Caixa)));
        if (windows != null) { windows.ListarRegistros(); }
        #endregion
    }

    private void GravarRegistro(bool isExibirMensagem = true)
    {
        if (!btnGravar.IsEnabled) { return; }
        if (!ValidarCampos()) { return; }


        Caixa.NomeCaixa = txtNomeCaixa.Text;
        // Each printer comes from its code box. A code of 0 or an empty box stores null, and a
        // positive code is looked up again by ImpressorasDAO.Recuperar.
        Caixa.ImpressoraComanda = txtRegistroImpressoraComandas.Text.ToInteger() > 0 ? ImpressorasDAO.Recuperar(txtRegistroImpressoraComandas.Text.IsInt()) : null;
        Caixa.ImpressoraDelivery = txtRegistroImpressoraDeliverys.Text.ToInteger() > 0 ? ImpressorasDAO.Recuperar(txtRegistroImpressoraDeliverys.Text.IsInt()) : null;
        Caixa.Impressora = txtRegistroImpressoraConferencia.Text.ToInteger() > 0 ? ImpressorasDAO.Recuperar(txtRegistroImpressoraConferencia.Text.IsInt()) : null;

        // On failure nothing else changes: the code, title and list stay as they were.
        if (!CaixasDAO.Gravar(Caixa, true)) { return; }
        else
        {
            if (Caixa.CodigoCaixa.Equals(0))
            {
                // After inserting a new record, the generated id is read back, so the window goes
                // on editing the saved row and later saves take the nonzero-code path.
                Caixa.CodigoCaixa = Connection.RecuperarAutoIncrement();
                txtCodigoCaixa.Text = Caixa.CodigoCaixa.ToString();
                Title = $"Caixa #{Caixa.CodigoCaixa}";
            }

            #region "ATUALIZAR A JANELA DE REGISTROS"
            var windows = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo.Equals(typeof(Caixa)));
            if (windows != null) { windows.ListarRegistros(); }
            #endregion

            VerificarExclusaoLiberacao();
            // The last argument is passed to ExibirMensagem with the success image.
            if (isExibirMensagem) { "Registro gravado com sucesso.".ExibirMensagem(Title, MessageBoxTipo.OK, Advanced.Domain.Entities.MessageBoxImagem.Sucesso, 2); }
        }
    }

    private void VerificarExclusaoLiberacao()
    {
        // Permissions are applied first; the branches below only tighten or restore state
        // according to exclusion.
        VerificarPermissoesUsuario();
        if (Caixa.DataHoraExclusao.Equals(DateTime.MinValue)) //REGISTRO NÃO EXCLUÍDO
        {
            AlterarBloqueioCampos(true);

            if (leftCommands.Items.Contains(btnRegistroExcluido)) { leftCommands.Items.Remove(btnRegistroExcluido); }
            btnExcluir.Style = (Style)FindResource("BotaoExcluir");
            if (Permissao.isAlterar) { btnGravar.IsEnabled = true; }
        }
        else
        {
            // An excluded record locks the name, disables save, shows the marker whose tooltip
            // gives who excluded it and when, and restyles the delete button as release.
            AlterarBloqueioCampos(false);
            btnGravar.IsEnabled = false;
            if (!leftCommands.Items.Contains(btnRegistroExcluido)) { leftCommands.Items.Add(btnRegistroExcluido); }
            btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Caixa.UsuarioExclusao.NomeUsuario + " EM " + Caixa.DataHoraExclusao.ToString();
            btnExcluir.Style = (Style)FindResource("BotaoLiberar");
        }
    }

    private void AlterarBloqueioCampos(bool isLiberado)
    {
        txtNomeCaixa.IsEnabled = isLiberado;
    }

    private bool ValidarCampos()
    {
        string mensagem = string.Empty;
        bool isValido = true;

        // Whitespace-only input counts as empty; each missing required field adds one bullet line
        // to the message.
        if (txtNomeCaixa.Text.Trim().Equals(string.Empty))
        {
            mensagem += "\n• Nome do Caixa";
        }


        if (!mensagem.Equals(string.Empty))
        {
            ("Os campos obrigátórios abaixo não foram preenchidos:" + mensagem).ExibirMensagem(Title, MessageBoxTipo.OK, Advanced.Domain.Entities.MessageBoxImagem.Atencao);
            isValido = false;
        }

        return isValido;
    }

    /// <summary>
    /// The same list is bound to all three combos and the grid, so one call reloads all four.
    /// </summary>
    public void ListarImpressoras() => cboImpressoraConferencia.ItemsSource = cboImpressoraComandas.ItemsSource = cboImpressoraDeliverys.ItemsSource = dgImpressoras.ItemsSource = ImpressorasDAO.Listar();


    #endregion
}
