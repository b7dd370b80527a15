/*
 * Lists the chart-of-account plans and opens one at a time in PlanoContaWindow. An existing row
 * opens on double click, and a new empty PlanoConta opens from the button or F2. Creating is
 * governed by Permissao.isAlterar through btnNovo.IsEnabled, and the F2 shortcut checks that same
 * state.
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
    /// Os planos de contas (PlanosContasDAO.Listar); novo ou duplo clique abrem o PlanoContaWindow.
    /// </summary>
    public partial class PlanosContasWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }

        public PlanosContasWindow(PermissaoMenu permissao)
        {
            InitializeComponent();
            Permissao = permissao;
            btnNovo.IsEnabled = Permissao.isAlterar;
        }

        /// <summary>
        /// Each call replaces the grid source with a new query result.
        /// </summary>
        public void ListarRegistros() => dgRegistros.ItemsSource = PlanosContasDAO.Listar();

        private void AbrirRegistro(PlanoConta planoConta)
        {
            // An open PlanoContaWindow is closed before the new one is shown, so only one plan is
            // edited at a time from here.
            if (Auxiliar.IsAbertoWindow<PlanoContaWindow>())
                Functions.Functions.ObterWindow<PlanoContaWindow>().Close();

            // Opens modeless; this method does not reload the list afterwards.
            new PlanoContaWindow(Permissao, planoConta).Show();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e) => ListarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgRegistros.SelectedItem is PlanoConta planoConta)
                AbrirRegistro(planoConta);
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e) => AbrirRegistro(new PlanoConta());

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F2 && btnNovo.IsEnabled)
                AbrirRegistro(new PlanoConta());
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
