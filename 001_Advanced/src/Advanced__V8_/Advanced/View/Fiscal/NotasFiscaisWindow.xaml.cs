using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    /// <summary>
    /// As notas fiscais emitidas no período (NotasFiscaisDAO.ListarPorPeriodo); o duplo clique abre a nota.
    /// </summary>
    public partial class NotasFiscaisWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }

        public NotasFiscaisWindow(PermissaoMenu permissao)
        {
            InitializeComponent();
            Permissao = permissao;
            dtpDataInicial.SelectedDate = dtpDataFinal.SelectedDate = DateTime.Today;
        }

        public void ListarRegistros() =>
            dgRegistros.ItemsSource = NotasFiscaisDAO.ListarPorPeriodo(dtpDataInicial.SelectedDate ?? DateTime.Today, dtpDataFinal.SelectedDate ?? DateTime.Today, true);

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e) => ListarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgRegistros.SelectedItem is not NotaFiscal notaFiscal)
                return;

            if (Auxiliar.IsAbertoWindow<NotaFiscalWindow>())
                Functions.Functions.ObterWindow<NotaFiscalWindow>().Close();

            new NotaFiscalWindow(Permissao, notaFiscal).Show();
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
