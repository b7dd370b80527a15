/*
 * Spreads one amount across every item of an invoice, as freight, insurance, discount or other
 * charges depending on the tipoRateio given to the constructor. The user enters either a
 * percentage of the invoice total or an amount, and each field's LostFocus handler fills in the
 * other. Ratear loads the invoice's items, splits the amount, recomputes each item's subtotal and
 * saves each item. It sets the matching total on the public NotaFiscal and reports success through
 * DialogResult.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    /// <summary>
    /// IMPLEMENTAÇÃO Rateio para Nota Fiscal
    /// </summary>
    public partial class NotaFiscalRateioWindow : Window
    {
        #region Propriedades

        /// <summary>
        /// Informa a nota fiscal
        /// </summary>
        public NotaFiscal NotaFiscal { get; set; } = new NotaFiscal();

        /// <summary>
        /// Informa o tipo de rateio
        /// </summary>
        private int TipoRateio { get; set; }

        #endregion

        #region Construtor

        /// <summary>
        /// IMPLEMENTAÇÃO Rateio para Nota Fiscal
        /// </summary>
        public NotaFiscalRateioWindow(NotaFiscal notaFiscal, int tipoRateio)
        {
            InitializeComponent();

            NotaFiscal = notaFiscal;

            TipoRateio = tipoRateio;

            // The total is shown once, from the invoice passed in. Both conversions in the
            // LostFocus handlers use it.
            txtValorTotalNota.Text = NotaFiscal.ValorTotal.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Eventos das teclas de atalho
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// Eventos do botão Ratear
        /// </summary>
        private void btnRatear_Click(object sender, RoutedEventArgs e)
        {
            Ratear();
        }

        /// <summary>
        /// Eventos do botão Fechar
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Eventos do campo txtPorcentagem
        /// </summary>
        private void txtPorcentagem_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPorcentagem.Text = txtPorcentagem.Text.IsDecimal().ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));

            // Only percentages strictly between 0 and 100 are converted. With a total of 200, 10
            // gives 20,00. Exactly 100 or any value out of range resets the percentage to 0,00 and
            // leaves the amount as it was.
            if (txtPorcentagem.Text.IsDecimal() > decimal.Zero && txtPorcentagem.Text.IsDecimal() < 100)
            {
                txtValor.Text = ((NotaFiscal.ValorTotal * (txtPorcentagem.Text.IsDecimal() / 100)).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR")));
            }
            else
            {
                txtPorcentagem.Text = "0,00";
            }
        }

        /// <summary>
        /// Eventos do campo txtValor
        /// </summary>
        private void txtValor_LostFocus(object sender, RoutedEventArgs e)
        {
            txtValor.Text = txtValor.Text.IsDecimal().ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));

            // Amounts above zero and up to the total are accepted, which also keeps the division
            // away from a zero total. With a total of 200, an amount of 50 gives 25,00%.
            if (txtValor.Text.IsDecimal() > decimal.Zero && txtValor.Text.IsDecimal() <= NotaFiscal.ValorTotal)
            {
                txtPorcentagem.Text = (((txtValor.Text.IsDecimal() / NotaFiscal.ValorTotal) * 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR")));
            }
            else
            {
                txtValor.Text = "0,00";
            }
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Método para realizar o Rateio
        /// </summary>
        private void Ratear()
        {
            try
            {
                // Only negative amounts are rejected. An amount of zero runs the loop and writes 0
                // into the chosen field of every item.
                if (txtValor.Text.IsDecimal() < decimal.Zero)
                {
                    Auxiliar.ExibirMensagem("O valor para rateio não foi informado corretamente.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0);

                    return;
                }

                List<NotaFiscal.Item> itens = Repository.Fiscal.NotasFiscaisDAO.ListarItensPorNotaFiscal(NotaFiscal.CodigoNotaFiscal);

                int cont = 0;

                decimal soma = 0;

                foreach (NotaFiscal.Item item in itens)
                {
                    decimal rateio = 0;

                    if (txtValor.Text.IsDecimal() > 0)
                    {
                        // Every item except the last gets the amount divided by the item count,
                        // formatted to two decimals and converted back. The last item gets the
                        // remainder, so the parts add up to the amount exactly. Example: 100 over
                        // 3 items gives 33,33, 33,33 and 34,34 − 1,00 = 33,34.
                        if (!(cont.Equals(itens.Count - 1)))
                        {
                            rateio = ($"{txtValor.Text.IsDecimal() / itens.Count:N2}").IsDecimal();
                        }
                        else
                        {
                            rateio = ($"{txtValor.Text.IsDecimal() - soma:N2}").IsDecimal();
                        }

                        soma += rateio;

                        cont++;
                    }

                    // Codes 1 to 4 select freight, insurance, discount and other charges. Any
                    // other code changes no field, but the subtotal is still recomputed and the
                    // item saved.
                    switch (TipoRateio)
                    {
                        case 1:
                            item.Frete = rateio;
                            // The invoice total for the chosen type is set to the full amount. It
                            // is assigned again on every pass, with the same value each time.
                            NotaFiscal.ValorFrete = txtValor.Text.IsDecimal();
                            break;

                        case 2:
                            item.Seguro = rateio;
                            NotaFiscal.ValorSeguro = txtValor.Text.IsDecimal();
                            break;

                        case 3:
                            item.Desconto = rateio;
                            NotaFiscal.ValorDesconto = txtValor.Text.IsDecimal();
                            break;

                        case 4:
                            item.Outro = rateio;
                            NotaFiscal.ValorOutros = txtValor.Text.IsDecimal();
                            break;
                    }

                    // The subtotal is rebuilt from all four charge fields, so values apportioned
                    // earlier for other types are kept.
                    item.Subtotal = item.Quantidade * item.Preco - item.Desconto + item.Outro + item.Seguro + item.Frete;

                    Repository.Fiscal.NotasFiscaisDAO.GravarItem(item);
                }

                Auxiliar.ExibirMensagem("Valor rateado com sucesso!", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 0);

                // Setting DialogResult to true closes a window opened with ShowDialog and reports
                // success.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Errors from loading, saving or showing messages end here without setting
                // DialogResult.
                ex.RecuperarErro();
            }
        }
        #endregion
    }
}
