/*
 * Handles an incoming VellaVik action for a delivery order in the cash-register window. Depending
 * on the action's status, it cancels, concludes or confirms the local delivery. Cancellation and
 * confirmation print with retries that the user controls. Afterwards it resets the shared action
 * state (AcaoVellaVik, DeliveryVellaVik, FinalizacaoVellaVik), reloads the management data and
 * clears IsUtilizandoAcaoVellaVik. The list shown in dgVellaVik and the Deliverys field are
 * rebuilt together, so they stay in sync after an order is removed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions.Impressao;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;

namespace Advanced.View.Vendas
{
    public partial class FrenteCaixaWindow
    {
        /// <summary>
        /// Shows the comanda conference and sends any exception to the error handler instead of
        /// letting it propagate to the caller.
        /// </summary>
        private async Task ImprimirConferenciaComandaAsync()
        {
            try
            {
                await VisualizarConferenciaComandaAsync();
            }
            catch (Exception ex)
            {
                // StartNew with an async lambda returns a nested task, so this await only waits
                // until the lambda returns its inner task, not until error handling has finished.
                await Task.Factory.StartNew(async () => await _errorHandler.HandleErrorAsync(ex, "ImprimirConferenciaComandaAsync", Comanda));
            }
        }

        /// <summary>
        /// The outer try/finally wraps an inner try/catch, so the reset and reload in the finally
        /// run after every path: an early return, a handled exception or normal completion.
        /// </summary>
        private async Task AtualizarStatusPedidoVellaVikAsync()
        {
            try
            {
                try
                {
                    //Sem delivery vinculado à ação não há o que atualizar
                    if (AcaoVellaVik.Delivery == null || AcaoVellaVik.Delivery.RegistroPedidoZTR == 0)
                    {
                        // The return still passes through the finally below, which resets the
                        // action and reloads, so no cleanup is skipped here.
                        IsUtilizandoAcaoVellaVik = false;
                        return;
                    }

                    // Status handling runs only when the action carries no return message; a
                    // non-blank Retorno skips it and is shown to the user in the finally instead.
                    if (string.IsNullOrWhiteSpace(AcaoVellaVik.Retorno))
                    {
                        // Normalising a whitespace-only value to empty keeps the finally from
                        // showing a blank message box.
                        AcaoVellaVik.Retorno = string.Empty;

                        if (AcaoVellaVik.Status == Domain.Entities.VellaVik.StatusPedido.Cancelado)
                        {
                            // Maps the external order registration to the local delivery code; a
                            // result of zero or less skips printing and deletion, and only the
                            // removal from the list below runs.
                            var codigoDelivery = PedidosDAO.RecuperarCodigoDeliveryZTR(AcaoVellaVik.Delivery.RegistroPedidoZTR);
                            if (codigoDelivery > 0)
                            {
                                var itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, codigoDelivery);
                                var delivery = Deliverys.FirstOrDefault(d => d.RegistroPedidoZTR == AcaoVellaVik.Delivery.RegistroPedidoZTR && d.IsVellaVik);

                                //Imprime o cancelamento dos itens somente enquanto o delivery ainda não avançou
                                if (delivery != null && (int)delivery.StatusOnline <= (int)Domain.Entities.VellaVik.StatusPedido.Confirmado)
                                {
                                    // Items are removed with the third argument false before the
                                    // cancellation print, then again with true after the order
                                    // itself is deleted further down.
                                    foreach (var item in itens)
                                    {
                                        PedidosDAO.ExcluirItem(PedidosDAO.NomeTabelaDeliverys, item, false);
                                    }

                                    // Seeding erro with a non-blank value forces the loop body to
                                    // run at least once; the loop ends when printing returns a
                                    // blank error or the user answers No.
                                    var erro = ".";
                                    Functions.Auxiliar.VerificarConsumirServidor();
                                    var tentarNovamente = true;
                                    while (!string.IsNullOrWhiteSpace(erro) && tentarNovamente)
                                    {
                                        erro = Functions.Impressao.Impressao.RealizarImpressoesPedidos(2, codigoDelivery, 0, true);
                                        if (!string.IsNullOrWhiteSpace(erro))
                                        {
                                            tentarNovamente = Functions.Auxiliar.ExibirMensagem("Impressão não foi sucedida, deseja tentar imprimir os itens novamente?\nDescrição: " + erro, Title, MessageBoxTipo.YesNo, MessageBoxImagem.Erro);
                                        }
                                    }
                                }

                                // The order, its items and its abatements are deleted whenever a
                                // local code exists, whether or not the cancellation was printed
                                // or skipped by the status check.
                                PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, codigoDelivery, Parametros.Usuario.CodigoUsuario);
                                foreach (var item in itens)
                                {
                                    PedidosDAO.ExcluirItem(PedidosDAO.NomeTabelaDeliverys, item, true);
                                }
                                AbatimentosDAO.Excluir(codigoDelivery, 1);
                            }

                            //Retira o delivery da lista
                            Deliverys = dgVellaVik.Items.Cast<Pedido>().Where(p => p.RegistroPedidoZTR != AcaoVellaVik.Delivery.RegistroPedidoZTR).ToList();
                            // The grid's current items, minus the cancelled registration, become
                            // both the backing list and the new ItemsSource, and the edited
                            // delivery is cleared.
                            dgVellaVik.ItemsSource = Deliverys;
                            DeliveryVellaVik = new Pedido();
                            LimparCampos();
                        }
                        else if (AcaoVellaVik.Status == Domain.Entities.VellaVik.StatusPedido.Concluido)
                        {
                            //Retira o delivery da lista
                            Deliverys = dgVellaVik.Items.Cast<Pedido>().Where(p => p.RegistroPedidoZTR != AcaoVellaVik.Delivery.RegistroPedidoZTR).ToList();
                            dgVellaVik.ItemsSource = Deliverys;
                            DeliveryVellaVik = new Pedido();
                            LimparCampos();
                        }
                        else if (AcaoVellaVik.Status == Domain.Entities.VellaVik.StatusPedido.Confirmado)
                        {
                            var codigoDelivery = PedidosDAO.RecuperarCodigoDeliveryZTR(AcaoVellaVik.Delivery.RegistroPedidoZTR);
                            var pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaDeliverys, codigoDelivery);
                            // If no local order is found for the registration, nothing is printed
                            // and the order is not finalized.
                            if (pedido.CodigoPedido > 0)
                            {
                                var erro = ".";
                                ImpressorasDAO.Recuperar(Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora);
                                var tentarNovamente = true;

                                //Imprime os itens do pedido
                                while (!string.IsNullOrWhiteSpace(erro) && tentarNovamente)
                                {
                                    // Same retry pattern as the cancellation print: it repeats
                                    // until printing succeeds or the user declines another
                                    // attempt.
                                    erro = Functions.Impressao.Impressao.RealizarImpressoesPedidos(2, pedido.CodigoPedido, 0, false);
                                    if (!string.IsNullOrWhiteSpace(erro))
                                    {
                                        tentarNovamente = Functions.Auxiliar.ExibirMensagem("Impressão não foi sucedida, deseja tentar imprimir os itens novamente?\nDescrição: " + erro, "Impressão de Itens", MessageBoxTipo.YesNo, MessageBoxImagem.Erro);
                                    }
                                }

                                // Totals are recomputed from the stored items: Item2 becomes the
                                // discount, and Item3 plus the delivery fee becomes the total. For
                                // example, Item3 of 50.00 with a 5.00 fee gives a ValorTotal of
                                // 55.00.
                                var valores = PromocoesDAO.ObterValoresItens(PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, pedido.CodigoPedido));
                                pedido.ValorDesconto = valores.Item2;
                                pedido.ValorTotal = valores.Item3 + pedido.TaxaEntrega;

                                var codigoImpressora = Parametros.Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora;
                                // With no VellaVik delivery printer configured (code 0), both the
                                // conference print and the local finalization are skipped.
                                if (!codigoImpressora.Equals(0))
                                {
                                    var parametrosConferencia = new ParametrosImpressaoConferencia
                                    {
                                        Tipo = "DELIVERY",
                                        CodigoPedido = pedido.CodigoPedido,
                                        ValorDesconto = pedido.ValorDesconto,
                                        NomeUsuario = Parametros.Usuario.NomeUsuario,
                                        IsImpressaoVellaVik = true
                                    };

                                    //Imprime a conferência do pedido
                                    erro = ".";
                                    // Both loop variables are reset because the item-print loop
                                    // above left erro blank or the user's answer as No.
                                    tentarNovamente = true;
                                    while (!string.IsNullOrWhiteSpace(erro) && tentarNovamente)
                                    {
                                        // The error comes back through the out parameter and is
                                        // tested by the loop condition.
                                        Functions.Impressao.Impressao.GerarImpressaoConferencia(parametrosConferencia, out erro);
                                        if (!string.IsNullOrWhiteSpace(erro))
                                        {
                                            tentarNovamente = Functions.Auxiliar.ExibirMensagem("Impressão não foi sucedida, deseja tentar imprimir a conferência novamente?\nDescrição: " + erro, "Impressão de Conferência", MessageBoxTipo.YesNo, MessageBoxImagem.Erro);
                                        }
                                    }

                                    // Finalization runs once the conference loop ends, whether it
                                    // printed successfully or the user gave up retrying.
                                    await FinalizarDeliveryVellaVikLocalAsync(pedido);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After logging, control falls through to the finally, so the action is still
                    // reset and the list is reloaded.
                    Functions.Auxiliar.RecuperarErro(ex, true);
                    await _errorHandler.HandleErrorAsync(ex, "AtualizarStatusPedidoVellaVikAsync", DeliveryVellaVik);
                }
            }
            finally
            {
                //Limpa o delivery em edição caso não seja o da ação
                if (AcaoVellaVik.Delivery?.RegistroPedidoZTR != DeliveryVellaVik.RegistroPedidoZTR)
                {
                    // Discards the delivery being edited when the action was for a different
                    // order; with no delivery on the action, the null-conditional makes the
                    // comparison true as well.
                    DeliveryVellaVik = new Pedido();
                    LimparCampos();
                }

                if (!string.IsNullOrWhiteSpace(AcaoVellaVik.Retorno))
                {
                    // Any return message is shown before the action object is replaced below.
                    Functions.Auxiliar.ExibirMensagem(AcaoVellaVik.Retorno, Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao);
                }

                // Fresh objects replace the finished action so the next incoming action starts
                // from an empty state.
                FinalizacaoVellaVik = new FinalizacaoPedido();
                AcaoVellaVik = new AcaoVellaVik();

                await IniciarCarregamentoGerenciamentoAsync();
                await Functions.Functions.ObterWindow<MainWindow>().IniciarBackgroundWorkerVellaVikAsync();

                // The flag is cleared only after both reloads have been awaited.
                IsUtilizandoAcaoVellaVik = false;
            }
        }
    }
}
