/*
 * Changes a user's stored password through a WPF dialog: it checks the current password against
 * the decrypted stored one, requires the new password to be typed twice identically, encrypts it
 * and saves through UsuariosDAO, then closes. When the signed-in user in Parametros differs from
 * the edited one, the current-password box is prefilled and disabled.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View;

public partial class AlterarSenhaWindow : Window
{
    #region variaveis
    private Usuario Usuario { get; set; } = new Usuario();
    #endregion

    #region construtor
    public AlterarSenhaWindow(Usuario usuario)
    {
        InitializeComponent();
        Usuario = usuario;
        pswSenhaAtual.Focus();

        if (Parametros.Usuario.CodigoUsuario != Usuario.CodigoUsuario)//Se alterar a senha de outro usuario
        {
            pswSenhaAtual.IsEnabled = false;
            pswSenhaAtual.Password = new Criptografia().Descriptografar(Usuario.SenhaUsuario);
            pswNovaSenha.Focus();
        }
    }
    #endregion

    #region eventos

    private void btnAlterarSenha_Click(object sender, RoutedEventArgs e)
    {
        if (new Criptografia().Descriptografar(Usuario.SenhaUsuario) != pswSenhaAtual.Password)
        {
            Auxiliar.ExibirMensagem("A senha atual não confere.",Title,MessageBoxTipo.OK,MessageBoxImagem.Erro);
            return;
        }

        if (pswNovaSenha.Password != pswConfirmacaoNovaSenha.Password)
        {
            Auxiliar.ExibirMensagem("As novas senhas não conferem.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
            return;
        }

        // The encrypted value is set on Usuario before Gravar, so it stays set even when Gravar
        // returns false.
        Usuario.SenhaUsuario = new Criptografia().Encriptografar(pswNovaSenha.Password);
        
        // On false the window stays open and shows no message of its own.
        if (!UsuariosDAO.Gravar(Usuario, true))
        {
            return;
        }

        Auxiliar.ExibirMensagem("Senha alterada com sucesso.",Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
        Close();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Escape closes without saving, as btnFechar does.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }

    #endregion
}
