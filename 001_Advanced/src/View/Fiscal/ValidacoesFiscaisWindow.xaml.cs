/*
 * Shows fiscal validation records from ValidacoesFiscaisDAO.Listar in a grid and reloads them when
 * the window loads, on F5 or with the refresh button. Double-clicking a "Mercadorias" row opens
 * that record in a MercadoriaWindow, while a "Configurações" row only shows an information
 * message. Escape or the close button closes the window.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Fiscal;
using Advanced.View.Cadastros;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Linq;

namespace Advanced.View.Fiscal
{
    /// <summary>
    /// Interaction logic for ValidacoesFiscaisWindow.xaml
    /// </summary>
    public partial class ValidacoesFiscaisWindow : MetroWindow
    {
        #region Construtores

        public ValidacoesFiscaisWindow()
        {

            InitializeComponent();
        }

        #endregion

        #region Eventos

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CarregarInformacoes();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
            else if (e.Key.Equals(Key.F5))
            {
                CarregarInformacoes();
            }
        }
        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            CarregarInformacoes();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void dgValidacoes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The cast gives null when nothing is selected or the item is not a ValidacaoFiscal,
            // and the method then returns without doing anything.
            ValidacaoFiscal? registroSelecionado = dgValidacoes.SelectedItem as ValidacaoFiscal;

            if (registroSelecionado == null)
            {
                return;
            }

            // Tipo is compared exactly, so any row type other than these two is ignored.
            if (registroSelecionado.Tipo.Equals("Mercadorias"))
            {
                // An already open MercadoriaWindow is closed first, so only one is shown at a
                // time.
                if (Auxiliar.IsAbertoWindow<MercadoriaWindow>())
                {
                    Functions.Functions.ObterWindow<MercadoriaWindow>().Close();
                }
                // The form gets the Cadastros "Mercadorias" menu permission (null if none matches)
                // and the record loaded by its Registro value as a string.
                var formMercadorias = new MercadoriaWindow(Parametros.PermissoesMenu.FirstOrDefault(w => w.NomeModulo.Equals(enumModulo.Cadastros) && w.NomeMenu.Equals("Mercadorias")),
                    MercadoriasDAO.Recuperar(registroSelecionado.Registro.ToString()));
                formMercadorias.Show();
            }
            else if (registroSelecionado.Tipo.Equals("Configurações"))
            {
                Auxiliar.ExibirMensagem("Para alterar registros de configurações, entre em contato com nosso suporte técnico.", "Validações Fiscais",
                   MessageBoxTipo.OK, MessageBoxImagem.Informacao);
            }
        }

        #endregion
        private void CarregarInformacoes()
        {
            // Each call sets the grid's source to a newly listed result, and every reload path in
            // this window goes through here.
            this.dgValidacoes.ItemsSource = ValidacoesFiscaisDAO.Listar();
        }
    }
}
