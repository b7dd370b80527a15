/*
 * Runs the comanda and delivery actions of the point-of-sale window: moving marked items between
 * comandas, finalizing items, switching which comandas are listed, and creating, searching and
 * marking delivery orders. Each action reads the current selection from the shared Comanda or
 * Delivery object and the items bound to dgItens. It saves changes through PedidosDAO and
 * AbatimentosDAO, then reloads the screen with ExibirItensComanda or ExibirItensDelivery and
 * IniciarCarregamentoGerenciamentoAsync. Modal windows decide through DialogResult whether
 * reloading or printing follows, and printing is retried until it returns an empty result or the
 * user declines.
 */
using System;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository;
using Advanced.Repository.Vendas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Item = Advanced.Domain.Entities.Vendas.Pedido.Item;

namespace Advanced.View.Vendas
{
    public partial class FrenteCaixaWindow
    {
        /// <summary>
        /// Moves the marked items of the selected comanda to another one. The checks run in order,
        /// and each failure shows a message and returns before anything is written.
        /// </summary>
        private async Task TransferirItensComandaAsync()
        {
            if (Comanda.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhuma comanda foi selecionada.", Title);
                return;
            }

            if (Comanda.isBloqueado)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} está bloqueada.", Title);
                return;
            }

            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens para serem transferidos.", Title);
                return;
            }

            if (dgItens.Items.Cast<Item>().Where(i => i.IsMarcado && !i.IsExcluido).Count() == 0)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens marcados para serem transferidos.", Title);
                return;
            }

            // A result of 0 from the typed value ends the method silently, so cancelling the
            // prompt changes nothing.
            int novaComanda = Auxiliar.IsInt(Functions.Functions.ExibirInput("Digite a nova comanda:", $"Transferência de Itens da Comanda {Comanda.CodigoPedido}").Item2);

            if (novaComanda == 0)
                return;

            // The blocked state of the destination is read from the database before its existence
            // is checked against the comandas listed in lvwComandas.
            if (PedidosDAO.Recuperar("Comandas", novaComanda).isBloqueado)
            {
                Auxiliar.ExibirMensagem($"Não é possível transferir itens para essa comanda. Comanda {novaComanda} está bloqueada.", "Comanda Bloqueada");

                return;
            }

            if (lvwComandas.Items.Cast<Pedido>().ToList().Where(c => c.CodigoPedido == novaComanda).Count() == 0)
            {
                Auxiliar.ExibirMensagem($"A nova comanda {novaComanda} não existe.", Title);
                return;
            }

            if (Comanda.CodigoPedido == novaComanda)
            {
                Auxiliar.ExibirMensagem($"A nova comanda {novaComanda} é a mesma que a comanda atual {Comanda.CodigoPedido}.", Title);
                return;
            }

            // Amounts already deducted from the source comanda are compared below with the item
            // totals. Excluded items count in neither total.
            var vlrAbatido = AbatimentosDAO.ListaAbatimentos(Comanda.CodigoPedido, TipoFinalizacao.Comanda).Sum(x => x.ValorAbatido);

            var totalItensPedidos = dgItens.Items.Cast<Item>().Where(x => x.IsMarcado == false && !x.IsExcluido).Sum(x => x.Subtotal);

            var totalMarcado = dgItens.Items.Cast<Item>().Where(x => x.IsMarcado && !x.IsExcluido).Sum(x => x.Subtotal);

            // Example: 50 deducted, unmarked items worth 30 and marked items worth 20 gives 30 <
            // 50 with a marked total above zero, so the transfer is refused. With unmarked items
            // worth 60 it goes ahead.
            if (totalItensPedidos < vlrAbatido && totalMarcado > 0)
            {
                Auxiliar.ExibirMensagem($"Só é permitido a Transferencia de todos os itens dessa comanda. Há um valor abatido de {vlrAbatido:C2} na Comanda {Comanda.CodigoPedido}.", "Movimentação Não Permitida");
                return;
            }

            // A destination with no items gets a header record first, stamped with the current
            // time and user, so the transferred items have an order to belong to.
            if (PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, novaComanda).Count == 0)
            {
                PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, new Pedido
                {
                    CodigoPedido = novaComanda,
                    DataHoraPedido = DateTime.Now,
                    Usuario = new UsuarioMin
                    {
                        CodigoUsuario = Parametros.Usuario.CodigoUsuario
                    }
                });
            }

            List<Item> itensTransferidos = new List<Item>();
            foreach (Item item in dgItens.ItemsSource)
            {
                // Only IsMarcado is tested here, so marked items flagged as excluded are
                // transferred too.
                if (item.IsMarcado)
                {
                    PedidosDAO.TransferirItem(Comanda.CodigoPedido, item, novaComanda);
                    itensTransferidos.Add(item);
                }
            }

            // Deductions move only when every non-excluded item went to the new comanda and some
            // amount was deducted, so they stay with whichever comanda still holds the full order.
            if (itensTransferidos.Count(x => !x.IsExcluido) == dgItens.Items.Cast<Item>().Where(x => !x.IsExcluido).Count() && vlrAbatido > 0)
                AbatimentosDAO.TransferirAbatimento(Comanda.CodigoPedido, novaComanda);

            // Reloading the grid first lets the empty check see what is left. A source comanda
            // left with no items is deleted under the current user.
            ExibirItensComanda();

            if (dgItens.Items.Count == 0)
            {
                PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, Comanda.CodigoPedido, Parametros.Usuario.CodigoUsuario);
            }

            await IniciarCarregamentoGerenciamentoAsync();
        }

        private async Task FinalizarItensComandaAsync()
        {
            if (Comanda.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhuma comanda foi selecionada.", Title);
                return;
            }

            // An empty comanda is refused only when the new-comandas mode is off and its code is
            // not above MaiorComandaCadastrada. In any other case an empty comanda continues to
            // the steps below.
            if (dgItens.Items.Count == 0 && !Parametros.Configuracao.isUtilizarNovasComandas && (Comanda.CodigoPedido <= MaiorComandaCadastrada))
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens para serem finalizados.", Title);
                return;
            }

            var pedidosProdutos = dgItens.Items.Cast<Item>().ToList();

            var produtosSelecionados = pedidosProdutos.Where(i => i.IsMarcado).ToList();

            // Finalizing a marked excluded item is refused while any non-excluded item remains in
            // the comanda.
            if (pedidosProdutos.Count(i => i.IsExcluido && i.IsMarcado) > 0)
            {
                if (pedidosProdutos.Any(c => c.IsExcluido == false))
                {
                    Auxiliar.ExibirMensagem("Não é permitido finalizar item excluído", Title);
                    return;
                }
            }

            // When every item is excluded, which is also true for an empty list, the order is
            // finalized directly with no dialog, and the comanda is then cleared.
            if (pedidosProdutos.All(i => i.IsExcluido))
            {
                await PedidosDAO.FinalizarPedidoAsync(new FinalizacaoPedido()
                {
                    NomeTabela = PedidosDAO.NomeTabelaComandas,
                    Pedido = Comanda,
                    Itens = pedidosProdutos,
                    TipoPedido = TipoPedido.Comandas
                }, IsEnvioOffline, false);

                ExibirItensComanda();

                await LimparComandaFinalizacaoAsync();
                return;
            }
            
            // Any finalization window already open is closed so that only one works on the items.
            if (Auxiliar.IsAbertoWindow<PedidoFinalizacaoWindow>())
            {
                if (Functions.Functions.ObterWindow<PedidoFinalizacaoWindow>() is Window window)
                    window.Close();
            }

            // The marked items are passed, or all items when none is marked. The last argument is
            // true when the selection is partial or any item already has SubTotalFinalizacao > 0.
            // Example: 5 items with 2 marked passes those 2, with the flag true.
            Window wFinalizacao = new PedidoFinalizacaoWindow(_client, Comanda, (produtosSelecionados.Count == 0 ? pedidosProdutos : produtosSelecionados), TipoFinalizacao.Comanda, pedidosProdutos.Count != produtosSelecionados.Count || pedidosProdutos.Any(x => x.SubTotalFinalizacao > 0));
            wFinalizacao.ShowDialog();

            // Items are reloaded only after a confirmed dialog, and the comanda is cleared if
            // nothing remains. The grid is refreshed either way.
            if (wFinalizacao.DialogResult.GetValueOrDefault())
            {
                ExibirItensComanda();

                if (dgItens.Items.Count == 0)//se a comanda não tiver mais itens
                    await LimparComandaFinalizacaoAsync();
            }
            dgItens.Items.Refresh();
        }

        /// <summary>
        /// The record is deleted while Comanda still holds its code. Only after that are the
        /// selection and labels reset and Comanda replaced with a new Pedido.
        /// </summary>
        private async Task LimparComandaFinalizacaoAsync()
        {
            PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, Comanda.CodigoPedido, Parametros.Usuario.CodigoUsuario);
            lvwComandas.SelectedIndex = -1;
            lblPedido.Content = lblPedidoInicio.Content = lblPedidoCliente.Content = string.Empty;
            Comanda = new Pedido();
            await IniciarCarregamentoGerenciamentoAsync();
        }

        /// <summary>
        /// Writes the checkbox state to the isUtilizarNovasComandas setting and saves it before the
        /// tabs and lists are rebuilt and the MainWindow background worker is restarted. The label
        /// then names the opposite action.
        /// </summary>
        private async Task ToggleComandasAsync()
        {
            if (chkToggleComandasOcupadas.IsChecked.GetValueOrDefault())
            {
                Parametros.Configuracao.isUtilizarNovasComandas = true;
                ConfiguracoesDAO.Gravar(false);
                VerificarTabs();
                await IniciarCarregamentoGerenciamentoAsync();
                await Functions.Functions.ObterWindow<MainWindow>().IniciarBackgroundWorkerVellaVikAsync();
                lblToggleComandasOcupadas.Content = "Mostrar todas as comandas";
            }
            else
            {
                Parametros.Configuracao.isUtilizarNovasComandas = false;
                ConfiguracoesDAO.Gravar(false);
                VerificarTabs();
                await IniciarCarregamentoGerenciamentoAsync();
                await Functions.Functions.ObterWindow<MainWindow>().IniciarBackgroundWorkerVellaVikAsync();
                lblToggleComandasOcupadas.Content = "Mostrar somente comandas ocupadas";
            }
        }

        /// <summary>
        /// Adds items to the selected delivery through PedidoWindow. After a confirmed dialog the
        /// order is printed with type 2, then the lists are reloaded.
        /// </summary>
        private async Task NovoItemDeliveryAsync()
        {
            if (Delivery.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", Title);
                return;
            }

            Window wItem = new PedidoWindow(new Pedido(), Delivery, MaiorComandaCadastrada, Mercadorias, Categorias);

            wItem.ShowDialog();

            if (wItem.DialogResult.GetValueOrDefault())
            {
                // The non-empty start value makes the print loop run at least once. An empty or
                // whitespace result means the print succeeded, and a Yes/No answer from the user
                // decides whether to retry.
                string? retorno = ".";

                Auxiliar.VerificarConsumirServidor();

                bool tentarNovamente = true;

                while (!string.IsNullOrWhiteSpace(retorno) & tentarNovamente)//Realiazar impressão noa estações de pedido
                {
                    retorno = Impressao.RealizarImpressoesPedidos(2, Delivery.CodigoPedido);

                    if (!string.IsNullOrWhiteSpace(retorno))
                    {
                        tentarNovamente = Auxiliar.ExibirMensagem("Impressão não foi sucedida, deseja tentar imprimir os itens novamente?\nDescrição: " + retorno, Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao);
                    }
                }

                await IniciarCarregamentoGerenciamentoAsync();

                ExibirItensDelivery();
            }
        }

        /// <summary>
        /// Looks the typed code up among the deliveries shown in dgDeliverys. Only a single match
        /// is opened, so no match and duplicate matches both give the "does not exist" message.
        /// </summary>
        private void PesquisarDelivery()
        {
            int codigoDelivery = Auxiliar.IsInt(Functions.Functions.ExibirInput("Digite o código do delivery:", Title).Item2);
            if (codigoDelivery != 0)
            {
                var deliverys = dgDeliverys.Items.Cast<Pedido>().ToList().Where(d => d.CodigoPedido == codigoDelivery).ToList();

                if (deliverys.Count == 1)
                {
                    ExibirDelivery(deliverys[0]);
                }
                else
                    Auxiliar.ExibirMensagem($"O delivery {codigoDelivery} não existe.", Title);
            }
        }

        /// <summary>
        /// Creates a delivery from an empty order. When the dialog is confirmed, the Delivery it
        /// produced becomes the current one.
        /// </summary>
        private async Task NovoDeliveryAsync()
        {
            var wPedido = new PedidoWindow(new Pedido(), new Pedido(), MaiorComandaCadastrada, Mercadorias, Categorias);

            if (wPedido.ShowDialog().GetValueOrDefault())
            {
                Delivery = wPedido.Delivery;

                // Pickup orders print with type 1 and every other order with type 2, using the
                // same retry loop as above.
                int tipoImpressao = Delivery.isRetiradaEstabelecimento ? 1 : 2;

                string? retorno = ".";

                Auxiliar.VerificarConsumirServidor();

                bool tentarNovamente = true;

                while (!string.IsNullOrWhiteSpace(retorno) & tentarNovamente)//Realiazar impressão noa estações de pedido
                {
                    retorno = Impressao.RealizarImpressoesPedidos(tipoImpressao, Delivery.CodigoPedido);

                    if (!string.IsNullOrWhiteSpace(retorno))
                    {
                        tentarNovamente = Auxiliar.ExibirMensagem("Impressão não foi sucedida, deseja tentar imprimir os itens novamente?\nDescrição: " + retorno, Title, MessageBoxTipo.YesNo, MessageBoxImagem.Atencao);
                    }
                }

                await IniciarCarregamentoGerenciamentoAsync();

                ExibirItensDelivery();
            }
        }

        /// <summary>
        /// Replaces the Deliverys collection with a fresh list from PedidosDAO.
        /// </summary>
        private void ExibirDeliverys()
        {
            Deliverys = PedidosDAO.ListarDeliverys();
        }

        /// <summary>
        /// Sets IsMarcado on every bound item in place. The grid is then refreshed so the changed
        /// flags are shown.
        /// </summary>
        private void MarcarTodosItensDelivery()
        {
            if (Delivery.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", Title);
                return;
            }

            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem($"O delivery {Delivery.CodigoPedido} não possui itens para serem marcados.", Title);
                return;
            }

            foreach (Item item in dgItens.ItemsSource)
            {
                item.IsMarcado = true;
            }

            dgItens.Items.Refresh();
        }

        /// <summary>
        /// Mirror of MarcarTodosItensDelivery: it makes the same checks and clears IsMarcado on
        /// every bound item.
        /// </summary>
        private void DesmarcarTodosItensDelivery()
        {
            if (Delivery.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", Title);
                return;
            }

            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem($"O delivery {Delivery.CodigoPedido} não possui itens para serem desmarcados.", Title);
                return;
            }

            foreach (Item item in dgItens.ItemsSource)
            {
                item.IsMarcado = false;
            }

            dgItens.Items.Refresh();
        }

        /// <summary>
        /// Compares the address text with a fixed pickup phrase, ignoring case. On a match it hides
        /// the map, WhatsApp, neighbourhood, phone and complement controls, and otherwise it shows
        /// them.
        /// </summary>
        public void ExibirBotoesDadosDelivery()
        {
            if (txtEnderecoDelivery.Text.Equals("vai retirar no local", StringComparison.InvariantCultureIgnoreCase))
            {
                btnAbrirGogleMap.Visibility = btnWhatssapConversa.Visibility = txtBairro.Visibility = txtCelularDelivery.Visibility = txtComplemento.Visibility = Visibility.Hidden;
            }
            else
            {
                btnAbrirGogleMap.Visibility = btnWhatssapConversa.Visibility = txtBairro.Visibility = txtCelularDelivery.Visibility = txtComplemento.Visibility = Visibility.Visible;
            }
        }
    }
}
