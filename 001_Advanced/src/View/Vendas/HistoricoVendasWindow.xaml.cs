/*
 * Lists the sales (Saida) between two dates, both starting at today, and shows their summed
 * ValorTotal. Load, the Pesquisar button and F5 all rerun ListarRegistros. Double-clicking a row
 * closes any SaidaWindow already open and opens a new one for that sale.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Estoque;
using Advanced.Functions;
using Advanced.Repository.Estoque;
using Advanced.View.Estoque;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// As vendas (saídas) do período (SaidasDAO.ListarPorPeriodo); o duplo clique abre a saída.
    /// </summary>
    public partial class HistoricoVendasWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }

        public HistoricoVendasWindow(PermissaoMenu permissao)
        {
            InitializeComponent();
            Permissao = permissao;
            dtpDataInicial.SelectedDate = dtpDataFinal.SelectedDate = DateTime.Today;
        }

        public void ListarRegistros()
        {
            // A cleared date picker falls back to today; the third argument is passed as 0.
            var saidas = SaidasDAO.ListarPorPeriodo(dtpDataInicial.SelectedDate ?? DateTime.Today, dtpDataFinal.SelectedDate ?? DateTime.Today, 0);
            dgRegistros.ItemsSource = saidas;
            // The sum is formatted with the current culture's currency format; an empty list shows
            // zero.
            lblValorTotal.Content = $"Valor Total: {saidas.Sum(s => s.ValorTotal):C}";
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e) => ListarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgRegistros.SelectedItem is not Saida saida)
                return;

            // Only one SaidaWindow stays open at a time.
            if (Auxiliar.IsAbertoWindow<SaidaWindow>())
                Functions.Functions.ObterWindow<SaidaWindow>().Close();

            // Only CodigoSaida is copied from the row into a new Saida before opening.
            new SaidaWindow(Permissao, new Saida { CodigoSaida = saida.CodigoSaida }).Show();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F5)
                ListarRegistros();
        }

        private void btnPesquisar_Click(object sender, RoutedEventArgs e) => ListarRegistros();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
