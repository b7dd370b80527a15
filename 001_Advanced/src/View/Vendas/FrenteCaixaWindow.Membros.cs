/*
 * Holds the state shared by the parts of the point-of-sale window: the comandas and deliveries,
 * goods, categories, selected items, the pending VellaVik action, and the tasks and 10-second
 * timer behind the periodic reloads. The constructor stores the services and hooks the timer to
 * IniciarCarregamentoGerenciamentoAsync. CarregarInformacoesAsync must run before the lists are
 * used: it fills them, builds the category grid, runs the first load and opens a cashier if none
 * is set. EnviarStatusPedidoVellaVikAsync posts a delivery status to the VellaVik API, mirrors a
 * successful status in the local delivery, and then closes the loading indicator.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Vendas;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Membros do Frente de Caixa que as outras partes da classe usam e que nenhuma delas declarava:
    /// construtor, campos, estado da tela e o carregamento/atualização das listas.
    /// </summary>
    public partial class FrenteCaixaWindow
    {
        private readonly ErrorHandler _errorHandler;
        private readonly SincronizacaoVellaVik _sincronizacao;
        /// <summary>
        /// Each tick, every 10 seconds while the timer runs, repeats the load that
        /// CarregarInformacoesAsync awaits once at the start.
        /// </summary>
        private readonly DispatcherTimer _timerGerenciamento = new() { Interval = TimeSpan.FromSeconds(10) };
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        public Pedido Comanda { get; set; } = new();
        public Pedido Delivery { get; set; } = new();
        public Pedido DeliveryVellaVik { get; set; } = new();
        private TabItem TabItemFoco { get; set; }
        private Mercadoria MercadoriaPDV { get; set; } = new();
        private List<Pedido> Comandas { get; set; } = new();
        private List<Pedido> Deliverys { get; set; } = new();
        private List<Pedido> ComandasCadastradas { get; set; } = new();
        private List<int> CodigosComandasAbertas { get; set; } = new();
        private List<Mercadoria> Mercadorias { get; set; } = new();
        private List<CategoriaMin> Categorias { get; set; } = new();
        private List<Pedido.Item> ItensVellaVik { get; set; } = new();
        private List<Pedido.Item> ItensSelecionadosTickets { get; set; } = new();
        private List<Pedido.Item> ItensSelecionadosDelivery { get; set; } = new();
        private List<Pedido.Item> ItensSelecionadosComanda { get; set; } = new();
        private AcaoVellaVik AcaoVellaVik { get; set; } = new();
        private FinalizacaoPedido FinalizacaoVellaVik { get; set; } = new();
        private bool IsUtilizandoAcaoVellaVik { get; set; }
        private bool IsEnvioOffline { get; } = Parametros.Configuracao.IsEnvioNotaOffline;
        private int MaiorComandaCadastrada { get; set; }
        private int QuantidadeComandasOcupadas { get; set; }
        private TipoFinalizacao RecebimentoPDV { get; } = TipoFinalizacao.PDV;
        private Task StatusPedidoTask { get; set; }
        /// <summary>
        /// Starts as a completed task, so code that checks or awaits it before the first load finds
        /// it finished rather than null, unlike StatusPedidoTask and ListarItensVellaVikTask, which
        /// start null.
        /// </summary>
        private Task GerenciamentoTask { get; set; } = Task.CompletedTask;
        private Task ListarItensVellaVikTask { get; set; }

        public FrenteCaixaWindow(HttpClientService httpClientService, ErrorHandler errorHandler, SincronizacaoVellaVik sincronizacao)
        {
            _client = httpClientService;
            _errorHandler = errorHandler;
            _sincronizacao = sincronizacao;
            _timerGerenciamento.Tick += async (s, e) => await IniciarCarregamentoGerenciamentoAsync();

            InitializeComponent();
        }

        /// <summary>
        /// Carrega as mercadorias, categorias e comandas cadastradas e atualiza as listas da tela.
        /// </summary>
        public async Task CarregarInformacoesAsync()
        {
            // Remembers the tab that is selected when loading begins.
            TabItemFoco = (TabItem)tabControl.SelectedItem;

            ComandasCadastradas = ConfiguracoesDAO.ListarComandasCadastradas();
            // A nonzero ComandaFinal in the configuration wins; otherwise the highest registered
            // code is used, and DefaultIfEmpty gives 0 when none are registered. For example,
            // codes 5, 12 and 30 with ComandaFinal 0 give 30, while ComandaFinal 50 gives 50.
            MaiorComandaCadastrada = Parametros.Configuracao.ComandaFinal != 0 ? Parametros.Configuracao.ComandaFinal : ComandasCadastradas.Select(c => c.CodigoPedido).DefaultIfEmpty().Max();

            Mercadorias = MercadoriasDAO.ListarPorTabelaPreco(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, true);
            // Copies each price as loaded from the default price table into PrecoOriginal before
            // anything here changes Preco.
            Mercadorias.ForEach(m => m.PrecoOriginal = m.Preco);
            Categorias = CategoriasDAO.ListarMin();
            // The Favoritas entry, with code -1, is placed ahead of the loaded categories in a new
            // list, so Categorias itself never contains it.
            dgCategoriasTickets.ItemsSource = new List<CategoriaMin> { new() { CodigoCategoria = -1, NomeCategoria = "Favoritas" } }.Concat(Categorias).ToList();

            // A blank or whitespace-only password is shown as N/A.
            lblSenhaTickets.Content = "Senha dos Tickets: " + (string.IsNullOrWhiteSpace(Parametros.Configuracao.SenhaTickets) ? "N/A" : Parametros.Configuracao.SenhaTickets);

            VerificarTabs();
            VerificarBotaoTipoStatusPedidosOnline();

            // Awaited, so the first comanda and delivery load finishes before AbrirCaixa may run.
            await IniciarCarregamentoGerenciamentoAsync();

            // A zero CodigoCaixaHistorico on the user's default cashier leads to AbrirCaixa.
            if (Parametros.Usuario.CaixaHistoricoPadrao.CodigoCaixaHistorico == 0)
                AbrirCaixa();
        }

        /// <summary>
        /// Atualiza as comandas e os deliverys (locais e VellaVik) exibidos.
        /// </summary>
        private Task IniciarGerenciamento()
        {
            ExibirComandas();
            ExibirDeliverys();

            // Deliverys is split by IsVellaVik between two grids; each tab header then counts the
            // rows of its grid, so local deliveries and VellaVik orders are shown and counted
            // apart.
            dgDeliverys.ItemsSource = Deliverys.Where(d => !d.IsVellaVik).ToList();
            dgVellaVik.ItemsSource = Deliverys.Where(d => d.IsVellaVik).ToList();
            tabDeliverys.Header = $"Deliverys ({dgDeliverys.Items.Count})";
            tabVellaVik.Header = $"VellaVik ({dgVellaVik.Items.Count})";

            // All the work above is synchronous; the returned task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Envia ao VellaVik o status da ação atual (aceitar, rejeitar, saiu para entrega/pronto, finalizar) e registra localmente.
        /// </summary>
        private async Task EnviarStatusPedidoVellaVikAsync()
        {
            // Set before the try, so it stays set even when the call below throws.
            IsUtilizandoAcaoVellaVik = true;
            try
            {
                // Only when accepting (EmPreparo), and only while no local delivery has this ZTR
                // record code (lookup gives 0), is the order first accepted locally with
                // ItensVellaVik; a repeated accept therefore does not create a second local
                // delivery.
                if (AcaoVellaVik.Status == StatusPedido.PedidoOnilne_EmPreparo && PedidosDAO.RecuperarCodigoDeliveryZTR(AcaoVellaVik.Delivery.RegistroPedidoZTR) == 0)
                {
                    DeliveryVellaVik = PedidosDAO.AceitarDeliveryVellaVik(AcaoVellaVik.Delivery, ItensVellaVik, false);
                }

                // The API answers with a message; the checks below treat an empty or blank
                // Mensagem as success.
                var retorno = await _client.PostAsync<int>($"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/Pedido/EnviarStatus", new EnviarStatusVellaVik
                {
                    CodigoPedido = AcaoVellaVik.Delivery.RegistroPedidoZTR,
                    Status = AcaoVellaVik.Status,
                    MotivoStatus = AcaoVellaVik.MotivoStatus
                });
                AcaoVellaVik.Retorno = retorno.Mensagem;

                // O status enviado fica com o delivery local: a próxima carga exibe os botões seguintes e o status.
                if (string.IsNullOrWhiteSpace(AcaoVellaVik.Retorno) && PedidosDAO.RecuperarCodigoDeliveryZTR(AcaoVellaVik.Delivery.RegistroPedidoZTR) > 0)
                {
                    AcaoVellaVik.Delivery.StatusOnline = AcaoVellaVik.Status;
                    PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, AcaoVellaVik.Delivery, true, true);
                }

                // On success with the Finalizado status, the order is finalized with
                // FinalizacaoVellaVik, sending offline if so configured, and the local delivery
                // row is deleted under the current user.
                if (string.IsNullOrWhiteSpace(AcaoVellaVik.Retorno) && AcaoVellaVik.Status == StatusPedido.PedidoOnline_Finalizado)
                {
                    await PedidosDAO.FinalizarPedidoAsync(FinalizacaoVellaVik, IsEnvioOffline);
                    PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, FinalizacaoVellaVik.Pedido.CodigoPedido, Parametros.Usuario.CodigoUsuario);
                }
            }
            catch (Exception ex)
            {
                // A failure stores its message in Retorno, so callers see it the same way as a
                // message returned by the API.
                AcaoVellaVik.Retorno = ex.Message;
                await _errorHandler.HandleErrorAsync(ex, nameof(EnviarStatusPedidoVellaVikAsync), AcaoVellaVik);
            }

            // Reached after success and after a caught exception alike, so the loading indicator
            // closes and the status is refreshed in both cases.
            Auxiliar.FinalizarLoading();
            await AtualizarStatusPedidoVellaVikAsync();
        }

        /// <summary>
        /// Lets a caller that cannot await start the display; exceptions from the awaited task are
        /// not returned to that caller.
        /// </summary>
        private async void MostrarPedidoVellaVik(Pedido pedido)
        {
            await ExibirDeliveryVellaVikAsync(pedido);
        }

        private Task ImprimirConferenciaDeliveryVellaVik()
        {
            // Returns the task from VisualizarConferenciaDeliveryVellaVikAsync as it is.
            return VisualizarConferenciaDeliveryVellaVikAsync();
        }
    }
}
