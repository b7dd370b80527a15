/*
 * Shows one delivery person's deliveries, payments and cash to account for within one cash
 * history. The constructor keeps the person and the history, data loads on the Loaded event, and
 * Enter closes the window. CarregarInformacoes queries open and finished deliveries and payments,
 * then fills both grids and three totals. Setting the wallet value saves it, writes a log row and
 * reloads through the same method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Vendas;
using static Advanced.Domain.Entities.Financeiro.Caixa;
using static Advanced.Domain.Entities.Vendas.Pedido;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using Advanced.Repository;
using MahApps.Metro.Controls;
using Parameters = Advanced.Domain.Entities.Parametros;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Interaction logic for GerenciarEntregadoresDetalhesWindow.xaml
    /// </summary>
    public partial class GerenciarEntregadoresDetalhesWindow : MetroWindow
    {
        private List<Entidade> Entregadores { get; set; } = new List<Entidade>();
        private Entidade Entregador { get; set; } = new Entidade();
        /// <summary>
        /// Holds the raw payment movements at first, then the per-method totals once
        /// CarregarInformacoes groups them.
        /// </summary>
        private List<Movimentacao> Pagamentos { get; set; } = new List<Movimentacao>();
        public Historico Historico { get; set; } = new Historico();

        public GerenciarEntregadoresDetalhesWindow(Entidade entregador, Historico historico)
        {
            InitializeComponent();
            Historico = historico;
            Entregador = entregador;
        }


        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                this.Close();
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CarregarInformacoes();
        }

        private void btnDefinirValorCarteiraEntregador_Click(object sender, RoutedEventArgs e)
        {
            // The value entered replaces the current wallet value rather than adding to it;
            // nothing changes unless Item1 of the result is true.
            var entrada = Functions.Functions.ExibirInput("Informe o valor inicial com o entregador (o valor atual será substituído)", "Valor Inicial Entregador", false, "", 0);
            if (entrada.Item1)
            {
                decimal valor = Auxiliar.IsDecimal(entrada.Item2);

                // A zero value needs an extra yes/no confirmation; declining leaves the stored
                // value untouched.
                if (valor.Equals(0) && !Auxiliar.ExibirMensagem("Confirma definir o entregador sem o valor inicial?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true, MessageBoxTamanho.Pequeno, true, false))
                {
                    return;
                }

                this.Entregador.ValorCarteiraEntregador = valor;
                EntidadesDAO.GravarValorCarteiraEntregador(this.Entregador);

                // The log entry is keyed by the person's code and records the new value in pt-BR
                // currency format, such as R$ 50,00.
                LogSQLDAO.Gravar(new()
                {
                    NomeTabela = "Entregadores",
                    PrimaryKey = this.Entregador.CodigoEntidade.ToString(),
                    TipoEventoLog = Domain.Entities.LogSQL.TipoEvento.Alteração,
                    Usuario = new()
                    {
                        CodigoUsuario = Parameters.Usuario.CodigoUsuario
                    },
                    Observacao = $"Valor inicial com o entregador definido para " + this.Entregador.ValorCarteiraEntregador.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))
                });

                // Reloading updates the wallet text box and the amount to account for, which
                // includes the wallet value.
                CarregarInformacoes();
            }
        }

        private void CarregarInformacoes()
        {
            List<Pedido> entregasFinalizadas = new();
            Title = Entregador.NomeEntidade;

            txtValorCarteiraEntregador.Text = Entregador.ValorCarteiraEntregador.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            List<Pedido> entregasAbertas = PedidosDAO.ListarDeliverys(Entregador.CodigoEntidade);
            entregasFinalizadas = PedidosDAO.ListarDeliveriesFinalizados(Historico.CodigoCaixaHistorico, Entregador.CodigoEntidade);

            foreach (Pedido p in entregasAbertas!)
            {
                // Open deliveries get ValorTotal recomputed as the third total of their items plus
                // the delivery fee; finished deliveries keep the value they were loaded with.
                Tuple<decimal, decimal, decimal> totais = PromocoesDAO.ObterValoresItens(PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, p.CodigoPedido));
                p.ValorTotal = totais.Item3 + p.TaxaEntrega;
            }

            Pagamentos = CaixasDAO.ListarMovimentacoesPorDelivery(Historico.CodigoCaixaHistorico, Entregador.CodigoEntidade);

            // Groups movements by payment method name and sums their Valor, keeping the first
            // movement's FormaPagamento for each group; the lookup always finds one, since the key
            // comes from that same group.
            List<Movimentacao> agrupamentoPagamentos = Pagamentos
           .GroupBy(x => x.FormaPagamento.NomeFormaPagamento)
           .Select(y => new Movimentacao
           {
               FormaPagamento = y.FirstOrDefault(a => a.FormaPagamento.NomeFormaPagamento == y.Key)!.FormaPagamento,
               Valor = y.Sum(b => b.Valor)
           }).ToList();

            // The open sum is taken before the finished deliveries are appended, so it counts only
            // open ones; the merged list then feeds the grid, newest first.
            decimal somaDeliverysAbertas = entregasAbertas.Sum(e => e.ValorTotal);
            entregasAbertas.AddRange(entregasFinalizadas!);
            decimal somaDeliverysFinalizadas = entregasFinalizadas.Sum(e => e.ValorTotal);

            Pagamentos = agrupamentoPagamentos;

            dgEntregas.ItemsSource = entregasAbertas.OrderByDescending(e => e.DataHoraPedido).ToList();
            dgTotais.ItemsSource = Pagamentos;

            this.lbValorEntregasAndamento.Content = "R$ " + somaDeliverysAbertas.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            this.lbValorEntregasConcluidas.Content = "R$ " + somaDeliverysFinalizadas.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            // The amount to account for is wallet plus open plus finished deliveries: wallet 50,
            // open 30 and finished 120 give R$ 200,00. The "N" format under pt-BR uses a dot for
            // thousands and a comma for decimals, so 1234.5 shows as 1.234,50.
            this.lbValorPrestacaoContas.Content = "R$ " + (Entregador.ValorCarteiraEntregador + somaDeliverysAbertas + somaDeliverysFinalizadas).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }
    }
}
