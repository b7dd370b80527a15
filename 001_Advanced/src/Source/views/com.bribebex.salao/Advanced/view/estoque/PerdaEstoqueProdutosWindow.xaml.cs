using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Estoque
{
    /// <summary>
    /// Lógica interna para PerdaEstoqueProdutosWindow.xaml
    /// </summary>
    public partial class PerdaEstoqueProdutosWindow
    {
        public PerdaEstoqueProdutosWindow()
        {
            InitializeComponent();
        }

        private void btnAddMercadoria_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
        }

        private void txtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void cboMercadoria_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void cboMercadoria_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnExcluirMercadoria_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
