/*
 * Dialog for the artistic cover charge. The price per person comes from the first existing cover
 * item, or from the configured value when there is none. The quantity is the items' summed
 * quantities, or 1 when there are none. Every text change recomputes Quantidade and
 * TotalCouvertArtistico, and the caller reads them once the dialog returns true through F3, Enter
 * or the Save button.
 */
using System.Windows;
using System.Windows.Input;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using MahApps.Metro.Controls;
using static Advanced.Domain.Entities.Parametros;

namespace Advanced.View.Vendas;

/// <summary>
/// Couvert artístico da finalização: quantidade de pessoas x valor do couvert, ou abater o couvert (aberta por PedidoFinalizacaoWindow).
/// </summary>
public partial class PedidoFinalizacaoCouvertWindow : MetroWindow
{
    private decimal ValorCouvert { get; set; }

    public int Quantidade { get; set; }

    public decimal TotalCouvertArtistico { get; set; }

    public PedidoFinalizacaoCouvertWindow(List<Pedido.Item> itensCouvert)
    {
        InitializeComponent();
        // Only the first item's price is used. For example, three items at 10.00 with quantities
        // 1, 2 and 1 give ValorCouvert 10.00 and Quantidade 4.
        ValorCouvert = itensCouvert.Count > 0 ? itensCouvert[0].Preco : Configuracao.CouvertArtistico;
        Quantidade = itensCouvert.Count > 0 ? (int)itensCouvert.Sum(i => i.Quantidade) : 1;
        lblValorCouvert.Content = $"Couvert artístico por pessoa: {ValorCouvert:C}";
        // Setting Text here raises TextChanged, wired up by InitializeComponent, so the total is
        // computed before the user types anything.
        txtQuantidade.Text = Quantidade.ToString();
        txtQuantidade.Focus();
        txtQuantidade.SelectAll();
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

    private void txtQuantidade_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        Quantidade = Auxiliar.IsInt(txtQuantidade.Text);
        // For example, "4" at 10.00 gives a total of 40.00.
        TotalCouvertArtistico = Quantidade * ValorCouvert;
        lblTotalCouvert.Content = $"Total: {TotalCouvertArtistico:C}";
    }

    private void Gravar()
    {
        // Setting DialogResult closes the dialog; the caller reads the values last computed in
        // TextChanged.
        DialogResult = true;
    }
}
