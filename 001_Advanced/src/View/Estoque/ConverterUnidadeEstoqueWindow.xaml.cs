/*
 * Lets the user pick a replacement unit for one imported entry item and type a conversion total,
 * then hands both back through public properties once the dialog closes with DialogResult true.
 * The item is only read, to show its product name, current unit, quantity and price. Confirmar
 * checks the combo selection and the typed number before storing them, so a cancelled dialog
 * leaves Unidade as an empty object and TotalUnidadeConvertida at 0.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Estoque
{
    /// <summary>
    /// Converte a unidade de um item da nota importada (aberta pelo EntradaXMLWindow): a nova unidade (UnidadesDAO)
    /// e quantas dela cabem numa unidade da nota; quem abriu divide o preço e multiplica a quantidade por esse total.
    /// </summary>
    public partial class ConverterUnidadeEstoqueWindow : MetroWindow
    {
        public Entrada.Item Item { get; }
        /// <summary>
        /// Starts as a new empty Unidade, so a caller that reads it after a cancelled dialog gets
        /// an object and not null.
        /// </summary>
        public Unidade Unidade { get; private set; } = new();
        public decimal TotalUnidadeConvertida { get; private set; }

        public ConverterUnidadeEstoqueWindow(Entrada.Item item)
        {
            InitializeComponent();
            Item = item;
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            lblMercadoria.Content = Item.Mercadoria.NomeMercadoria;
            lblUnidadeAtual.Content = $"Unidade da nota: {Item.Mercadoria.Unidade.CodigoUnidade} - Quantidade: {Item.Quantidade:N3} - Preço: {Item.Preco:N2}";
            // Only units not flagged as deleted are offered.
            cboUnidade.ItemsSource = UnidadesDAO.Listar().Where(u => !u.IsExcluido).ToList();
            cboUnidade.Focus();
        }

        private void Confirmar()
        {
            // Both checks must pass: a Unidade must be selected and the parsed total must be
            // positive. An entry such as 0 or -2 shows the warning and keeps the dialog open.
            if (cboUnidade.SelectedItem is not Unidade unidade || txtTotalUnidadeConvertida.Text.IsDecimal() <= 0)
            {
                Auxiliar.ExibirMensagem("Informe a unidade e a quantidade convertida.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            Unidade = unidade;
            TotalUnidadeConvertida = txtTotalUnidadeConvertida.Text.IsDecimal();
            // Setting DialogResult closes the dialog and makes ShowDialog return true, which is
            // what the opener checks before reading the two properties.
            DialogResult = true;
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F3)
                Confirmar();
        }

        private void btnConfirmar_Click(object sender, RoutedEventArgs e) => Confirmar();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
