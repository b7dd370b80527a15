/*
 * Asks for confirmation by having someone choose a user from the given list and type that user's
 * password. On a match, the chosen user's code is left in CodigoUsuario for the caller.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View
{
    /// <summary>
    /// Lógica interna para PermissaoWindow.xam
    /// </summary>
    public partial class PermissaoWindow
    {
        /// <summary>
        /// Keeps its earlier value, 0 unless set from outside, when the window closes through
        /// Escape, through the close button or with no user chosen.
        /// </summary>
        public int CodigoUsuario { get; set; }

        public PermissaoWindow(string mensagem, List<Usuario> listaUsuarios)
        {
            InitializeComponent();

            lblMensagem.Text = mensagem;
            cboUsuario.ItemsSource = listaUsuarios;

            // When there is only one candidate it is preselected, so only the password has to be
            // typed.
            if (listaUsuarios.Count.Equals(1))
            {
                cboUsuario.SelectedIndex = 0;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }

        private void btnEntrar_Click(object sender, RoutedEventArgs e)
        {
            if (cboUsuario.SelectedValue is Usuario usuario)
            {
                // The stored password is decrypted and compared exactly with the typed one. A
                // mismatch shows a message and leaves the window open for another try.
                if (!pwdSenha.Password.Equals(new Criptografia().Descriptografar(usuario.SenhaUsuario)))
                {
                    $"A senha informada não corresponde com o usuário '{usuario.NomeUsuario}'.".ExibirMensagem(Title);
                    return;
                }

                CodigoUsuario = usuario.CodigoUsuario;
            }

            // Also reached when no user is selected, which closes the window without setting
            // CodigoUsuario.
            Close();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
