/*
 * Lets the user view, create, save, inactivate or reactivate one Entidade record and its
 * addresses. The constructor receives the menu permissions and the entity, and the Loaded handler
 * either shows the stored record or clears the form for a new one. Every action works on the
 * shared Entidade property: GravarRegistro copies the form into it and saves it, ExcluirRegistro
 * inactivates or releases it, and LimparCampos replaces it. After each save, delete or clear,
 * VerificarExclusaoLiberacao recomputes which buttons and fields are enabled from the permissions
 * and the entity's exclusion date. The CNPJ search fills the form and adds a principal address
 * that is stored on the next save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MahApps.Metro.Controls;

using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.View.Vendas;

namespace Advanced.View.Cadastros;

/// <summary>
/// Lógica interna para EntidadeWindow.xaml
/// </summary>
public partial class EntidadeWindow : MetroWindow
{
    #region Variáveis Globais
    /// <summary>
    /// Replaced by the constructor's argument; the default instance exists only until then.
    /// </summary>
    private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
    private Entidade Entidade { get; set; } = new Entidade();
    /// <summary>
    /// The initializer runs a query each time the window is constructed, before the constructor
    /// body executes.
    /// </summary>
    private List<Entidade> Entidades { get; set; } = EntidadesDAO.Listar(0);
    #endregion

    #region Construtor/Destrutor/Override
    public EntidadeWindow(PermissaoMenu permissao, Entidade entidade)
    {
        // InitializeComponent comes first so the named controls exist; the fields assigned after
        // it are read only once Loaded fires.
        InitializeComponent();

        Permissao = permissao;
        Entidade = entidade;
    }
    #endregion

    #region Eventos
    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // The entity list window is dimmed only when both it and the cashier front window are
        // open.
        if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>() && Auxiliar.IsAbertoWindow<EntidadesWindow>())
        {
            Functions.Functions.ObterWindow<EntidadesWindow>().Opacity = 0.5;
        }

        VerificarPermissoesUsuario();

        // A CodigoEntidade of 0 marks an entity that has never been saved, so the form is cleared
        // instead of filled.
        if (Entidade.CodigoEntidade != 0)
        {
            ExibirRegistro();
        }
        else
        {
            NovoRegistro();
        }
    }
    /// <summary>
    /// The checks are independent ifs, but each key matches only one. GravarRegistro and
    /// ExcluirRegistro test their button's IsEnabled, so the F3 and F4 shortcuts obey the same
    /// permission and exclusion rules as the buttons.
    /// </summary>
    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        // fechar
        if (e.Key == Key.Escape)
        {
            Close();
        }

        //novo
        if (e.Key == Key.F2)
        {
            NovoRegistro();
        }

        //gravar
        if (e.Key == Key.F3)
        {
            GravarRegistro();
        }

        //excluir
        if (e.Key == Key.F4)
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
    private void txtCPFCNPJ_LostFocus(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(txtCPFCNPJ.Text))
        {
            // Punctuation is stripped so the digit count alone picks the branch. For example,
            // "12.345.678/0001-90" becomes 14 digits and goes through the CNPJ check.
            string cpfCnpjFormatar = txtCPFCNPJ.Text.Replace(".", string.Empty).Replace("/", string.Empty).Replace("-", string.Empty);

            // Clearing first means any length other than 11 or 14 leaves the box empty.
            txtCPFCNPJ.Text = string.Empty;

            if (cpfCnpjFormatar.Length == 11)
            {
                // An invalid CPF is still accepted and formatted when the configuration has
                // integrations. The CNPJ branch has no such exception.
                if (!cpfCnpjFormatar.IsCpf() && !Parametros.Configuracao.PossuiIntegracoes)
                {
                    Auxiliar.ExibirMensagem("CPF inválido.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Pequeno, false, true);
                    txtCPFCNPJ.Text = string.Empty;
                    txtCPFCNPJ.Focus();
                }
                else
                {
                    txtCPFCNPJ.Text = Auxiliar.FormatarCpfCnpj(cpfCnpjFormatar);
                }
            }
            else if (cpfCnpjFormatar.Length == 14)
            {
                if (!cpfCnpjFormatar.IsCnpj())
                {
                    Auxiliar.ExibirMensagem("CNPJ inválido.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Pequeno, false, true);
                    txtCPFCNPJ.Text = string.Empty;
                    txtCPFCNPJ.Focus();
                }
                else
                {
                    txtCPFCNPJ.Text = Auxiliar.FormatarCpfCnpj(cpfCnpjFormatar);
                }
            }
        }
    }
    private void txtEmail_LostFocus(object sender, RoutedEventArgs e)
    {
        // Text that fails the email check is discarded rather than kept for the user to correct.
        if (!txtEmail.Text.Trim().IsEmail())
        {
            txtEmail.Text = string.Empty;
        }
    }
    private void dgEnderecos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (dgEnderecos.SelectedItem is not Endereco enderecoSelected)
        {
            return;
        }

        // Any open address window is closed first, so only one address editor is open at a time.
        if (Auxiliar.IsAbertoWindow<EnderecoWindow>())
        {
            Functions.Functions.ObterWindow<EnderecoWindow>().Close();
        }

        new EnderecoWindow(Permissao, Entidade, enderecoSelected).Show();
    }
    private void btnNovoEndereco_Click(object sender, RoutedEventArgs e)
    {
        // The record is saved silently first so the new address has an owner code. If validation
        // or the save fails, the code stays 0 and no address window opens.
        GravarRegistro(false);

        if (Entidade.CodigoEntidade == 0)
        {
            return;
        }

        if (Auxiliar.IsAbertoWindow<EnderecoWindow>())
        {
            Functions.Functions.ObterWindow<EnderecoWindow>().Close();
        }

        new EnderecoWindow(Permissao, Entidade, new Endereco()).Show();
    }
    private void btnNovo_Click(object sender, RoutedEventArgs e)
    {
        NovoRegistro();
    }
    private void dgEnderecos_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (dgEnderecos.SelectedItem is not Endereco enderecoSelected)
        {
            return;
        }

        // Only one row can be principal: every flag is cleared, and then the clicked row is set.
        // The change stays in memory until GravarRegistro reads it. Refresh re-renders the grid so
        // the new flags appear.
        List<Endereco> enderecos = dgEnderecos.Items.Cast<Endereco>().ToList();
        foreach (Endereco endereco in enderecos)
        {
            endereco.isPrincipal = false;
        }

        enderecoSelected.isPrincipal = true;
        dgEnderecos.Items.Refresh();
    }
    private void btnPesquisarCNPJ_Click(object sender, RoutedEventArgs e)
    {
        PesquisarCNPJ();
    }
    #endregion

    #region Pesquisar, Gravar, Excluir, Exibir, Validar, Alterar e Limpar

    private void VerificarPermissoesUsuario()
    {
        // Both buttons start enabled and the deleted badge is removed before the permission checks
        // narrow them down. Excluir is also disabled for an entity that has not been saved.
        btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

        if (leftCommands.Items.Contains(btnRegistroExcluido))
        {
            leftCommands.Items.Remove(btnRegistroExcluido);
        }

        if (!Permissao.isAlterar)
        {
            btnGravar.IsEnabled = false;
        }

        if (!Permissao.isExcluir || Entidade.CodigoEntidade == 0)
        {
            btnExcluir.IsEnabled = false;
        }
    }

    private void GravarRegistro(bool isExibirMensagem = true)
    {
        // Returns early when saving is not allowed, whether by permission or because the record is
        // excluded.
        if (!btnGravar.IsEnabled)
        {
            return;
        }

        if (!ValidarCampos())
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(txtCelular.Text))
        {
            Entidade.Celular = null;
        }
        else
        {
            // The length check runs on the raw text, before punctuation is removed. For example,
            // "27998989898" has 11 characters and passes, but a 14-character masked value is
            // rejected.
            if (txtCelular.Text.Length < 9 || txtCelular.Text.Length > 13)
            {
                Auxiliar.ExibirMensagem("Favor informe número de celular válido , iniciando com DDD Exemplo: 27998989898", "Celular inválido", MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                return;
            }

            string celularFormatado = Auxiliar.RemoverPontos(txtCelular.Text).Trim();

            Entidade.Celular = celularFormatado;
        }

        Entidade.NomeEntidade = txtNomeEntidade.Text;
        Entidade.RazaoSocial = txtRazaoSocial.Text;
        // The CPF/CNPJ is stored as bare digits. ExibirRegistro re-applies the mask when the
        // record is shown.
        Entidade.CpfCnpj = txtCPFCNPJ.Text.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty);
        Entidade.RGIE = txtRGIE.Text;
        Entidade.DataNascimento = Auxiliar.IsDate($"{dtpDataNascimento.SelectedDate}");
        Entidade.Telefone = txtTelefone.Text;
        Entidade.Email = txtEmail.Text;
        Entidade.Observacao = txtObservacao.Text;
        // The entity type comes from the integer Tag of the selected combo item.
        Entidade.TipoEntidade = (Entidade.Tipo)Auxiliar.IsInt((cboTipoEntidade.SelectedItem as ComboBoxItem)?.Tag?.ToString());
        
        // Uses the row flagged principal in the grid, if there is one; otherwise the entity keeps
        // the address it already has, such as one set by the CNPJ search.
        Endereco? enderecoPrincipal = dgEnderecos.Items.Cast<Endereco>().ToList().FirstOrDefault(e => e.isPrincipal);
        if (enderecoPrincipal is not null)
        {
            Entidade.Endereco = enderecoPrincipal;
        }

        if (EntidadesDAO.Gravar(Entidade, true, false))
        {
            if (Entidade.CodigoEntidade == 0)
            {
                // The generated code is read straight after the insert, before the address insert
                // at 276, which would otherwise produce the value read here.
                Entidade.CodigoEntidade = Connection.RecuperarAutoIncrement();
                txtCodigoEntidade.Text = Entidade.CodigoEntidade.ToString();
                Title = $"Entidade #{Entidade.CodigoEntidade}";

                // This covers an address that was only built in memory (by the CNPJ search) and
                // has a street name. It can only be stored once the entity has a code. The entity
                // is then saved again so it refers to the new address code.
                if (Entidade.Endereco.CodigoEndereco == 0 && !string.IsNullOrWhiteSpace(Entidade.Endereco.NomeEndereco))
                {
                    Entidade.Endereco.Entidade = Entidade;

                    if (EnderecosDAO.Gravar(Entidade.Endereco))
                    {
                        Entidade.Endereco.CodigoEndereco = Connection.RecuperarAutoIncrement();
                    }

                    EntidadesDAO.Gravar(Entidade, true, false);
                }
            }

            EntidadesDAO.DefinirEnderecoPrincipalEntidade(Entidade);

            if (Auxiliar.IsAbertoWindow<EntidadesWindow>())
            {
                // Refreshes the open list window so it shows the saved values.
                Functions.Functions.ObterWindow<EntidadesWindow>().ListarRegistros();
            }

            if (isExibirMensagem)
            {
                Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2, true);
            }
        }

        // Runs even when the save failed, so the button and field state always matches the entity.
        VerificarExclusaoLiberacao();
    }
    private void ExcluirRegistro()
    {
        if (!btnExcluir.IsEnabled)
        {
            return;
        }

        // The button's Tag supplies both the verb shown in the question and the branch taken. The
        // inactivate action calls Excluir, and any other value calls Liberar.
        string acaoRegistro = btnExcluir.Tag.ToString();
        if (!Auxiliar.ExibirMensagem($"Confirma {acaoRegistro.ToLower()} o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao))
        {
            return;
        }

        if (acaoRegistro == Parametros.ACAO_INATIVAR)
        {
            EntidadesDAO.Excluir(Entidade);
        }
        else
        {
            EntidadesDAO.Liberar(Entidade);
        }

        // Re-evaluates the buttons and the deleted badge from the entity's exclusion date after
        // the DAO call.
        VerificarExclusaoLiberacao();

        if (Auxiliar.IsAbertoWindow<EntidadesWindow>())
        {
            Functions.Functions.ObterWindow<EntidadesWindow>().ListarRegistros();
        }
    }
    private void ExibirRegistro()
    {
        try
        {
            // The CNPJ search is hidden for a stored record; it adds rows to the grid, which is
            // bound through ItemsSource here.
            btnPesquisarCNPJ.Visibility = Visibility.Hidden;
            Title = $"Entidade #{Entidade.CodigoEntidade}";
            txtCodigoEntidade.Text = Entidade.CodigoEntidade.ToString();
            txtNomeEntidade.Text = Entidade.NomeEntidade;
            txtRazaoSocial.Text = Entidade.RazaoSocial;

            if (Entidade.CpfCnpj.Length == 11)
            {
                // A numeric custom format keeps leading zeros. For example, "01234567890" becomes
                // 1234567890 and displays as "012.345.678-90". Non-digit content throws inside
                // Convert.ToUInt64 and is handled by the catch.
                txtCPFCNPJ.Text = Convert.ToUInt64(Entidade.CpfCnpj).ToString(@"000\.000\.000\-00");
            }
            else if (Entidade.CpfCnpj.Length == 14)
            {
                txtCPFCNPJ.Text = Convert.ToUInt64(Entidade.CpfCnpj).ToString(@"00\.000\.000\/0000\-00");
            }
            else
            {
                txtCPFCNPJ.Text = Entidade.CpfCnpj;
            }

            txtRGIE.Text = Entidade.RGIE;

            // DateTime.MinValue is treated as "no birth date", so the picker is left empty.
            if (Entidade.DataNascimento != DateTime.MinValue)
            {
                dtpDataNascimento.SelectedDate = Entidade.DataNascimento;
            }

            dtpDataCadastro.SelectedDate = Entidade.DataCadastro;
            txtTelefone.Text = Entidade.Telefone;
            txtCelular.Text = Entidade.Celular;
            txtEmail.Text = Entidade.Email;
            txtObservacao.Text = Entidade.Observacao;
            // Selects the combo item whose Tag equals the enum value. If none matches, FindIndex
            // gives -1, which leaves the combo with no selection.
            cboTipoEntidade.SelectedIndex = cboTipoEntidade.Items.Cast<ComboBoxItem>().ToList().FindIndex(t => Auxiliar.IsInt(t.Tag.ToString()).Equals((int)Entidade.TipoEntidade));
            ListarEnderecos();

            VerificarExclusaoLiberacao();
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex);
        }
    }
    private void VerificarExclusaoLiberacao()
    {
        // The permission baseline is set first, and the exclusion state then overrides it.
        VerificarPermissoesUsuario();

        // A DataHoraExclusao equal to MinValue means the record is active: fields unlock, the
        // badge is removed, and the button takes the delete style. Otherwise the fields lock,
        // saving is disabled, and the button takes the release style.
        if (Entidade.DataHoraExclusao.Equals(DateTime.MinValue))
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

            // The tooltip names the user who excluded the record and the time of exclusion.
            btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Entidade.UsuarioExclusao.NomeUsuario + " EM " + Entidade.DataHoraExclusao.ToString();
            btnExcluir.Style = (Style)FindResource("BotaoLiberar");
        }
    }
    private void AlterarBloqueioCampos(bool hasLiberado)
    {
        // true enables the listed inputs and the new-address button, and false locks them.
        bool isHabilitado = hasLiberado;

        txtNomeEntidade.IsEnabled =
        txtCPFCNPJ.IsEnabled =
        txtRGIE.IsEnabled =
        txtTelefone.IsEnabled =
        txtCelular.IsEnabled =
        txtEmail.IsEnabled =
        txtObservacao.IsEnabled =
        dtpDataNascimento.IsEnabled =
        txtRazaoSocial.IsEnabled =
        btnNovoEndereco.IsEnabled = isHabilitado;
    }
    private bool ValidarCampos()
    {
        string camposVazios = string.Empty;
        bool hasCamposPreenchidos = true;

        // The name is the only required field, and whitespace-only text counts as empty.
        if (txtNomeEntidade.Text.Trim().Equals(string.Empty))
        {
            camposVazios += "\n• Nome da Entidade";
        }

        // Missing fields are gathered into one bulleted message, and false stops the save.
        if (!camposVazios.Equals(string.Empty))
        {
            Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + camposVazios, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
            hasCamposPreenchidos = false;
        }

        return hasCamposPreenchidos;
    }
    public void ListarEnderecos()
    {
        // Replaces the grid's source with a fresh query for the current entity.
        dgEnderecos.ItemsSource = EnderecosDAO.ListarPorEntidade(Entidade);
    }
    private void LimparCampos()
    {
        Title = "Nova Entidade";
        txtCodigoEntidade.Text = txtNomeEntidade.Text =
        txtRazaoSocial.Text = txtCPFCNPJ.Text = txtRGIE.Text =
        dtpDataCadastro.Text = txtTelefone.Text =
        txtCelular.Text = txtEmail.Text = txtObservacao.Text = string.Empty;
        cboTipoEntidade.SelectedIndex = 0;
        dtpDataNascimento.SelectedDate = null;
        // Unbinding the grid lets PesquisarCNPJ call Items.Add, which WPF refuses while
        // ItemsSource is set.
        dgEnderecos.ItemsSource = null;
        // The fresh instance has code 0, so the next save inserts a new row and Excluir stays
        // disabled.
        Entidade = new Entidade();

        VerificarExclusaoLiberacao();
    }
    private void NovoRegistro()
    {
        btnPesquisarCNPJ.Visibility = Visibility.Visible;
        LimparCampos();

        txtNomeEntidade.Focus();
    }
    private void PesquisarCNPJ()
    {
        // Closes any previous search window before opening a new modal one.
        if (Auxiliar.IsAbertoWindow<PesquisaCNPJWindow>())
        {
            Application.Current.Windows.OfType<PesquisaCNPJWindow>().FirstOrDefault().Close();
        }

        try
        {
            Endereco enderecoPrincipal = new Endereco();
            PesquisaCNPJWindow tela = new PesquisaCNPJWindow();
            string telefone = string.Empty;

            // The search window starts with the typed document, and it is read-only when the form
            // field is locked.
            tela.txtCNPJ.Text = txtCPFCNPJ.Text;
            tela.txtCNPJ.IsEnabled = txtCPFCNPJ.IsEnabled;
            tela.ShowDialog();

            if (tela.DialogResult.ToString().IsBool())
            {
                // A company registered in another state is rejected, and the form is left
                // unchanged.
                if (!string.IsNullOrWhiteSpace(tela.EmpresaInfo.UF) && tela.EmpresaInfo.UF != Parametros.Configuracao.CidadePadrao.Estado)
                {
                    Auxiliar.ExibirMensagem("O estado da empresa do CNPJ obtido é diferente do estado do estabelecimento. A nota fiscal para emissão neste caso é a modelo 55 (NFe - Nota Fiscal Eleterônica)", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Normal, true);
                    return;
                }

                txtNomeEntidade.Text = tela.EmpresaInfo.Fantasia;
                txtRazaoSocial.Text = tela.EmpresaInfo.Nome;

                // The phone is cut to its first 14 characters before punctuation and spaces are
                // removed.
                if (tela.EmpresaInfo.Telefone.Length > 14)
                {
                    telefone = tela.EmpresaInfo.Telefone.Substring(0, 14);
                }
                else
                {
                    telefone = tela.EmpresaInfo.Telefone;

                }

                txtTelefone.Text = Auxiliar.RemoverPontos(telefone).Replace(" ","").Trim();
                txtEmail.Text = tela.EmpresaInfo.Email;

                // A document the user already typed is not overwritten by the one from the search.
                if (string.IsNullOrWhiteSpace(txtCPFCNPJ.Text))
                {
                    txtCPFCNPJ.Text = tela.txtCNPJ.Text;
                }

                enderecoPrincipal.NomeEndereco = tela.EmpresaInfo.Logradouro;
                enderecoPrincipal.Bairro = tela.EmpresaInfo.Bairro;
                enderecoPrincipal.Numero = tela.EmpresaInfo.Numero;
                enderecoPrincipal.Complemento = tela.EmpresaInfo.Complemento;
                enderecoPrincipal.CEP = Auxiliar.RemoverPontos(tela.EmpresaInfo.Cep).Trim();
                
                // The city is matched by accent-free, lower-case name (with apostrophes removed
                // from the search result) and the same state. No match gives null, and more than
                // one match throws from SingleOrDefault into the catch.
                Cidade cidade = CidadesDAO.Listar().SingleOrDefault(i => Auxiliar.RemoverAcentos(i.NomeCidade.ToLower()) == Auxiliar.RemoverAcentos(tela.EmpresaInfo.Municipio).Replace("'", string.Empty).ToLower() && i.Estado == tela.EmpresaInfo.UF);
                enderecoPrincipal.Cidade = cidade;

                // The address exists only in memory, flagged principal. GravarRegistro inserts it
                // once the entity has a code.
                enderecoPrincipal.isPrincipal = true;
                Entidade.Endereco = enderecoPrincipal;
                dgEnderecos.Items.Add(enderecoPrincipal);
            }
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex);
        }
    }
    #endregion
}
