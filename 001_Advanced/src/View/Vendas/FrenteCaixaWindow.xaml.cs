/*
 * Part of the sales front-desk window. Its handlers turn keyboard shortcuts, button clicks, grid
 * clicks and tab changes into calls to the window's operations. They share some state: the focused
 * tab (TabItemFoco) and the current comanda, delivery and VellaVik order. A real tab switch resets
 * that state. On load, the window picks its state and default tab and then loads its data. On
 * closing, it stops the management timer and cancels the shared token source.
 * ListarItensVellaVikAsync fetches the items of the current VellaVik order over HTTP, maps them to
 * Pedido.Item and binds them to dgItens on the UI thread.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Serilog;
using Advanced.Domain.Entities.Vendas;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using Advanced.View.Vendas;
using LiveCharts;
using LiveCharts.Wpf;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using MessagingToolkit.QRCode.Codec;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Point = System.Drawing.Point;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Interação lógica para FrenteCaixaWindow.xam
    /// </summary>
    public partial class FrenteCaixaWindow : Window
    {
        /// <summary>
        /// Exibe os itens do delivery vellaVik nos campos informativos da aplicação
        /// </summary>
        private async Task ListarItensVellaVikAsync()
        {
            // Any exception is logged and passed to the error handler, and then control continues
            // below the catch. Loading is still finished and the grid is still bound to whatever
            // ItensVellaVik holds at that point.
            try
            {
                // The list is reset before the request, so the message path and the exception path
                // bind an empty list instead of the previous order's items. ItensVellaVik is only
                // reassigned after the mapping's ToList completes, so it stays empty if the
                // mapping throws.
                ItensVellaVik = new List<Pedido.Item>();

                // The query targets the configured VellaVik API base and uses the current order's
                // RegistroPedidoZTR as the order key.
                string UrlPedidoItemListarPorPedido = $"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/PedidoItem/ListarPorPedido?pedido={DeliveryVellaVik.RegistroPedidoZTR}";

                var retorno = await _client.GetAsync<List<PedidoItemVellaVik>>(UrlPedidoItemListarPorPedido);
                // A non-blank Mensagem is treated as a failed call. Loading ends, the grid gets
                // the empty list, the info panel refreshes, and the method returns before the
                // mapping runs.
                if (!string.IsNullOrWhiteSpace(retorno.Mensagem))
                {
                    Advanced.Functions.Auxiliar.FinalizarLoading();

                    // The ItemsSource assignment is marshalled through the application dispatcher
                    // so the grid is updated on the UI thread.
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        dgItens.ItemsSource = ItensVellaVik;
                    });

                    // The delivery info panel is refreshed even when no items were loaded.
                    await ExibirItensDeliveryInfosVellaVikAsync();
                    return;
                }

                // Each API item is flattened into a Pedido.Item. The price is PrecoPromocao only
                // when QuantidadePromocao is exactly 1, otherwise Preco. For example, with Preco
                // 30 and PrecoPromocao 25, a QuantidadePromocao of 1 gives 25 and a value of 2
                // gives 30. A complement's Subtotal is Quantidade times ValorComplemento, so 2 ×
                // 3.50 = 7.00. ValorComplementoOriginal keeps the fetched value, and IsCobradoStr
                // is "SIM" only when isCobrado equals 1. The size is carried only as its code
                // inside TamanhoPadrao.
                ItensVellaVik = retorno.Retorno.Select(i => new Pedido.Item
                {
                    CodigoItem = i.CodigoItem,
                    NomeMercadoriaAgrupamento = FormatarNomeMercadoriaPedido(i),
                    Quantidade = i.Quantidade,
                    Mercadoria = new Mercadoria
                    {
                        CodigoMercadoria = i.Mercadoria.CodigoMercadoria,
                        NomeMercadoria = i.Mercadoria.NomeMercadoria,
                        TamanhoPadrao = new Mercadoria.Tamanho
                        {
                            CodigoTamanho = i.RegistroTamanho
                        }
                    },
                    DataHoraItem = i.DataHoraItem,
                    Preco = i.QuantidadePromocao == 1 ? i.PrecoPromocao : i.Preco,
                    Observacao = i.Observacao,
                    Acrescimo = i.Acrescimo,
                    Complementos = i.Complementos.Select(c => new Complemento
                    {
                        CodigoComplemento = c.RegistroComplemento,
                        Quantidade = c.Quantidade,
                        isCobrado = c.isCobrado.ToString().IsBool(),
                        IsCobradoStr = c.isCobrado == 1 ? "SIM" : "NÃO",
                        ValorComplemento = c.ValorComplemento,
                        ValorComplementoOriginal = c.ValorComplemento,
                        Subtotal = c.Quantidade * c.ValorComplemento,
                        NomeComplemento = c.NomeComplemento
                    }).ToList(),
                    Observacoes = i.Observacoes.Select(c => new Observacao
                    {
                        CodigoObservacao = c.RegistroObservacao,
                        NomeObservacao = c.NomeObservacao
                    }).ToList(),
                    Mercadorias = i.Mercadorias.Select(c => new Mercadoria
                    {
                        CodigoMercadoria = c.CodigoMercadoria,
                        NomeMercadoria = c.NomeMercadoria
                    }).ToList()
                }).ToList();

                // Only when the complements/observations column is enabled in the configuration is
                // each item passed to PedidosDAO to build its summary text.
                if (Parametros.Configuracao.isExibirColunaComplementosObservacoesItensFrenteCaixa)
                {
                    foreach (var item in ItensVellaVik)
                    {
                        PedidosDAO.RecuperarStringComplementosObservacoesPorItem(item);
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is recorded with false as its flag, and the handler receives
                // ItensVellaVik as it stands at the moment of failure.
                ex.RecuperarErro(false);
                await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await _errorHandler.HandleErrorAsync(ex, "ListarItensVellaVikAsync", ItensVellaVik);
                });
            }

            // Reached after a successful mapping and after a caught exception, but not after the
            // early return above, which does its own cleanup.
            Advanced.Functions.Auxiliar.FinalizarLoading();

            //Exibe os itens
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                dgItens.ItemsSource = ItensVellaVik;
            });

            await ExibirItensDeliveryInfosVellaVikAsync();
        }

        /// <summary>
        /// Carrega a tela ao ser aberta
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In window mode the state is forced to Normal when the window loads.
            if (Parametros.Configuracao.isAbrirFrenteCaixaModoJanela)
                WindowState = WindowState.Normal;

            // Selects the tab whose header text equals the configured default tab. If none
            // matches, the current selection is kept. Changing SelectedItem here can raise
            // tabControl_SelectionChanged, which resets the current orders before
            // CarregarInformacoesAsync runs.
            tabControl.SelectedItem = tabControl.Items.Cast<TabItem>().FirstOrDefault(t => t.Header.ToString() == Parametros.Configuracao.AbaPadraoFrenteCaixa) ?? tabControl.SelectedItem;

            await CarregarInformacoesAsync();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The management timer is stopped only if it is running, so no further ticks fire
            // against a closing window.
            if (_timerGerenciamento.IsEnabled == true)
            {
                _timerGerenciamento.Stop();
            }

            // Signals cancellation to any work holding a token from this source.
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Eventos para as teclas de interação
        /// </summary>
        private async void Window_KeyDown(object sender, KeyEventArgs e)
        {
            //TROCA A TELA CORRENTE
            if (e.Key == Key.Tab)
            {
                // Only one branch of this else-if chain runs per key press. Asynchronous actions
                // are awaited, so each one finishes before the handler returns.
                AlterarTab();
            }

            else if (e.Key == Key.I)
            {
                await ImprimirConferenciaAsync();
            }

            else if (e.Key == Key.P)
            {
                await PesquisarPedido();
            }

            else if (e.Key == Key.F)
            {
                await FinalizarItensAsync();
            }


            //MARCA TODOS OS ITENS
            else if (e.Key == Key.M)
            {
                MarcarTodosItens();
            }

            //DESMARCAR TODOS OS ITENS
            else if (e.Key == Key.D)
            {
                DesmarcarTodosItens();
            }


            //ALTERA O ITEM SELECIONADO PARA UM NOVO PEDIDO
            else if (e.Key == Key.K)
            {
                await NovoPedidoAsync();
            }

            //ABRI A TELA DE ADICIONAR ITEM
            else if (e.Key == Key.N)
            {
                await NovoItemAsync();
            }

            //EXCLUI O ITEM MARCADO
            else if (e.Key == Key.E)
            {
                ExcluirItens();
            }

            //TRANSFERE OS ITENS
            else if (e.Key == Key.T)
            {
                await TransferirItensAsync();
            }

            else if (e.Key == Key.F5)
            {
                // F5 reloads the management data first and then restarts the VellaVik background
                // worker on the main window instance.
                await IniciarCarregamentoGerenciamentoAsync();
                var mainWindow = Functions.Functions.ObterWindow<MainWindow>();
                await mainWindow.IniciarBackgroundWorkerVellaVikAsync();
            }

            //FECHA A TELA ATUAL
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }

            //ALTERA O AGRUPAMENTO DOS ITENS
            else if (e.Key == Key.F2)
            {
                AlterarAgrupamentoItens();
            }

            //ABRE O CAIXA
            else if (e.Key == Key.F3)
            {
                AbrirCaixa();
            }

            //EXIBI AS OUTRAS OPCOES
            else if (e.Key == Key.F4)
            {
                await OutrasOpcoes();
            }

            //ACEITA O DELIVERY SELECIONADO
            else if (e.Key == Key.A)
            {
                await AceitarDeliveryAsync();
            }

            //REJEITA O DELIVERY SELECIONADO
            else if (e.Key == Key.R)
            {
                await RejeitarDeliveryAsync();
            }

            //COLOCA O FOCO NA BALANÇA
            else if (e.Key == Key.F6)
            {
                await RecuperarPesoBalancaAsync();
            }

            //MINIMIZA A TELA ATUAL
            else if (e.Key == Key.F12)
            {
                MinimizarTela();
            }

            else if (e.Key == Key.F7)
            {
                await TipoStatusPedidosOnline();
            }
        }

        /// <summary>
        /// Deixa a tela 100% visível
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // Opacity is restored to full whenever the window gains activation.
            this.Opacity = 1;
        }

        /// <summary>
        /// Each column's current rendered width is frozen as its minimum width, so the columns do
        /// not shrink below their current size when the window resizes. The mercadoria column gets
        /// 20 units of slack, and only if the result stays positive. For example, an ActualWidth of
        /// 300 gives a MinWidth of 280, while an ActualWidth of 15 leaves the minimum unchanged.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (dgItensColunaMercadoria.ActualWidth - 20 > 0)
                {
                    dgItensColunaMercadoria.MinWidth = dgItensColunaMercadoria.ActualWidth - 20;
                }

                dgItensColunaQtd.MinWidth = dgItensColunaQtd.ActualWidth;
                dgItensColunaPreco.MinWidth = dgItensColunaPreco.ActualWidth;
                dgItensColunaSubtotal.MinWidth = dgItensColunaSubtotal.ActualWidth;
                dgItensColunaInfo.MinWidth = dgItensColunaInfo.ActualWidth;
                dgItensColunaComplementosObservacoes.MinWidth = dgItensColunaComplementosObservacoes.ActualWidth;
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Opção para pausar ou iniciar a comunicação com os pedidos online
        /// </summary>
        private async void btnTipoStatusPedidosOnline_Click(object sender, RoutedEventArgs e)
        {
            await TipoStatusPedidosOnline();
        }

        private async void btnSincronizarBancoDadosVellaVik_Click(object sender, RoutedEventArgs e)
        {
            // A second synchronisation is not started while one is already flagged as running.
            if (Parametros.IsSincronizandoDadosVellaVik == true) return;

            bool enviarImagens = true;
            // The user is asked about sending images only when Parametros.IsDebug is set.
            // Otherwise images are always sent.
            if (Parametros.IsDebug)
            {
                enviarImagens = Auxiliar.ExibirMensagem("Deseja enviar as imagens das mercadorias?", "Envio de Imagens", MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true);
            }

            await _sincronizacao.SincronizarRegistrosVellaVik(enviarImagens);
        }

        /// <summary>
        /// Marca todos os itens listados
        /// </summary>
        private void chkMarcarTodos_Checked(object sender, RoutedEventArgs e)
        {
            MarcarTodosItens();
        }

        /// <summary>
        /// Desmarca todos os itens listados
        /// </summary>
        private void chkDesmarcarTodos_Unchecked(object sender, RoutedEventArgs e)
        {
            DesmarcarTodosItens();
        }

        /// <summary>
        /// Exibe a comanda selecionada pelo usuário
        /// </summary>
        private void lvwComandas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens unless the first selected entry is a Pedido. Its CodigoPedido drives
            // the display.
            if (lvwComandas.SelectedItems.Count == 0) return;
            if (lvwComandas.SelectedItems[0] is not Pedido comandaSelecionada) return;

            ExibirComanda(comandaSelecionada.CodigoPedido);
        }

        private async void lvwMercadoriasTicket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await ExibirProdutoPesquisadoTicketAsync();
        }

        /// <summary>
        /// Imprime a conferência da comanda
        /// </summary>
        private async void btnImprimirConferencia_Click(object sender, RoutedEventArgs e)
        {
            await ImprimirConferenciaAsync();
        }

        /// <summary>
        /// Cria um novo item
        /// </summary>
        private async void btnNovoPedido_Click(object sender, RoutedEventArgs e)
        {
            await NovoPedidoAsync();
        }

        /// <summary>
        /// Exclui o item marcado
        /// </summary>
        private void btnExcluirItens_Click(object sender, RoutedEventArgs e)
        {
            ExcluirItens();
        }

        /// <summary>
        /// Exibe as informações da mercadoria
        /// </summary>
        private void btnInformacoesItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On the VellaVik tab, item details are blocked while the shown delivery's status
                // is at or below Confirmado.
                if (TabItemFoco == tabVellaVik &&
                    Delivery.CodigoPedido != 0 && //Mais de uma conta está sendo aberta, desconsiderei e validei se não há nenhum pedido vellaVik sendo exibido
                    Delivery.StatusOnline <= StatusPedido.Confirmado)
                {
                    Auxiliar.ExibirMensagem("O delivery VellaVik precisa ser aceito para visualizar as informações do item.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao, 0, false);
                    return;
                }

                if (dgItens.SelectedItem is not Pedido.Item selectedItem) return;
                // Any open PedidoItemWindow is closed before a new modal one is opened for the
                // selected item.
                if (Auxiliar.IsAbertoWindow<PedidoItemWindow>())
                {
                    Functions.Functions.ObterWindow<PedidoItemWindow>().Close();
                }

                if (TabItemFoco == tabComandas)
                {
                    // ShowDialog blocks until the item window closes, so the comanda refresh below
                    // sees any changes made in it.
                    new PedidoItemWindow(selectedItem, Comanda, selectedItem.Mercadoria, true, 1, false).ShowDialog();

                    //Atualiza a comanda na aba "Comandas"
                    ExibirItensComanda();
                }
                else if (TabItemFoco == tabDeliverys)
                {
                    new PedidoItemWindow(selectedItem, Delivery, selectedItem.Mercadoria, true, 2, false).ShowDialog();
                }
                else if (TabItemFoco == tabVellaVik)
                {
                    new PedidoItemWindow(selectedItem, DeliveryVellaVik, selectedItem.Mercadoria, true, 2, false).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Exclui o item selecionado no PDV
        /// </summary>
        private async void btnExcluirItemPDV_Click(object sender, RoutedEventArgs e)
        {
            // The grid's current items are copied into a new list. Removing from the copy and
            // rebinding replaces the grid's source rather than editing the old collection.
            var itens = dgPDVItens.Items.Cast<Pedido.Item>().ToList() ?? new();
            // Starts as a blank item so the error handler always receives a non-null item, even
            // when the failure happens before a selection is read.
            var deletedItem = new Pedido.Item();

            try
            {
                //Obtem o item selecionado
                if (dgPDVItens.SelectedItem is not Pedido.Item selectedItem) return;
                deletedItem = selectedItem;
                itens.Remove(selectedItem);

                dgPDVItens.ItemsSource = itens;
                dgPDVItens.Items.Refresh();

                // The PDV total is recalculated from the new item list, and focus returns to the
                // code box for the next entry.
                AtualizarTotalPDV();
                txtPDVCodigoMercadoria.Focus();
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);

                await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await _errorHandler.HandleErrorAsync(ex, nameof(btnExcluirItemPDV_Click), itens, deletedItem);
                });
            }
        }

        /// <summary>
        /// Exclui o item selecionado no pedido Ticket
        /// </summary>
        private async void ExcluirItemTicket()
        {
            try
            {
                //Obtem o item selecionado
                if (dgItens.SelectedItem is not Pedido.Item selectedItem) return;


                // Uses the same copy, remove and rebind approach as the PDV grid.
                var itens = dgItens.Items.Cast<Pedido.Item>().ToList();
                itens.Remove(selectedItem);

                dgItens.ItemsSource = itens;
                dgItens.Items.Refresh();

                //Atualiza os valores
                var item = PromocoesDAO.ObterValoresItens(itens);
                // The total is the third value returned by ObterValoresItens, formatted as
                // Brazilian currency. For example, 12.5 is shown as "Total: R$ 12,50".
                lblTotal.Content = "Total: " + item.Item3.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);

                await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await _errorHandler.HandleErrorAsync(ex, nameof(ExcluirItemTicket), dgItens.Items.Cast<Pedido.Item>().ToList());
                });
            }
        }

        /// <summary>
        /// Marca e desmarca as linhas da listagem de itens
        /// </summary>
        private void dgItens_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking a row flips its IsMarcado flag. Refresh then re-reads the items so the
                // grid shows the new mark.
                if (dgItens.SelectedItem is not Pedido.Item selectedItem) return;
                selectedItem.IsMarcado = !selectedItem.IsMarcado;
                dgItens.Items.Refresh();
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Altera o agrupamento dos itens listados
        /// </summary>
        private void cboAgrupamento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ExibirItens();
        }

        /// <summary>
        /// Transfere os itens selecionados
        /// </summary>
        private async void btnTransferirItens_Click(object sender, RoutedEventArgs e)
        {
            await TransferirItensAsync();
        }

        /// <summary>
        /// Finaliza o pedido atual
        /// </summary>
        private async void btnFinalizarItens_Click(object sender, RoutedEventArgs e)
        {
            await FinalizarItensAsync();
        }

        /// <summary>
        /// Opção para alterar alguma informação extra do Pedido
        /// </summary>
        private void dgDeliverys_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Acts only when a delivery row is selected and the clicked cell belongs to a column
            // with a non-blank header.
            Pedido delivery = dgDeliverys.SelectedItem as Pedido;
            if (delivery == null) return;

            var colunaObjeto = (e.Source as DataGrid)?.CurrentColumn;
            if (colunaObjeto == null) return;

            string colunaNome = (e.Source as DataGrid)?.CurrentColumn.Header?.ToString()!;
            if (string.IsNullOrWhiteSpace(colunaNome))
            {
                return;
            }


            ExibirDelivery(delivery);
            // Only the column headed "E" triggers courier assignment. Clicks on other columns only
            // display the delivery.
            if (colunaNome == "E")  //Entregador
            {
                // A courier that is already set is replaced only after the user confirms.
                if (delivery.Entregador.CodigoEntidade != 0)
                {
                    var retorno = Auxiliar.ExibirMensagem($"O entregador do delivery {delivery.CodigoPedido} já foi definido, deseja alterar?", $"Delivery {delivery.CodigoPedido}", MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true);
                    if (retorno == false)
                        return;
                }

                // The candidates are the non-deleted entities returned by Listar(5), sorted by
                // name. If the list is empty, nothing is shown or saved.
                List<Entidade> listaEntregadores = EntidadesDAO.Listar(5).Where(e => e.IsExcluido == false).OrderBy(e => e.NomeEntidade).ToList();
                if (listaEntregadores.Count > 0)
                {
                    // Each key is the entry's position in the sorted list, so the index returned
                    // by ExibirOpcoes points straight back into listaEntregadores. For example,
                    // with two couriers the keys are 0 and 1, and choosing key 1 selects the
                    // second name.
                    var retornoEntregador = listaEntregadores.Select((entregador, index) => new { Index = index, Entregador = entregador.NomeEntidade })
                                            .ToDictionary(x => x.Index, x => x.Entregador);

                    //Exibe as opções
                    var retorno = Functions.Functions.ExibirOpcoes("Definir Entregador", retornoEntregador);
                    // Cancelling the choice leaves the delivery unchanged.
                    if (retorno.Item1 == false) return;

                    Delivery.Entregador.CodigoEntidade = listaEntregadores[retorno.Item2].CodigoEntidade;
                    Delivery.Entregador.NomeEntidade = listaEntregadores[retorno.Item2].NomeEntidade;

                    // The courier change is saved as an update to the deliveries table, and the
                    // grid is redrawn to show it.
                    PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, Delivery, isUpdate: true);
                    dgDeliverys.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Alterna entre as abas
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // SelectionChanged is a routed event, so selection changes in nested lists and combo
            // boxes also reach this handler. Comparing against TabItemFoco makes only a real tab
            // switch clear the labels, reset the comanda, delivery and VellaVik order, and re-run
            // VerificarTabs.
            if (TabItemFoco != (TabItem)tabControl.SelectedItem)
            {
                TabItemFoco = (TabItem)tabControl.SelectedItem;
                lblPedido.Content = lblPedidoInicio.Content = lblPedidoCliente.Content = string.Empty;
                Comanda = new();
                Delivery = new Pedido();
                DeliveryVellaVik = new Pedido();

                VerificarTabs();
            }
        }

        /// <summary>
        /// Fecha a tela atual
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opção para criar um novo item
        /// </summary>
        private async void btnNovoItem_Click(object sender, RoutedEventArgs e)
        {
            await NovoItemAsync();
        }

        /// <summary>
        /// Método para exibir as outras opções do sistema
        /// </summary>
        private async void btnOpcoes_Click(object sender, RoutedEventArgs e)
        {
            await OutrasOpcoes();
        }

        private void btnSenhaTickets_Click(object sender, RoutedEventArgs e)
        {
            // The label is updated after the modal password window closes. It shows "N/A" when no
            // ticket password is configured.
            SenhasTicketsWindow senhasTickets = new();
            senhasTickets.ShowDialog();

            string strSenhaTicket = Parametros.Configuracao.SenhaTickets;
            if (string.IsNullOrWhiteSpace(Parametros.Configuracao.SenhaTickets))
            {
                strSenhaTicket = "N/A";
            }

            lblSenhaTickets.Content = "Senha dos Tickets: " + strSenhaTicket;
        }

        /// <summary>
        /// Finaliza a aba PDV
        /// </summary>
        private void btnPDVFinalizarVenda_Click(object sender, RoutedEventArgs e)
        {
            FinalizarVendaPDV();
        }

        /// <summary>
        /// Grava o item na listagem de itens PDV
        /// </summary>
        private void btnPDVGravarItem_Click(object sender, RoutedEventArgs e)
        {
            GravarMercadoriaPDV();
            txtPDVCodigoMercadoria.Focus();
        }

        /// <summary>
        /// Eventos para as teclas de interação
        /// </summary>
        private void txtPDVCodigoMercadoria_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter and G both record the current item. Plus and minus work from either the main
            // keyboard or the numeric keypad to change the quantity.
            if (e.Key == Key.Enter) //GRAVA UM ITEM
            {
                GravarMercadoriaPDV();
            }
            else if (e.Key == Key.F)
            {
                FinalizarVendaPDV();
            }
            else if (e.Key == Key.M)
            {
                PesquisarMercadoriasPDV();
            }
            else if (e.Key == Key.Q)
            {
                SelecionarQuantidadePDV();
            }
            else if (e.Key == Key.I)
            {
                CancelarItemPDV();
            }
            else if (e.Key == Key.T)
            {
                SelecionarTabelaPrecoPDV();
            }
            else if (e.Key == Key.P)
            {
                PesquisarPrecoMercadoriaPDV();
            }
            else if (e.Key == Key.G)
            {
                GravarMercadoriaPDV();
            }
            else if (e.Key == Key.L)
            {
                LimparValoresPDV();
            }

            //Aumenta e diminui a quantidade na teclado numérico
            else if (e.Key == Key.OemPlus || e.Key == Key.Add)       //keypad +
            {
                AumentarQuantidadePDV();
            }
            else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)  //Keypad -
            {
                DiminuirQuantidadePDV();
            }
        }

        /// <summary>
        /// Pesquisa a mercadoria pelo nome
        /// </summary>
        private void btnPesquisarMercadoria_Click(object sender, RoutedEventArgs e)
        {
            // The button and the M key in the code box both open the same merchandise search.
            PesquisarMercadoriasPDV();
        }
    }
}
