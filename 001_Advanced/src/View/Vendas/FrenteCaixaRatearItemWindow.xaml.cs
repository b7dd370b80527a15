/*
 * Lets the user split one order item's value among several people, shown in two labels. The window
 * receives the Item in its constructor and fills the labels when it loads. Keys or buttons then
 * step the people count between 1 and 99, and each step recomputes the per-person value from
 * Item.Subtotal. Confirming writes the count and the per-person value back into the same Item,
 * marks it and closes. Escape or the close button closes without changing the Item.
 */
using static Advanced.Domain.Entities.Vendas.Pedido;
using Advanced.Functions;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Lógica interna para FrenteCaixaRatearItemWindow.xaml
    /// </summary>
    public partial class FrenteCaixaRatearItemWindow : MetroWindow
    {
        /// <summary>
        /// The caller holds this same instance, so it reads the values that Confirmar writes here
        /// after the window closes.
        /// </summary>
        public Item Item { get; set; }
      
        public FrenteCaixaRatearItemWindow(Item item)
        {
            InitializeComponent();
            Item = item;
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                lblQuantidadePessoas.Content = Item.QuantidadePessoas;
                // If a per-person value was already confirmed (SubTotalFinalizacao above zero),
                // that value is shown again; otherwise the full Subtotal is shown.
                lblValorPessoa.Content = (Item.SubTotalFinalizacao > 0 ? Item.SubTotalFinalizacao : Item.Subtotal).ToString("C");
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
             else if (e.Key == Key.OemPlus || e.Key == Key.Add || e.Key == Key.Insert)
            {
                // The plus key, numpad Add and Insert raise the count; the minus key, numpad
                // Subtract and Delete lower it.
                AumentarQuantidadePessoas();
            }
            else if (e.Key == Key.OemMinus || e.Key == Key.Subtract || e.Key == Key.Delete)
            {
                DiminuirQuantidadePessoas();
            }
            else if (e.Key == Key.Enter)
            {
                Confirmar();
            }
        }
        private void btnDiminiuirQuantidade_Click(object sender, RoutedEventArgs e)
        {
            DiminuirQuantidadePessoas();
        }

        private void btnAumentarQuantidade_Click(object sender, RoutedEventArgs e)
        {
            AumentarQuantidadePessoas();
        }
        private void AumentarQuantidadePessoas()
        {
            try
            {
                // The count is capped at 99; at that value the step is ignored and the value label
                // stays as it is.
                if (Auxiliar.IsDecimal(lblQuantidadePessoas.Content.ToString()) == 99)
                {
                    return;
                }

                decimal value = Auxiliar.IsDecimal(lblQuantidadePessoas.Content.ToString());
                value++;
                lblQuantidadePessoas.Content = value.ToString();
                AtualizarValorPessoas();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }
        private void DiminuirQuantidadePessoas()
        {
            try
            {
                // The count stops at 1, which also keeps the divisor in AtualizarValorPessoas
                // above zero.
                if(Auxiliar.IsDecimal(lblQuantidadePessoas.Content.ToString()) == 1)
                {
                    return;
                }

                decimal value = Auxiliar.IsDecimal(lblQuantidadePessoas.Content.ToString());
                value--;
                lblQuantidadePessoas.Content = value.ToString();

                AtualizarValorPessoas();

            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }
        private void AtualizarValorPessoas()
        {
            try
            {
                // Always divides the full Subtotal, not an earlier SubTotalFinalizacao; for
                // example, a Subtotal of 90 split among 3 people gives 30 each.
                decimal valorPessoa = Item.Subtotal / Auxiliar.IsInt(lblQuantidadePessoas.Content.ToString());
                lblValorPessoa.Content = valorPessoa.ToString("C");
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }
        private void btnConfirmar_Click(object sender, RoutedEventArgs e)
        {
           Confirmar();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Confirmar()
        {
            Item.IsMarcado = true;
            Item.QuantidadePessoas = Auxiliar.IsInt(lblQuantidadePessoas.Content.ToString());
            // The per-person value is read back from the currency-formatted label text, so the
            // stored value is the one the user saw.
            Item.SubTotalFinalizacao = Auxiliar.IsDecimal(lblValorPessoa.Content.ToString());
            Close();
        }
        
    }
}
