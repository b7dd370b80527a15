/*
 * Lists the accounts of one ContaMin.Tipo in a grid, loading them on Loaded and again whenever
 * another window calls the public ListarRegistros. A new account (button, or F2 when allowed) and
 * a double-click on a row both go through AbrirRegistro, which keeps at most one ContaWindow open
 * at a time.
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
    /// As contas a pagar ou a receber (ContasDAO.Listar); novo ou duplo clique abrem o ContaWindow.
    /// </summary>
    public partial class ContasWindow : MetroWindow
    {
        public ContaMin.Tipo TipoConta { get; }
        private PermissaoMenu Permissao { get; }

        public ContasWindow(PermissaoMenu permissao, ContaMin.Tipo tipoConta)
        {
            InitializeComponent();
            Permissao = permissao;
            TipoConta = tipoConta;
            // The enum member's name is appended to the title set in XAML.
            Title += tipoConta.ToString();
            // The New button follows the alter permission, and the F2 handler checks this same
            // IsEnabled, so the permission holds for the keyboard too.
            btnNovo.IsEnabled = Permissao.isAlterar;
        }

        /// <summary>
        /// The enum is passed as its int value, so its numbering must match what ContasDAO.Listar
        /// expects.
        /// </summary>
        public void ListarRegistros() => dgRegistros.ItemsSource = ContasDAO.Listar((int)TipoConta);

        private void AbrirRegistro(Conta conta)
        {
            // Any ContaWindow already open is closed before the new one is shown, so a second
            // account never opens alongside the first.
            if (Auxiliar.IsAbertoWindow<ContaWindow>())
                Functions.Functions.ObterWindow<ContaWindow>().Close();

            new ContaWindow(Permissao, TipoConta, conta).Show();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e) => ListarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a selected Conta opens; a double-click with no selection, or with another item
            // type selected, does nothing.
            if (dgRegistros.SelectedItem is Conta conta)
                AbrirRegistro(conta);
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e) => AbrirRegistro(new Conta());

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F2 && btnNovo.IsEnabled)
                AbrirRegistro(new Conta());
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
