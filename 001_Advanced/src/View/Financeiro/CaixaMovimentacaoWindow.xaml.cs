/*
 * Records a manual cash movement for the cash-register history entry passed to the constructor.
 * The constructor fills the payment-method combo, and loading points the entry at the user's
 * default register. Focus handlers keep the value and payment fields in a usable form, and the
 * code box mirrors the chosen method. Saving by button or F3 validates the method, value and note,
 * then writes the movement. If the entry already has a closing time, saving also adjusts and
 * stores its final balance before closing with DialogResult true.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Financeiro.Caixa;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Functions;
using Advanced.Repository.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Financeiro
{
    /// <summary>
    /// Interaction logic for CaixaMovimentacaoWindow.xaml
    /// </summary>
    public partial class CaixaMovimentacaoWindow
    {
        /// <summary>
        /// Its code is copied into each saved movement, and its SaldoFinal is changed in place when
        /// the entry is already closed.
        /// </summary>
        private Historico Historico { get; set; } = new Historico();

        public CaixaMovimentacaoWindow(Historico historico)
        {
            Historico = historico;
            InitializeComponent();

            cboFormaPagamento.ItemsSource = FormasPagamentoDAO.ListarMin();
            // Preselects the first method only when the list is not empty.
            if (cboFormaPagamento.Items.Count > 0)
            {
                cboFormaPagamento.SelectedIndex = 0;
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Para tirar o focus da tela Caixa
            if (Auxiliar.IsAbertoWindow<CaixaWindow>())
            {
                Application.Current.Windows.OfType<CaixaWindow>().FirstOrDefault().Opacity = 0.5;
            }

            // Runs on every load and overwrites whatever register the passed entry held.
            Historico.Caixa = Usuario.CaixaPadrao;

            txtValor.Focus();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                DialogResult = false;
                return;
            }

            if (e.Key.Equals(Key.F3))
            {
                GravarMovimentacao();
            }
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarMovimentacao();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void txtValor_LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses the "N" format with two decimals, so a parsed 1234.5 shows as "1.234,50".
            txtValor.Text = Auxiliar.IsDecimal(txtValor.Text).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        private void cboFormaPagamento_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Reset to "0" first, so a selection that is not a FormaPagamentoMin leaves code 0,
            // which saving rejects as no method.
            txtRegistroFormaPagamento.Text = "0";

            if (cboFormaPagamento.SelectedValue is not FormaPagamentoMin item)
            {
                return;
            }

            txtRegistroFormaPagamento.Text = item.CodigoFormaPagamento.ToString();
        }

        private void cboFormaPagamento_LostFocus(object sender, RoutedEventArgs e)
        {
            // Lets the user type a numeric method code into the combo. A code with no match gives
            // FindIndex -1 and clears the selection.
            var codigo = Auxiliar.IsInt(cboFormaPagamento.Text);
            if (!codigo.Equals(0))
            {
                List<FormaPagamentoMin> lista = cboFormaPagamento.Items.Cast<FormaPagamentoMin>().ToList();
                cboFormaPagamento.SelectedIndex = lista.FindIndex(i => i.CodigoFormaPagamento.Equals(codigo));
            }

            // With nothing selected, both the combo text and the code box are emptied.
            if (cboFormaPagamento.SelectedIndex.Equals(-1))
            {
                cboFormaPagamento.Text = txtRegistroFormaPagamento.Text = string.Empty;
            }
        }


        private void txtValor_GotFocus(object sender, RoutedEventArgs e)
        {
            // A zero value is cleared for fresh typing, and any other value is selected for
            // overwriting.
            if (Auxiliar.IsDecimal(txtValor.Text).Equals(decimal.Zero))
            {
                txtValor.Text = string.Empty;
                return;
            }

            txtValor.SelectAll();
        }

        private void GravarMovimentacao()
        {
            // The checks run in a fixed order: method, value, then note. The first failure focuses
            // that field, shows a message and aborts without saving.
            if (Auxiliar.IsInt(txtRegistroFormaPagamento.Text).Equals(0))
            {
                cboFormaPagamento.Focus();
                Auxiliar.ExibirMensagem("Forma de pagamento não informada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }

            if (Auxiliar.IsDecimal(txtValor.Text).Equals(decimal.Zero))
            {
                txtValor.Focus();
                Auxiliar.ExibirMensagem("Valor não informado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }

            if (txtObservacao.Text.Trim().Equals(string.Empty))
            {
                txtObservacao.Focus();
                Auxiliar.ExibirMensagem("Observação não informada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }

            // TipoMovimentacao is the combo index plus one. Type 1 adds to the balance below and
            // any other type subtracts, so 50 of type 2 turns a SaldoFinal of 200 into 150.
            var movimentacao = new Movimentacao()
            {
                CaixaHistorico = new Historico()
                {
                    CodigoCaixaHistorico = Historico.CodigoCaixaHistorico
                },
                FormaPagamento = new FormaPagamentoMin()
                {
                    CodigoFormaPagamento = Auxiliar.IsInt(txtRegistroFormaPagamento.Text)
                },
                Valor = Auxiliar.IsDecimal(txtValor.Text),
                Observacao = txtObservacao.Text,
                TipoMovimentacao = cboTipo.SelectedIndex + 1
            };

            if (CaixasDAO.GravarMovimentacao(movimentacao, true))
            {
                // A DataHoraFechamento equal to MinValue means the entry has no closing time, so
                // its balance is left alone.
                if (!Historico.DataHoraFechamento.Equals(DateTime.MinValue))
                {
                    if (movimentacao.TipoMovimentacao.Equals(1))
                    {
                        Historico.SaldoFinal += movimentacao.Valor;
                    }
                    else
                    {
                        Historico.SaldoFinal -= movimentacao.Valor;
                    }

                    CaixasDAO.AtualizarSaldoFinal(Historico);
                }

                // Set only after a successful write. Otherwise the window stays open.
                DialogResult = true;
            }
        }
    }
}
