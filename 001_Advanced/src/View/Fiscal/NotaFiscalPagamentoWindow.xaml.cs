/*
 * Edits one payment of an invoice in a dialog, creating a new one or changing an existing one. The
 * constructor receives the permissions, the invoice and the payment. The Loaded handler chooses
 * between showing that payment and starting a blank one. Saving and deleting go through
 * NotasFiscaisDAO, and then the invoice's payment list is reloaded in any open NotaFiscalWindow.
 * The hidden txtRegistroFormaPagamento field holds the selected payment-form code. Validation, the
 * total check and the save all read the code from that field, not from the combo box.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    using static global::Advanced.Domain.Entities.Parametros;
    /// <summary>
    /// Tabela de base Pagamento Fiscal
    /// </summary>
    public partial class NotaFiscalPagamentoWindow : MetroWindow
    {
        #region Propriedades

        /// <summary>
        /// Informa as permissões da área
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();

        /// <summary>
        /// Nota fiscal
        /// </summary>
        private NotaFiscal NotaFiscal { get; set; } = new NotaFiscal();

        /// <summary>
        /// Pagamento da nota fiscal
        /// </summary>
        private NotaFiscal.Pagamento Pagamento { get; set; } = new NotaFiscal.Pagamento();

        #endregion

        #region Construtor

        /// <summary>
        /// Tabela de base Pagamento Fiscal
        /// </summary>
        public NotaFiscalPagamentoWindow(PermissaoMenu permissao, NotaFiscal notaFiscal, NotaFiscal.Pagamento pagamento)
        {
            InitializeComponent();

            // The payment-form list is loaded here, before Loaded runs, so ExibirRegistro can
            // match the stored name against the combo items.
            cboFormaPagamento.ItemsSource = Repository.Financeiro.FormasPagamentoDAO.ListarMin();

            Permissao = permissao;
            NotaFiscal = notaFiscal;
            Pagamento = pagamento;
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Eventos do botão Novo
        /// </summary>
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        /// <summary>
        /// Eventos do botão Fechar
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Eventos do botão Gravar
        /// </summary>
        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistro();
        }

        /// <summary>
        /// Eventos do botão Excluir
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRegistro();
        }

        /// <summary>
        /// Eventos da janela carregada
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            cboBandeiras.ItemsSource = BandeirasNF();
            cboCredenciadoras.ItemsSource = Repository.Fiscal.CredenciadorasDAO.Listar();

            // The card brand and card-processor fields are shown only when
            // Configuracao.useNT2015_2 is set. Visibility is separate from IsEnabled, which
            // ToggleCredenciadoras controls from the selected payment form.
            cboCredenciadoras.Visibility = lblNomeBandeira.Visibility = lblCredenciadora.Visibility = cboBandeiras.Visibility = Configuracao.useNT2015_2 ? Visibility.Visible : Visibility.Collapsed;

            ToggleCredenciadoras();

            // A nonzero payment-form code means the payment was passed in already filled, so it is
            // shown. A code of 0 means the window starts a new record.
            if (!Pagamento.FormaPagamento.CodigoFormaPagamento.Equals(0))
            {
                ExibirRegistro();
            }
            else
            {
                NovoRegistro();
            }
        }

        /// <summary>
        /// Eventos das teclas de atalho
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
            else if (e.Key.Equals(Key.F2))
            {
                NovoRegistro();
            }
            else if (e.Key.Equals(Key.F3))
            {
                // F3 and F4 go through the same methods as the buttons, and those methods first
                // check whether their button is enabled. This means the shortcuts follow the
                // user's permissions.
                GravarRegistro();
            }
            else if (e.Key.Equals(Key.F4))
            {
                ExcluirRegistro();
            }
        }

        /// <summary>
        /// Eventos do campo cboFormaPagamento
        /// </summary>
        private void cboFormaPagamento_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The code is reset before the type check, so clearing the selection leaves the code
            // at 0, and ValidarCampos then rejects it.
            txtRegistroFormaPagamento.Text = "0";

            if (cboFormaPagamento.SelectedValue is not Domain.Entities.Financeiro.FormaPagamentoMin FormaPagamento)
            {
                return;
            }

            ToggleCredenciadoras();

            txtRegistroFormaPagamento.Text = FormaPagamento.CodigoFormaPagamento.ToString();
        }

        /// <summary>
        /// Eventos do campo cboFormaPagamento
        /// </summary>
        private void cboFormaPagamento_LostFocus(object sender, RoutedEventArgs e)
        {
            // Lets the user type a payment-form code. A nonzero number selects the item with that
            // code. If no item matches, FindIndex returns -1 and the selection is cleared.
            int idFormaPagamento = cboFormaPagamento.Text.IsInt();

            if (!idFormaPagamento.Equals(0))
            {
                List<Domain.Entities.Financeiro.FormaPagamentoMin> formasPagamento = [.. cboFormaPagamento.Items.Cast<Domain.Entities.Financeiro.FormaPagamentoMin>()];

                cboFormaPagamento.SelectedIndex = formasPagamento.FindIndex(x => x.CodigoFormaPagamento.Equals(idFormaPagamento));
            }

            // When nothing ends up selected, both the typed text and the hidden code are emptied.
            if (cboFormaPagamento.SelectedIndex.Equals(-1))
            {
                cboFormaPagamento.Text = txtRegistroFormaPagamento.Text = string.Empty;
            }
        }

        /// <summary>
        /// Eventos do campo de valor de pagamento
        /// </summary>
        private void txtValorPagamento_LostFocus(object sender, RoutedEventArgs e)
        {
            // The typed value is rewritten in pt-BR number format with two decimals, so 1234,5 is
            // shown as 1.234,50.
            txtValorPagamento.Text = txtValorPagamento.Text.IsDecimal().ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Método para verificar permissões de usuário
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            // Both buttons are enabled first and then disabled by each rule, so calling this again
            // after a state change gives a fresh result.
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

            if (!Permissao.isAlterar)
            {
                btnGravar.IsEnabled = false;
            }

            // Deleting needs a saved payment. A payment with form code 0, such as the fresh one
            // LimparCampos creates, cannot be deleted.
            if (!Permissao.isExcluir || Pagamento.FormaPagamento.CodigoFormaPagamento.Equals(0))
            {
                btnExcluir.IsEnabled = false;
            }
        }

        /// <summary>
        /// Método para exibir registro na janela
        /// </summary>
        private void ExibirRegistro()
        {
            Title = Pagamento.FormaPagamento.NomeFormaPagamento;
            cboFormaPagamento.Text = Pagamento.FormaPagamento.NomeFormaPagamento;
            txtRegistroFormaPagamento.Text = Pagamento.FormaPagamento.CodigoFormaPagamento.ToString();
            txtValorPagamento.Text = Pagamento.Valor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));

            // The stored brand is a string, padded to two digits by GravarRegistro, so it is
            // converted back to an int to find the item. For example, "01" matches code 1.
            cboBandeiras.SelectedItem = cboBandeiras.Items.Cast<Bandeira>().FirstOrDefault(x => x.CodigoBandeira == Pagamento.BandeiraNF.IsInt());
            // The processor is matched by its CNPJ with special characters stripped, the same form
            // GravarRegistro stores.
            cboCredenciadoras.SelectedItem = cboCredenciadoras.Items.Cast<Credenciadora>().FirstOrDefault(x => x.Cnpj.RemoverCaracteresEspeciais() == Pagamento.CnpjCredenciadora);

            // The payment form of an existing record is locked. Its code also identifies the
            // record in the total check in GravarRegistro.
            cboFormaPagamento.IsEnabled = false;

            VerificarPermissoesUsuario();
        }

        /// <summary>
        /// Método para adicionar novo registro na janela
        /// </summary>
        private void NovoRegistro()
        {
            cboFormaPagamento.IsEnabled = true;

            // LimparCampos replaces Pagamento with a new, empty instance. It must run before
            // VerificarPermissoesUsuario so that the delete button is disabled for the unsaved
            // record.
            LimparCampos();

            cboFormaPagamento.Focus();

            VerificarPermissoesUsuario();
        }

        /// <summary>
        /// Método para gravar registro
        /// </summary>
        private void GravarRegistro()
        {
            if (!btnGravar.IsEnabled)
            {
                return;
            }

            if (!ValidarCampos())
            {
                return;
            }

            // Moving focus to the button raises LostFocus on the field being edited, so that
            // field's normalization runs before the values below are read.
            btnGravar.Focus();

            string codigoBandeiraNF = string.Empty;
            string cnpjCredenciadora = string.Empty;

            decimal valorPagamentos = txtValorPagamento.Text.IsDecimal();

            if (Auxiliar.IsAbertoWindow<NotaFiscalWindow>())
            {
                // Adds the payments listed in the open invoice window, leaving out those with the
                // same payment-form code as this one, so an edited payment is not counted twice.
                // Example: total 100, grid has code 1 = 60 and code 2 = 30, and code 2 is edited
                // to 50. The check sees 50 + 60 = 110 and rejects it.
                valorPagamentos += (Application.Current.Windows.OfType<NotaFiscalWindow>().FirstOrDefault().dgPagamentos.Items.Cast<NotaFiscal.Pagamento>().ToList().Where(u => !u.FormaPagamento.CodigoFormaPagamento.Equals(txtRegistroFormaPagamento.Text.IsInt())).Sum(u => u.Valor));
            }

            // If no invoice window is open, only this payment's value is compared with the invoice
            // total.
            if (valorPagamentos > NotaFiscal.ValorTotal)
            {
                Auxiliar.ExibirMensagem("O valor dos pagamentos não pode ultrapassar o valor total da nota fiscal.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0);

                return;
            }

            // The brand and processor are stored only while their combos are enabled, which means
            // a credit or debit form. Otherwise both are saved as empty strings.
            if (cboBandeiras.IsEnabled && cboBandeiras.SelectedItem is Bandeira Bandeira)
            {
                // Codes below 9 are padded to two digits, so 1 becomes "01" and 99 stays "99".
                codigoBandeiraNF = Bandeira.CodigoBandeira < 9 ? Bandeira.CodigoBandeira.ToString().PadLeft(2, '0') : Bandeira.CodigoBandeira.ToString();
            }

            if (cboCredenciadoras.IsEnabled && cboCredenciadoras.SelectedItem is Credenciadora Credenciadora)
            {
                cnpjCredenciadora = Credenciadora.Cnpj.RemoverCaracteresEspeciais();
            }

            Pagamento.RegistroNotaFiscal = NotaFiscal.CodigoNotaFiscal;
            Pagamento.FormaPagamento.CodigoFormaPagamento = txtRegistroFormaPagamento.Text.IsInt();
            Pagamento.Valor = txtValorPagamento.Text.IsDecimal();
            // Change is always saved as zero from this window.
            Pagamento.ValorTroco = decimal.Zero;
            Pagamento.BandeiraNF = codigoBandeiraNF;
            Pagamento.CnpjCredenciadora = cnpjCredenciadora;

            Repository.Fiscal.NotasFiscaisDAO.GravarPagamento(Pagamento);

            // The title shows the saved payment form, replacing "Novo Pagamento".
            Title = cboFormaPagamento.Text;

            if (Auxiliar.IsAbertoWindow<NotaFiscalWindow>())
            {
                Application.Current.Windows.OfType<NotaFiscalWindow>().FirstOrDefault().ListarPagamentos();
            }

            Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);
        }

        /// <summary>
        /// Método para excluir registro
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled)
            {
                return;
            }

            // Nothing is deleted unless the user confirms. After deleting, the list is refreshed
            // and the window closes, because there is no record left to show.
            if (!Auxiliar.ExibirMensagem("Confirma excluir o pagamento " + Pagamento.FormaPagamento.NomeFormaPagamento + "?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
            {
                return;
            }

            Repository.Fiscal.NotasFiscaisDAO.ExcluirPagamento(Pagamento);

            if (Auxiliar.IsAbertoWindow<NotaFiscalWindow>())
            {
                Application.Current.Windows.OfType<NotaFiscalWindow>().FirstOrDefault().ListarPagamentos();
            }

            Close();
        }

        /// <summary>
        /// Método usado para limpar os campos da janela
        /// </summary>
        private void LimparCampos()
        {
            Pagamento = new NotaFiscal.Pagamento();

            Title = "Novo Pagamento";

            cboFormaPagamento.SelectedIndex = -1;
            // Clearing the payment-form selection raises SelectionChanged, which sets the hidden
            // code back to "0".
            cboBandeiras.SelectedIndex = cboCredenciadoras.SelectedIndex = -1;

            txtValorPagamento.Text = string.Empty;
        }

        /// <summary>
        /// Método para validar os campos da janela
        /// </summary>
        private bool ValidarCampos()
        {
            string camposIncorretos = string.Empty;

            bool result = true;

            // Every failing field is collected into one message instead of stopping at the first.
            // A code of 0 means no payment form was chosen.
            if (txtRegistroFormaPagamento.Text.IsInt().Equals(0))
            {
                camposIncorretos += "\n• Forma de Pagamento";
            }

            // Only negative values are rejected, so a value of zero passes.
            if (txtValorPagamento.Text.IsDecimal() < decimal.Zero)
            {
                camposIncorretos += "\n• Valor";
            }

            if (!camposIncorretos.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + camposIncorretos, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0);

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Método para liberar campos de credenciadoras
        /// </summary>
        private void ToggleCredenciadoras()
        {
            // With nothing selected, both card fields are disabled.
            if (cboFormaPagamento.SelectedValue is not Domain.Entities.Financeiro.FormaPagamentoMin FormaPagamento)
            {
                cboBandeiras.IsEnabled = cboCredenciadoras.IsEnabled = false;

                return;
            }

            // Card fields are enabled when the lowercased payment-form name contains "crédito" or
            // "débito", including the accents. For example, "Cartão de Crédito" enables them.
            if (FormaPagamento is not null && (FormaPagamento.NomeFormaPagamento.ToLower().Contains("crédito") || FormaPagamento.NomeFormaPagamento.ToLower().Contains("débito")))
            {
                cboBandeiras.IsEnabled = cboCredenciadoras.IsEnabled = true;
            }
            else
            {
                cboBandeiras.IsEnabled = cboCredenciadoras.IsEnabled = false;
            }
        }

        /// <summary>
        /// Método para informar lista de bandeiras de nota fiscal
        /// </summary>
        private List<Bandeira> BandeirasNF()
        {
            // A fixed list built on each call. Saved codes are padded to two digits as text, and
            // ExibirRegistro matches them by integer value.
            return
            [
                new Bandeira { CodigoBandeira = 1, NomeBandeira = "Visa" },
                new Bandeira { CodigoBandeira = 2, NomeBandeira = "Mastercard" },
                new Bandeira { CodigoBandeira = 3, NomeBandeira = "American Express" },
                new Bandeira { CodigoBandeira = 4, NomeBandeira = "Sorocred" },
                new Bandeira { CodigoBandeira = 99, NomeBandeira = "Outros" }
            ];
        }
        #endregion
    }
}
