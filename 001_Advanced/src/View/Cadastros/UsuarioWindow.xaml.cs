/*
 * Edits one user record: the constructor stores the caller's permission set and user and fills the
 * default cash-register combo box, and on load a nonzero user code loads the stored record while
 * code 0 clears the form for a new one. Buttons and the F2–F7 keys route to the same private
 * actions, each of which returns early when its button is disabled, so button state serves as the
 * permission gate. VerificarExclusaoLiberacao recomputes that state after every load, save,
 * exclusion and clear, and saving or excluding also refreshes any open user list window.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Cadastros
{
    public partial class UsuarioWindow : MetroWindow
    {
        /// <summary>
        /// Replaced as a whole by ExibirRegistro and LimparCampos, so anything set on the earlier
        /// instance is dropped at those points.
        /// </summary>
        Usuario Usuario { get; set; } = new Usuario();
        PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        public UsuarioWindow(PermissaoMenu permissao, Usuario usuario)
        {
            InitializeComponent();
            Usuario = usuario;
            Permissao = permissao;
            cboCaixaPadrao.ItemsSource = CaixasDAO.ListarMin();
        }
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();
            // Code 0 marks a user that has not been saved yet.
            if (Usuario.CodigoUsuario != 0)
                ExibirRegistro();
            else
                NovoRegistro();
        }
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys call the actions even when their buttons are disabled; each action checks
            // IsEnabled itself, so shortcuts obey the same permissions.
            if (e.Key == Key.Escape)
                Close();
            if (e.Key == Key.F2)
                NovoRegistro();
            if (e.Key == Key.F3)
                GravarRegistro();
            if (e.Key == Key.F4)
                ExcluirRegistro();
            if (e.Key == Key.F6)
                PermissoesRegistro();
            if (e.Key == Key.F7)
                AlterarSenha();
        }
        private void btnGravar_Click(object sender, RoutedEventArgs e) => GravarRegistro();
        private void btnExcluir_Click(object sender, RoutedEventArgs e) => ExcluirRegistro();
        private void btnPermissoes_Click(object sender, RoutedEventArgs e) => PermissoesRegistro();
        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
        private void btnNovo_Click(object sender, RoutedEventArgs e) => NovoRegistro();
        private void btnAlterarSenha_Click(object sender, RoutedEventArgs e) => AlterarSenha();
        private void cboCaixaPadrao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset to "0" first so that an empty selection, or one that is not a CaixaMin, leaves
            // 0, which ValidarCampos reports as a missing register.
            txtRegistroCaixaPadrao.Text = "0";
            if (cboCaixaPadrao.SelectedValue is not CaixaMin codigo) return;
            txtRegistroCaixaPadrao.Text = codigo.CodigoCaixa.ToString();
        }
        private void cboCaixaPadrao_LostFocus(object sender, RoutedEventArgs e)
        {
            // Lets the user type a register code: typing 5 selects the item whose CodigoCaixa is
            // 5, and if none matches, FindIndex sets the index to -1.
            int codigo = cboCaixaPadrao.Text.IsInt();
            if (codigo != 0)
            {
                List<CaixaMin> caixas = cboCaixaPadrao.Items.Cast<CaixaMin>().ToList();
                cboCaixaPadrao.SelectedIndex = caixas.FindIndex(i => i.CodigoCaixa == codigo);
            }
            // With no selection, both the visible text and the stored code are blanked, so an
            // unmatched entry is not kept.
            if (cboCaixaPadrao.SelectedIndex == -1)
                cboCaixaPadrao.Text = txtRegistroCaixaPadrao.Text = string.Empty;
        }
        private void VerificarPermissoesUsuario()
        {
            // Starts with everything enabled, then disables by rule: no save without alter
            // permission, and no password change, permissions or exclusion without the matching
            // permission or for an unsaved user.
            btnAlterarSenha.IsEnabled = btnExcluir.IsEnabled = btnPermissoes.IsEnabled = btnGravar.IsEnabled = true;
            if (leftCommands.Items.Contains(btnRegistroExcluido))
                leftCommands.Items.Remove(btnRegistroExcluido);
            if (!Permissao.isAlterar) btnGravar.IsEnabled = false;
            if (!Permissao.isAlterar || Usuario.CodigoUsuario == 0)
                btnAlterarSenha.IsEnabled = btnPermissoes.IsEnabled = false;
            if (!Permissao.isExcluir || Usuario.CodigoUsuario == 0)
                btnExcluir.IsEnabled = false;
        }
        private void PermissoesRegistro()
        {
            if (!btnPermissoes.IsEnabled) return;
            // Opens the permissions window without blocking this one.
            new UsuarioPermissoesWindow(Usuario).Show();
        }
        private void ExibirRegistro()
        {
            // Reloads the full record by code, replacing the object passed to the constructor.
            Usuario = UsuariosDAO.Recuperar(Usuario.CodigoUsuario);
            Title = $"Usuário #{Usuario.CodigoUsuario}";
            txtCodigoUsuario.Text = Usuario.CodigoUsuario.ToString();
            txtNomeUsuario.Text = Usuario.NomeUsuario;
            txtDataHoraUltimoAcesso.Text = Usuario.DataHoraUltimoAcessoStr;
            txtVersaoSistema.Text = Usuario.VersaoSistema;
            txtDataHoraUltimoAcessoMobile.Text = Usuario.DataHoraUltimoAcessoMobileStr;
            txtVersaoMobile.Text = Usuario.VersaoMobile;
            txtDataHoraUltimoPedido.Text = UsuariosDAO.RecuperarDataHoraUltimoPedido(Usuario.CodigoUsuario);
            cboCaixaPadrao.Text = Usuario.CaixaPadrao.NomeCaixa;
            txtRegistroCaixaPadrao.Text = Usuario.CaixaPadrao.CodigoCaixa.ToString();
            VerificarExclusaoLiberacao();
            // Codes 1 and 2 can never be excluded or have permissions edited, and code 1 also
            // cannot be saved or have its password changed; this runs after
            // VerificarExclusaoLiberacao so those locks are not re-enabled.
            if (Usuario.CodigoUsuario <= 2)
            {
                btnExcluir.IsEnabled = btnPermissoes.IsEnabled = false;
                if (Usuario.CodigoUsuario == 1) btnAlterarSenha.IsEnabled = btnGravar.IsEnabled = false;
            }
        }
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;
            // The button's Tag names the action: equal to Parametros.ACAO_INATIVAR it excludes,
            // and any other value releases the record.
            string acao = btnExcluir.Tag.ToString();
            bool isConfirma = Auxiliar.ExibirMensagem($"Confirma {acao.ToLower()} o registro?", Title, MessageBoxTipo.YesNo,
                imagem: MessageBoxImagem.Interrogacao);
            if (!isConfirma) return;
            if (acao == Parametros.ACAO_INATIVAR) UsuariosDAO.Excluir(Usuario);
            else UsuariosDAO.Liberar(Usuario);
            VerificarExclusaoLiberacao();
            // Refreshes the open records window listing users, if there is one.
            RegistrosWindow? registros = Application.Current.Windows.OfType<RegistrosWindow>()
                .FirstOrDefault(w => w.Tipo == typeof(Usuario));
            registros?.ListarRegistros();
        }
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            if (!btnGravar.IsEnabled) return;
            if (!ValidarCampos()) return;
            // A match under another code blocks the save; a match with this user's own code is the
            // record being edited.
            int codigo = Connection.VerificarExistenciaRegistro(UsuariosDAO.NomeTabela, "CodigoUsuario",
                new Dictionary<string, dynamic> { { "NomeUsuario", txtNomeUsuario.Text } }, false);
            if (codigo != 0 && codigo != Usuario.CodigoUsuario)
            {
                Auxiliar.ExibirMensagem("Não é possível gravar o registro pois já existe um usuário " +
                    $"com o nome informado. Código: {codigo}", Title, MessageBoxTipo.OK, imagem: MessageBoxImagem.Erro);
                return;
            }
            Usuario.NomeUsuario = txtNomeUsuario.Text;
            // A user without a password gets the encrypted lowercase user name as one; an existing
            // password is kept unchanged.
            Usuario.SenhaUsuario = string.IsNullOrWhiteSpace(Usuario.SenhaUsuario) ?
                new Criptografia().Encriptografar(Usuario.NomeUsuario.ToLower()) :
                Usuario.SenhaUsuario;
            // The register is taken from the stored code field, not from the combo text.
            Usuario.CaixaPadrao.CodigoCaixa = txtRegistroCaixaPadrao.Text.IsInt();
            if (UsuariosDAO.Gravar(Usuario))
            {
                if (Usuario.CodigoUsuario == 0)
                {
                    // After a first insert, the new code is read back from the auto-increment and
                    // the menu permissions are written for the new user.
                    Usuario.CodigoUsuario = Connection.RecuperarAutoIncrement();
                    txtCodigoUsuario.Text = Usuario.CodigoUsuario.ToString();
                    Title = $"Usuário #{Usuario.CodigoUsuario}";
                    PermissoesMenuDAO.GravarSemAlterar(Auxiliar.RecuperarMenus(), Usuario);
                }
                RegistrosWindow? registros = Application.Current.Windows.OfType<RegistrosWindow>()
                .FirstOrDefault(w => w.Tipo == typeof(Usuario));
                registros?.ListarRegistros();
                VerificarExclusaoLiberacao();
                if (isExibirMensagem) Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title,
                    MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);
            }
        }
        /// <summary>
        /// A DataHoraExclusao of DateTime.MinValue means the record is active: fields unlock, the
        /// excluded badge is removed, the button takes the exclude style and saving returns if
        /// alter permission allows. Otherwise fields lock, save and permissions are disabled, and
        /// the badge's tooltip names who excluded the record and when.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            // Runs first so the state always starts from the permission rules before the exclusion
            // state adjusts it.
            VerificarPermissoesUsuario();
            if (Usuario.DataHoraExclusao == DateTime.MinValue)
            {
                AlterarBloqueioCampos(true);
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Remove(btnRegistroExcluido);
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                if (Permissao.isAlterar) btnGravar.IsEnabled = true;
            }
            else
            {
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = btnPermissoes.IsEnabled = false;
                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Add(btnRegistroExcluido);
                btnRegistroExcluido.ToolTip =
                    $"REGISTRO EXCLUÍDO POR {Usuario.UsuarioExclusao.NomeUsuario} EM {Usuario.DataHoraExclusao}";
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            txtNomeUsuario.IsEnabled = cboCaixaPadrao.IsEnabled = isLiberado;
        }
        private bool ValidarCampos()
        {
            // Each missing field adds one bullet line, so a single message lists them all.
            string campos = string.Empty;
            bool isValidado = true;
            if (string.IsNullOrWhiteSpace(txtNomeUsuario.Text)) campos += "\n• Nome do Usuário";
            // A stored register code of 0, from no selection or an unmatched entry, counts as
            // missing.
            if (txtRegistroCaixaPadrao.Text.IsInt() == 0) campos += "\n• Caixa Padrão";
            if (!string.IsNullOrWhiteSpace(campos))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + campos, Title,
                    MessageBoxTipo.OK, imagem: MessageBoxImagem.Erro);
                isValidado = false;
            }
            return isValidado;
        }
        private void LimparCampos()
        {
            // The register combo and its stored code are not cleared here, so they carry over into
            // the new record.
            Title = "Novo Usuário";
            txtCodigoUsuario.Text = txtNomeUsuario.Text = txtDataHoraUltimoAcesso.Text =
            txtDataHoraUltimoAcessoMobile.Text = txtVersaoMobile.Text =
            txtVersaoSistema.Text = txtDataHoraUltimoPedido.Text = string.Empty;
            // The fresh user has code 0, so the rerun below disables password, permissions and
            // exclusion.
            Usuario = new();
            VerificarExclusaoLiberacao();
        }
        private void NovoRegistro()
        {
            LimparCampos();
            txtNomeUsuario.Focus();
        }
        private void AlterarSenha()
        {
            if (!btnAlterarSenha.IsEnabled) return;
            // Any open password window is closed before a new one opens for this user, so only one
            // is open at a time.
            if (Auxiliar.IsAbertoWindow<AlterarSenhaWindow>())
                Functions.Functions.ObterWindow<AlterarSenhaWindow>().Close();
            new AlterarSenhaWindow(Usuario).Show();
        }
    }
}
