using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    /// <summary>
    /// Uma nota fiscal com os seus itens e pagamentos (NotasFiscaisDAO), aberta pelo NotasFiscaisWindow;
    /// abre o item (NotaFiscalItemWindow), o pagamento (NotaFiscalPagamentoWindow) e o rateio (NotaFiscalRateioWindow).
    /// </summary>
    public partial class NotaFiscalWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }
        private NotaFiscal NotaFiscal { get; }

        public NotaFiscalWindow(PermissaoMenu permissao, NotaFiscal notaFiscal)
        {
            InitializeComponent();
            Permissao = permissao;
            NotaFiscal = notaFiscal;
            btnNovoItem.IsEnabled = btnNovoPagamento.IsEnabled = btnRatear.IsEnabled = Permissao.isAlterar;
        }

        public void ListarItens()
        {
            var itens = NotasFiscaisDAO.ListarItensPorNotaFiscal(NotaFiscal.CodigoNotaFiscal);
            dgItens.ItemsSource = itens;
            lblValorTotal.Content = $"Valor dos Itens: {itens.Where(i => !i.IsExcluido).Sum(i => i.Subtotal):C}";
        }

        public void ListarPagamentos() => dgPagamentos.ItemsSource = NotasFiscaisDAO.ListarPagamentosPorNotaFiscal(NotaFiscal.CodigoNotaFiscal);

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Title = $"Nota Fiscal #{NotaFiscal.CodigoNotaFiscal}";
            lblNotaFiscal.Content = $"Modelo {NotaFiscal.Modelo} Série {NotaFiscal.Serie} Nº {NotaFiscal.Numero} - {NotaFiscal.Chave}";
            ListarItens();
            ListarPagamentos();
        }

        private void AbrirItem(NotaFiscal.Item item)
        {
            if (Auxiliar.IsAbertoWindow<NotaFiscalItemWindow>())
                Functions.Functions.ObterWindow<NotaFiscalItemWindow>().Close();

            new NotaFiscalItemWindow(Permissao, NotaFiscal, item).Show();
        }

        private void AbrirPagamento(NotaFiscal.Pagamento pagamento)
        {
            if (Auxiliar.IsAbertoWindow<NotaFiscalPagamentoWindow>())
                Functions.Functions.ObterWindow<NotaFiscalPagamentoWindow>().Close();

            new NotaFiscalPagamentoWindow(Permissao, NotaFiscal, pagamento).Show();
        }

        private void dgItens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgItens.SelectedItem is NotaFiscal.Item item)
                AbrirItem(item);
        }

        private void dgPagamentos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgPagamentos.SelectedItem is NotaFiscal.Pagamento pagamento)
                AbrirPagamento(pagamento);
        }

        private void btnNovoItem_Click(object sender, RoutedEventArgs e) => AbrirItem(new NotaFiscal.Item { RegistroNotaFiscal = NotaFiscal.CodigoNotaFiscal });

        private void btnNovoPagamento_Click(object sender, RoutedEventArgs e) => AbrirPagamento(new NotaFiscal.Pagamento { RegistroNotaFiscal = NotaFiscal.CodigoNotaFiscal });

        /// <summary>Rateia frete (1), seguro (2), desconto (3) ou outros (4) entre os itens.</summary>
        private void btnRatear_Click(object sender, RoutedEventArgs e)
        {
            var opcao = Functions.Functions.ExibirOpcoes("SELECIONE O VALOR A RATEAR", new Dictionary<int, string> { { 1, "Frete" }, { 2, "Seguro" }, { 3, "Desconto" }, { 4, "Outros" } });
            if (opcao.Item1 && new NotaFiscalRateioWindow(NotaFiscal, opcao.Item2).ShowDialog() == true)
                ListarItens();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
