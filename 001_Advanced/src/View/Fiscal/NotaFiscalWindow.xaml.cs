/*
 * Edits one invoice: it shows the invoice's items and payments, saves its header, and sends,
 * cancels or prints it through EnvioFiscal. Gravar is the shared step. It recalculates totals,
 * writes the header and, for a new invoice, reads back the generated code, which the item, payment
 * and apportionment buttons need before they can attach child records. After a send or cancel,
 * NotaFiscal is replaced by a copy reloaded by model, series and number. Child windows open
 * modeless, one of each kind at a time.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Advanced.Fiscal;
using Advanced.Repository.Fiscal;
using Advanced.View.Vendas;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    /// <summary>
    /// Uma nota fiscal com os seus itens e pagamentos (NotasFiscaisDAO), aberta pelo NotasFiscaisWindow;
    /// abre o item (NotaFiscalItemWindow), o pagamento (NotaFiscalPagamentoWindow) e o rateio (NotaFiscalRateioWindow);
    /// grava o cabeçalho com os totais dos itens e envia, cancela e imprime a nota (EnvioFiscal).
    /// </summary>
    public partial class NotaFiscalWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }
        /// <summary>
        /// A code of 0 means the invoice is not stored yet. The reference is replaced by a reloaded
        /// copy after sending or cancelling.
        /// </summary>
        private NotaFiscal NotaFiscal { get; set; }

        public NotaFiscalWindow(PermissaoMenu permissao, NotaFiscal notaFiscal)
        {
            InitializeComponent();
            Permissao = permissao;
            NotaFiscal = notaFiscal;
            // Every editing and sending button depends on isAlterar, and cancelling depends on
            // isExcluir; printing is not gated in this constructor.
            btnNovoItem.IsEnabled = btnNovoPagamento.IsEnabled = btnRatear.IsEnabled = btnDestinatario.IsEnabled = btnGravar.IsEnabled = btnEnviar.IsEnabled = Permissao.isAlterar;
            btnCancelar.IsEnabled = Permissao.isExcluir;
        }

        public void ListarItens()
        {
            var itens = NotasFiscaisDAO.ListarItensPorNotaFiscal(NotaFiscal.CodigoNotaFiscal);
            dgItens.ItemsSource = itens;
            // The total skips items flagged as deleted. For example, items of 10.00 and 5.00 with
            // the 5.00 item deleted show 10.00, formatted as currency in the current culture.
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

        /// <summary>
        /// An open item window is closed before the new one is shown; the invoice itself is passed
        /// along with the item.
        /// </summary>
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

        private void btnNovoItem_Click(object sender, RoutedEventArgs e)
        {
            // A new invoice is saved first so the item gets a real RegistroNotaFiscal; if that
            // save fails, nothing opens.
            if (NotaFiscal.CodigoNotaFiscal == 0 && !Gravar()) return;
            AbrirItem(new NotaFiscal.Item { RegistroNotaFiscal = NotaFiscal.CodigoNotaFiscal });
        }

        private void btnNovoPagamento_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as for items: a payment can only be attached to an invoice that already
            // has a code.
            if (NotaFiscal.CodigoNotaFiscal == 0 && !Gravar()) return;
            AbrirPagamento(new NotaFiscal.Pagamento { RegistroNotaFiscal = NotaFiscal.CodigoNotaFiscal });
        }

        /// <summary>Rateia frete (1), seguro (2), desconto (3) ou outros (4) entre os itens.</summary>
        private void btnRatear_Click(object sender, RoutedEventArgs e)
        {
            if (NotaFiscal.CodigoNotaFiscal == 0 && !Gravar()) return;
            var opcao = Functions.Functions.ExibirOpcoes("SELECIONE O VALOR A RATEAR", new Dictionary<int, string> { { 1, "Frete" }, { 2, "Seguro" }, { 3, "Desconto" }, { 4, "Outros" } });
            // Item1 tells whether an option was chosen, and Item2 is passed on to the
            // apportionment window. After a confirmed apportionment, the items are listed again
            // and the header is saved so its totals follow the new item values.
            if (opcao.Item1 && new NotaFiscalRateioWindow(NotaFiscal, opcao.Item2).ShowDialog() == true)
            {
                ListarItens();
                Gravar();
            }
        }

        private void btnDestinatario_Click(object sender, RoutedEventArgs e)
        {
            var selecao = new SelecaoEntidadeWindow();
            // Only a confirmed selection with a positive entity code replaces the recipient, and
            // the change is saved at once.
            if (selecao.ShowDialog() == true && selecao.Entidade.CodigoEntidade > 0)
            {
                NotaFiscal.Entidade = selecao.Entidade;
                Gravar();
            }
        }

        /// <summary>Recalcula os totais da nota pelos seus itens e pagamentos e grava o cabeçalho (uma nota nova recebe o próximo número).</summary>
        private bool Gravar()
        {
            // Totals are recalculated before each save, so the stored header matches the current
            // items and payments.
            NotasFiscaisDAO.RecalcularTotais(NotaFiscal);

            if (!NotasFiscaisDAO.Gravar(NotaFiscal))
                return false;
            // Only for an insert: the new code comes from the database's auto-increment value, so
            // this read must come right after the Gravar of the new row.
            if (NotaFiscal.CodigoNotaFiscal == 0)
                NotaFiscal.CodigoNotaFiscal = Connection.RecuperarAutoIncrement();
            // Title and label are rebuilt because the first save is what gives the invoice its
            // code.
            Title = $"Nota Fiscal #{NotaFiscal.CodigoNotaFiscal}";
            lblNotaFiscal.Content = $"Modelo {NotaFiscal.Modelo} Série {NotaFiscal.Serie} Nº {NotaFiscal.Numero} - {NotaFiscal.Chave}";
            return true;
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            if (Gravar())
                Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, imagem: MessageBoxImagem.Sucesso);
        }

        private async void btnEnviar_Click(object sender, RoutedEventArgs e)
        {
            // Sending starts with a save, so the header that is sent is the one just stored; a
            // failed save stops the send.
            if (!Gravar())
                return;

            // Items are read again from the database and payments are loaded grouped; neither is
            // taken from the grids.
            var retorno = await EnvioFiscal.EnviarAsync(new ParametrosEnvioNotaFiscal
            {
                NotaFiscal = NotaFiscal,
                Itens = NotasFiscaisDAO.ListarItensPorNotaFiscal(NotaFiscal.CodigoNotaFiscal),
                Pagamentos = NotasFiscaisDAO.ListarPagamentosAgrupado(NotaFiscal.CodigoNotaFiscal)
            });
            // The invoice is reloaded by model, series and number and the label rebuilt from it,
            // so the window shows the stored state after the send.
            NotaFiscal = NotasFiscaisDAO.RecuperarPorNumero(NotaFiscal.Modelo, NotaFiscal.Serie, NotaFiscal.Numero);
            lblNotaFiscal.Content = $"Modelo {NotaFiscal.Modelo} Série {NotaFiscal.Serie} Nº {NotaFiscal.Numero} - {NotaFiscal.Chave}";
            // The two parts of the result are shown together whatever the outcome.
            Auxiliar.ExibirMensagem($"{retorno.Item1} - {retorno.Item2}", Title);
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            var motivo = Functions.Functions.ExibirInput("Digite o motivo do cancelamento:", Title);
            // Dismissing the prompt stops here, before anything reaches EnvioFiscal.
            if (!motivo.Confirmado)
                return;

            var retorno = EnvioFiscal.Cancelar(NotaFiscal, motivo.Valor);
            // Reloaded so later actions in this window work on the stored state after the
            // cancellation.
            NotaFiscal = NotasFiscaisDAO.RecuperarPorNumero(NotaFiscal.Modelo, NotaFiscal.Serie, NotaFiscal.Numero);
            Auxiliar.ExibirMensagem($"{retorno.Item1} - {retorno.Item2}", Title);
        }

        private void btnImprimirDanfe_Click(object sender, RoutedEventArgs e)
        {
            var retorno = EnvioFiscal.Imprimir(NotaFiscal);
            // A non-zero Item1 counts as a failure and its text is shown; with 0, printing shows
            // nothing.
            if (retorno.Item1 != 0)
                Auxiliar.ExibirMensagem(retorno.Item2, Title, imagem: MessageBoxImagem.Atencao);
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
