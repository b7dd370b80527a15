/*
 * Lists the cash register history and opens the selected entry in ControleCaixaWindow, passing on
 * the permission this window received. The list is loaded on Loaded, on F5 and by the refresh
 * button, and all three go through ListarRegistros.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository.Financeiro;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Financeiro
{
    /// <summary>
    /// Os caixas abertos e fechados (CaixasDAO.ListarHistoricos); o duplo clique abre o controle do caixa escolhido.
    /// </summary>
    public partial class HistoricoCaixasWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }

        public HistoricoCaixasWindow(PermissaoMenu permissao)
        {
            InitializeComponent();
            Permissao = permissao;
        }

        /// <summary>
        /// Each call replaces the grid source with a new query result, so the list shows the
        /// current database state.
        /// </summary>
        public void ListarRegistros() => dgRegistros.ItemsSource = CaixasDAO.ListarHistoricos();

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e) => ListarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgRegistros.SelectedItem is not Caixa.Historico historico)
                return;

            // An open ControleCaixaWindow is closed first, so opening from here never leaves two
            // of them showing different cash registers.
            if (Auxiliar.IsAbertoWindow<ControleCaixaWindow>())
                Functions.Functions.ObterWindow<ControleCaixaWindow>().Close();

            new ControleCaixaWindow(Permissao, historico).Show();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F5)
                ListarRegistros();
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e) => ListarRegistros();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
