/*
 * Lets the user pick the card brand and the card acquirer for one payment, and exposes the picks
 * through the public Bandeira and Credenciadora properties. The constructor seeds both from the
 * payment, and the Loaded handler fills the combo boxes and preselects those values. The selection
 * handlers update the properties and the code text boxes. The lost-focus handlers turn a typed
 * numeric code into a selection, or clear text that matches nothing. The caller reads the
 * properties after the save button sets DialogResult.
 */
using Advanced.Domain.Entities.Financeiro;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Vendas;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Advanced.View.Vendas
{
    using Advanced.Domain.Entities.Fiscal;
    using Advanced.Functions;

    public partial class CredenciadoraPagamentoWindow : MetroWindow
    {
        public string Bandeira { get; set; }
        public Credenciadora Credenciadora { get; set; }
        private FormaPagamento FormaPagamento { get; set; }

        /// <summary>
        /// Keys are the brand codes; the ComboBox shows these pairs, so the handlers below read its
        /// items back as KeyValuePair&lt;int, string&gt;.
        /// </summary>
        private Dictionary<int, string> OpcoesBandeira { get; set; } =
            new()
            {
                {01, "Visa" },
                {02, "Mastercard" },
                {03, "American Express" },
                {04, "Sorocred" },
                {99, "Outros" }
            };

        public CredenciadoraPagamentoWindow(FormaPagamento formaPagamento)
        {
            InitializeComponent();
            FormaPagamento = formaPagamento;
            Credenciadora = CredenciadorasDAO.Recuperar(formaPagamento.CnpjCredenciadora);
            Bandeira = formaPagamento.BandeiraNF;
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            int ib = Auxiliar.IsInt(Bandeira);
            txtNomePagamento.Text = FormaPagamento.NomeFormaPagamento.Split("R$")[0];
            txtValorPagamento.Text = FormaPagamento.Valor.ToString("C2");
            cboBandeira.Items.Clear();
            cboCredenciadora.Items.Clear();
            cboCredenciadora.ItemsSource = CredenciadorasDAO.Listar();
            cboBandeira.ItemsSource = OpcoesBandeira;

            // A code missing from the table, such as 5, leaves the combo text empty but still
            // shows the raw code in the code box.
            if (ib > 0)
            {
                cboBandeira.Text = OpcoesBandeira.TryGetValue(ib, out var nomeBandeira) ? nomeBandeira : string.Empty;
                txtRegistroBandeira.Text = Bandeira;
            }

            // The null-conditional comparison is false when no acquirer was found, so nothing is
            // preselected.
            if (Credenciadora?.CodigoCredenciadora > 0)
            {
                cboCredenciadora.Text = Credenciadora.NomeEmpresa;
                txtRegistroCredenciadora.Text = Credenciadora.CodigoCredenciadora.ToString();
            }
        }

        private void cboBandeira_LostFocus(object sender, RoutedEventArgs e)
        {
            int ip = Auxiliar.IsInt(cboBandeira.Text);
            if (ip != 0)
            {
                var codigoPagamentos = cboBandeira.Items.Cast<KeyValuePair<int, string>>().ToDictionary(x => x.Key, y => y.Value);
                // IndexOf gives the code's position among the keys, so typing 99 selects the fifth
                // entry. An unknown code gives -1, which clears the selection, and the check below
                // then clears the text.
                cboBandeira.SelectedIndex = codigoPagamentos.Keys.ToList().IndexOf(ip);
            }

            // Typed text that matches no item is discarded rather than left as free text.
            if (cboBandeira.SelectedIndex == -1)
            {
                cboBandeira.Text = string.Empty;
            }
        }

        private void cboBandeira_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            KeyValuePair<int, string> tipo;
            if (cboBandeira.SelectedItem is KeyValuePair<int, string> kvp)
                tipo = kvp;
            else
                return;

            if (!string.IsNullOrEmpty(tipo.Value))
            {
                cboBandeira.Text = tipo.Value;
                // The stored code is padded to two digits, so key 1 becomes "01", while the code
                // box shows the unpadded "1".
                Bandeira = tipo.Key.ToString().PadLeft(2, '0');
                txtRegistroBandeira.Text = tipo.Key.ToString();
            }
        }

        private void cboCredenciadora_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboCredenciadora.SelectedItem is not Credenciadora credenciadora)
                return;

            if (credenciadora.CodigoCredenciadora > 0)
            {
                cboCredenciadora.Text = credenciadora.NomeEmpresa;
                Credenciadora = credenciadora;
                txtRegistroCredenciadora.Text = credenciadora.CodigoCredenciadora.ToString();
            }
        }

        private void cboCredenciadora_LostFocus(object sender, RoutedEventArgs e)
        {
            int ip = Auxiliar.IsInt(cboCredenciadora.Text);
            if (ip != 0)
            {
                // Matches the typed number against each acquirer's code, not against its position
                // in the list.
                cboCredenciadora.SelectedIndex = cboCredenciadora.Items.Cast<Credenciadora>().Select(x => x.CodigoCredenciadora).ToList().IndexOf(ip);
            }

            if (cboCredenciadora.SelectedIndex == -1)
            {
                cboCredenciadora.Text = string.Empty;
            }
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and reports true to the
            // caller.
            DialogResult = true;
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
