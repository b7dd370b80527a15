/*
 * Dialog that captures the amount paid with one payment method. The constructor pre-fills the
 * amount and dims an open PedidoFinalizacaoWindow. It keeps the customer-name fields only for
 * Delivery orders, or for Balcao orders when isUtilizarAbatimentoDelivery is on. The user can type
 * the amount or build it by clicking coin and note images. Confirming through F3, Enter or
 * btnConfirmar parses the text into Valor, copies the name into NomeCliente and closes. Escape and
 * btnFechar close without touching either property.
 */
using System.Windows;
using System.Windows.Input;
using Advanced.Domain.Entities.Enums.Vendas;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Functions;
using MahApps.Metro.Controls;

namespace Advanced.View.Vendas;

public partial class PedidoFinalizacaoPagamentoWindow : MetroWindow
{
    /// <summary>
    /// Set only by AdicionarPagamento (the parsed amount) or reset to zero by LimparDados;
    /// otherwise it keeps whatever value it had.
    /// </summary>
    public decimal Valor { get; set; }

    private TipoFinalizacao TipoFinalizacao { get; set; }

    private int CodigoPedido { get; set; }

    /// <summary>
    /// Makes the first coin or note click replace the pre-filled amount instead of adding to it;
    /// LimparDados does not reset it.
    /// </summary>
    private bool IsPrimeiraVez { get; set; } = true;

    public string NomeCliente { get; set; } = string.Empty;

    public PedidoFinalizacaoPagamentoWindow(string nomeFormaPagamento, decimal valor, TipoFinalizacao tipoFinalizacao, int codigoPedido)
    {
        InitializeComponent();
        base.Title = "Pagamento " + nomeFormaPagamento;
        TipoFinalizacao = tipoFinalizacao;
        CodigoPedido = codigoPedido;
        txtValorPagamento.Text = valor.ToString("N");
        // Dims the finalization window behind this one; nothing in this class restores its
        // opacity.
        if (Auxiliar.IsAbertoWindow<PedidoFinalizacaoWindow>())
        {
            Functions.Functions.ObterWindow<PedidoFinalizacaoWindow>().Opacity = 0.5;
        }

        // Selecting the pre-filled text lets typing overwrite it directly.
        txtValorPagamento.Focus();
        txtValorPagamento.SelectAll();
        // && binds tighter than ||, so the name fields go away for any type other than Delivery
        // and Balcao, and for Balcao when the flag is off. Delivery always keeps them.
        if (tipoFinalizacao != TipoFinalizacao.Delivery && tipoFinalizacao != TipoFinalizacao.Balcao || (tipoFinalizacao == TipoFinalizacao.Balcao && !Configuracao.isUtilizarAbatimentoDelivery))
        {
            txtValorPagamento.HorizontalAlignment = (lblValorPagamento.HorizontalAlignment = HorizontalAlignment.Center);
            // The removed text box is still read by LimparDados and AdicionarPagamento, so
            // NomeCliente then comes from its Text, which nothing here fills.
            dpLabel.Children.Remove(lblNomeCliente);
            dpTextBox.Children.Remove(txtNomeCliente);
        }
    }

    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
        else if (e.Key == Key.F2)
        {
            LimparDados();
        }
        else if (e.Key == Key.F3)
        {
            AdicionarPagamento();
        }
        else if (e.Key == Key.F4 && txtNomeCliente.Visibility == Visibility.Visible)
        {
            txtNomeCliente.Focus();
        }
    }

    private void btnLimpar_Click(object sender, RoutedEventArgs e)
    {
        LimparDados();
    }

    private void btnConfirmar_Click(object sender, RoutedEventArgs e)
    {
        AdicionarPagamento();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void txtValorPagamento_LostFocus(object sender, RoutedEventArgs e)
    {
        // Rewrites whatever was typed as the decimal IsDecimal returns, in "N" format.
        txtValorPagamento.Text = Auxiliar.IsDecimal(txtValorPagamento.Text).ToString("N");
    }

    /// <summary>
    /// Each image handler adds its fixed amount, from 0.05 up to 100, through AumentarValor.
    /// </summary>
    private void img5c_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(0.05m);
    }

    private void img10c_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(0.1m);
    }

    private void img25c_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(0.25m);
    }

    private void img50c_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(0.5m);
    }

    private void img1r_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(1m);
    }

    private void img2r_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(2m);
    }

    private void img5r_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(5m);
    }

    private void img10r_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(10m);
    }

    private void img20r_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(20m);
    }

    private void img50r_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(50m);
    }

    private void img100r_MouseUp(object sender, MouseButtonEventArgs e)
    {
        AumentarValor(100m);
    }

    private void txtValorPagamento_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            AdicionarPagamento();
        }
    }

    private void LimparDados()
    {
        Valor = 0m;
        txtValorPagamento.Text = (txtNomeCliente.Text = string.Empty);
        txtValorPagamento.Focus();
    }

    private void AdicionarPagamento()
    {
        // Parses the text itself rather than relying on the LostFocus reformat having run.
        Valor = Auxiliar.IsDecimal(txtValorPagamento.Text);
        NomeCliente = txtNomeCliente.Text;
        Close();
    }

    private void AumentarValor(decimal valor)
    {
        // Example: pre-filled 35.00, a click on the 10 image clears the box first, giving 0 + 10 =
        // 10.00. A later click on the 5 image gives 15.00.
        if (IsPrimeiraVez)
        {
            IsPrimeiraVez = false;
            txtValorPagamento.Text = string.Empty;
        }
        decimal value = Auxiliar.IsDecimal(txtValorPagamento.Text);
        txtValorPagamento.Text = (value + valor).ToString("N");
    }
}
