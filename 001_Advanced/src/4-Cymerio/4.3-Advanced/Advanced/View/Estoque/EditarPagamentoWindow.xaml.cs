using System.Windows;
using System.Windows.Input;
using Advanced.Repository.Estoque;
using MahApps.Metro.Controls;

namespace Advanced.View.Estoque;

/// <summary>
/// Pagamentos de uma saída (aberta pelo botão Editar de SaidaWindow). Lista as formas de pagamento gravadas da saída.
/// </summary>
public partial class EditarPagamentoWindow : MetroWindow
{
    private int CodigoSaida { get; set; }

    public EditarPagamentoWindow(int codigoSaida)
    {
        InitializeComponent();
        CodigoSaida = codigoSaida;
    }

    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        dgPagamentos.ItemsSource = SaidasDAO.ListarPagamentosPorSaida(CodigoSaida);
    }

    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
}
