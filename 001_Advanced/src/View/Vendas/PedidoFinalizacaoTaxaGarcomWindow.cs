/*
 * Dialog for editing the waiter fee either as a percentage of ValorTotal or as an absolute amount.
 * The two text boxes stay consistent: when one loses focus, it is normalized and the other is
 * recomputed from it. On load, the incoming percentage seeds the amount. Gravar stores both values
 * and sets DialogResult to true. Escape and btnFechar close without setting it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Functions;
using MahApps.Metro.Controls;

namespace Advanced.View.Vendas;

public partial class PedidoFinalizacaoTaxaGarcomWindow : MetroWindow
{
    /// <summary>
    /// The base for both conversions. If it is zero, the amount-to-percentage division throws
    /// DivideByZeroException, which goes to RecuperarErro.
    /// </summary>
    private decimal ValorTotal { get; set; }

    /// <summary>
    /// The percentage, received in the constructor and overwritten by Gravar.
    /// </summary>
    public decimal TaxaGarcom { get; set; }

    public decimal ValorTaxaGarcom { get; set; }

    public PedidoFinalizacaoTaxaGarcomWindow(decimal valorTotal, decimal taxaGarcom)
    {
        InitializeComponent();
        ValorTotal = valorTotal;
        TaxaGarcom = taxaGarcom;
        if (Auxiliar.IsAbertoWindow<PedidoFinalizacaoWindow>())
        {
            Functions.Functions.ObterWindow<PedidoFinalizacaoWindow>().Opacity = 0.5;
        }

        txtValorTaxaGarcom.Focus();
    }

    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            txtPorcentagemTaxaGarcom.Text = TaxaGarcom.ToString("N3");
            // Called with nulls only to compute the amount from the seeded percentage; the handler
            // ignores its arguments.
            txtPorcentagemTaxaGarcom_LostFocus(null, null);
            lblTaxaGarcom.Content = $"Taxa do garçom aplicada sobre {ValorTotal:C} (valor total sem couvert artístico)";
        }
        catch (Exception exception)
        {
            Auxiliar.RecuperarErro(exception, true);
        }
    }

    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
        else if (e.Key == Key.F3)
        {
            Gravar();
        }
    }

    private void btnGravar_Click(object sender, RoutedEventArgs e)
    {
        Gravar();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void txtValorTaxaGarcomLostFocus(object sender, RoutedEventArgs e)
    {
        try
        {
            txtValorTaxaGarcom.Text = Auxiliar.IsDecimal(txtValorTaxaGarcom.Text).ToString("N2");
            // Example: ValorTotal 200 and amount 20 give 20 / 200 * 100 = 10.000.
            txtPorcentagemTaxaGarcom.Text = (Auxiliar.IsDecimal(txtValorTaxaGarcom.Text) / ValorTotal * 100m).ToString("N3");
        }
        catch (Exception exception)
        {
            Auxiliar.RecuperarErro(exception, true);
        }
    }

    private void txtPorcentagemTaxaGarcom_LostFocus(object sender, RoutedEventArgs e)
    {
        try
        {
            txtPorcentagemTaxaGarcom.Text = Auxiliar.IsDecimal(txtPorcentagemTaxaGarcom.Text).ToString("N3");
            // Example: 10 percent of 200 gives 10 / 100 * 200 = 20.00.
            txtValorTaxaGarcom.Text = (Auxiliar.IsDecimal(txtPorcentagemTaxaGarcom.Text) / 100m * ValorTotal).ToString("N2");
        }
        catch (Exception exception)
        {
            Auxiliar.RecuperarErro(exception, true);
        }
    }

    private void Gravar()
    {
        // Reads both boxes as currently displayed, so a value typed without losing focus is taken
        // without recomputing the other box.
        TaxaGarcom = Auxiliar.IsDecimal(txtPorcentagemTaxaGarcom.Text);
        ValorTaxaGarcom = Auxiliar.IsDecimal(txtValorTaxaGarcom.Text);
        DialogResult = true;
    }
}
