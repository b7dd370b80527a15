/*
 * Dialog that edits a finalization discount either as an amount or as a percentage of ValorTotal,
 * keeping the two boxes in step when either loses focus. Gravar takes the amount box into
 * ValorDesconto and sets DialogResult to true; the caller reads ValorDesconto after the dialog
 * closes.
 */
using System.Windows;
using System.Windows.Input;
using Advanced.Functions;
using MahApps.Metro.Controls;

namespace Advanced.View.Vendas;

/// <summary>
/// Desconto da finalização: valor ou porcentagem sobre o total dos itens (aberta por PedidoFinalizacaoWindow).
/// </summary>
public partial class PedidoFinalizacaoDescontoWindow : MetroWindow
{
    private decimal ValorTotal { get; set; }

    public decimal ValorDesconto { get; set; }

    public PedidoFinalizacaoDescontoWindow(decimal valorTotal, decimal valorDesconto)
    {
        InitializeComponent();
        ValorTotal = valorTotal;
        ValorDesconto = valorDesconto;
        lblTotal.Content = $"Desconto sobre {ValorTotal:C}";
        txtValorDesconto.Text = valorDesconto.ToString("N2");
        // Called directly with nulls to fill the percentage box from the starting amount.
        txtValorDesconto_LostFocus(null, null);
        txtValorDesconto.Focus();
        txtValorDesconto.SelectAll();
    }

    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
        else if (e.Key == Key.F3 || e.Key == Key.Return)
            Gravar();
    }

    private void btnGravar_Click(object sender, RoutedEventArgs e) => Gravar();

    private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

    private void txtValorDesconto_LostFocus(object sender, RoutedEventArgs e)
    {
        txtValorDesconto.Text = Auxiliar.IsDecimal(txtValorDesconto.Text).ToString("N2");
        // A zero total gives 0% instead of dividing by zero. Example: total 80.00 with discount
        // 10.00 gives 10 / 80 * 100 = 12.500.
        txtPorcentagemDesconto.Text = (ValorTotal == 0 ? 0 : Auxiliar.IsDecimal(txtValorDesconto.Text) / ValorTotal * 100m).ToString("N3");
    }

    private void txtPorcentagemDesconto_LostFocus(object sender, RoutedEventArgs e)
    {
        txtPorcentagemDesconto.Text = Auxiliar.IsDecimal(txtPorcentagemDesconto.Text).ToString("N3");
        // Example: 10.000% of a total of 80.00 gives 8.00.
        txtValorDesconto.Text = (Auxiliar.IsDecimal(txtPorcentagemDesconto.Text) / 100m * ValorTotal).ToString("N2");
    }

    private void Gravar()
    {
        // When Enter or F3 is pressed inside the percentage box, its LostFocus has not fired yet,
        // so it is applied here first or the amount would miss the typed percentage.
        if (txtPorcentagemDesconto.IsKeyboardFocusWithin)
            txtPorcentagemDesconto_LostFocus(null, null);
        ValorDesconto = Auxiliar.IsDecimal(txtValorDesconto.Text);
        DialogResult = true;
    }
}
