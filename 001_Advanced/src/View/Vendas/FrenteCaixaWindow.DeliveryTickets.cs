/*
 * Shows a selected delivery order and the ticket list in the checkout window, and runs the actions
 * on them: finishing, cancelling items, printing and grouping. ExibirDelivery fills the detail
 * panel from the shared Delivery field and then loads its items. ExibirItensDeliveryInfos reads
 * those items back from dgItens, so the grid must be filled first. Finishing or deleting resets
 * Delivery to a new empty order, reloads the management data and clears the fields, in that order.
 * Ticket methods work on whatever items dgItens currently holds, with no order of their own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using static Advanced.Functions.Auxiliar;
using static Advanced.Functions.Functions;

namespace Advanced.View.Vendas
{
    using static global::Advanced.Domain.Entities.Parametros;
    public partial class FrenteCaixaWindow
    {
        #region Delivery

        /// <summary>
        /// Fills the delivery panel for the given order and stores it in Delivery, which the other
        /// delivery methods read. The customer is fetched again by its code, so the panel shows the
        /// stored customer record rather than the one passed in.
        /// </summary>
        public void ExibirDelivery(Pedido del)
        {
            // Clears the previous order's fields first, so values not set below do not carry over
            // from it.
            LimparCampos();

            Delivery = del;
            Delivery.Entidade = EntidadesDAO.Recuperar(Delivery.Entidade.CodigoEntidade);

            lblPedido.Content = $"Delivery {del.CodigoPedido}";

            lblPedidoInicio.Content = $"FEITO EM {Delivery.DataHoraPedido:dd/MM/yyyy HH:mm}";
            if (!string.IsNullOrWhiteSpace(Delivery.Usuario.NomeUsuario))
            {
                lblPedidoInicio.Content += " POR " + Delivery.Usuario.NomeUsuario;
            }

            lblPedidoCliente.Content = "CLIENTE: " + Delivery.Entidade.NomeEntidade;

            lblPedidoCliente.Visibility = lblDeliveryEntregador.Visibility = Visibility.Visible;
            // The delivery person's line is only filled when the code is non-zero, so an order
            // with no delivery person keeps whatever text LimparCampos left.
            if(Delivery.Entregador.CodigoEntidade != 0)
            {
                lblDeliveryEntregador.Content = "ENTREGADOR: " + Delivery.Entregador.NomeEntidade;
            }

            // While the delivery panel is visible, the deliveries grid spans a single row.
            dgDeliverys.SetValue(Grid.RowSpanProperty, 1);
            gridDelivery.Visibility = brdgridDelivery.Visibility = Visibility.Visible;

            // The && binds tighter than ||, so this reads: pickup order, or (discount-delivery
            // setting on and no street name).
            if (Delivery.isRetiradaEstabelecimento || Configuracao.isUtilizarAbatimentoDelivery && string.IsNullOrWhiteSpace(Delivery.Endereco.NomeEndereco))
            {
                txtEnderecoDelivery.Text = "VAI RETIRAR NO LOCAL";
                txtEnderecoDelivery.FontSize = 20;
                txtEnderecoDelivery.FontWeight = FontWeights.Bold;
                txtEnderecoDelivery.Text.ToUpper();
            }
            else
            {
                // Builds "street, nº number"; neighbourhood and complement go to their own boxes,
                // with null shown as empty.
                txtEnderecoDelivery.Text = Delivery.Endereco.NomeEndereco + ", nº " + Delivery.Endereco.Numero;

                txtBairro.Text = Delivery.Endereco.Bairro ?? "";
                txtComplemento.Text = Delivery.Endereco.Complemento ?? "";

                txtEnderecoDelivery.FontWeight = FontWeights.SemiBold;
                if (!string.IsNullOrWhiteSpace(Delivery.Endereco.Complemento))
                {
                    txtEnderecoDelivery.Text = txtEnderecoDelivery.Text.ToUpper();
                }
                txtBairro.Text = txtBairro.Text.ToUpper();
                txtComplemento.Text = txtComplemento.Text.ToUpper();

                // Smaller fonts for longer addresses. Under 60 characters gets 15, 61 to 74 gets
                // 15, and longer text gets 13.
                if (txtEnderecoDelivery.Text.Length < 60)
                {
                    txtEnderecoDelivery.FontSize = 15;
                }
                else if (txtEnderecoDelivery.Text.Length > 60 && txtEnderecoDelivery.Text.Length < 75)
                {
                    txtEnderecoDelivery.FontSize = 15;
                }
                else
                {
                    txtEnderecoDelivery.FontSize = 13;

                    // Very long addresses are cut for display. A 200-character address keeps all
                    // 200 in the tooltip but shows the first 155 characters plus "...", 158 in
                    // all.
                    if (txtEnderecoDelivery.Text.Length > 156)
                    {
                        txtEnderecoDelivery.ToolTip = txtEnderecoDelivery.Text;
                        txtEnderecoDelivery.Text = txtEnderecoDelivery.Text.Substring(0, 155) + "...";
                    }
                }
            }
            ExibirBotoesDadosDelivery();

            // Default text for both boxes; the phone and scheduled-time steps below replace it
            // only when they have data.
            txtCelularDelivery.Text = txtOutrasInformacoesDelivery.Text = "NÃO INFORMADO";

            // Starts both payment boxes with the operator name; the payment form steps below may
            // replace each one.
            txtFormaPagamentoDelivery.Text = txtOperadoraTrocoDelivery.Text = Delivery.Operadora.NomeOperadora ?? "";

            // The delivery time is treated as unset when it is null or DateTime.MinValue, and its
            // label is hidden rather than collapsed, so the layout keeps its space.
            if (Delivery.DataHoraEntrega is not null && Delivery.DataHoraEntrega != DateTime.MinValue)
            {
                txtDataHoraEntrega.Visibility = lbDataHoraEntrega.Visibility = Visibility.Visible;
                txtDataHoraEntrega.Text = $"{Delivery.DataHoraEntrega:dd/MM/yyyy HH:mm:ss}";
            }
            else
            {
                txtDataHoraEntrega.Visibility = lbDataHoraEntrega.Visibility = Visibility.Hidden;
            }

            if (!string.IsNullOrWhiteSpace(Delivery.Entidade.Celular)) { txtCelularDelivery.Text = Delivery.Entidade.Celular; }
            // The shown phone ends up as the formatted number only when IsValidoCelular accepts
            // it; otherwise it is "NÃO INFORMADO".
            txtCelularDelivery.Text = Auxiliar.IsValidoCelular(Delivery.Entidade.Celular) ?
                                        Formatacao.FormatarCelular(Delivery.Entidade.Celular) : 
                                        "NÃO INFORMADO";

            ExibirBotoesDadosDelivery();

            // The WhatsApp button depends on the texts just set. It is hidden when no valid phone
            // was found or the order is a pickup.
            if (txtCelularDelivery.Text.Equals("NÃO INFORMADO", StringComparison.InvariantCultureIgnoreCase) || txtEnderecoDelivery.Text.Contains("VAI RETIRAR NO LOCAL"))
            {
                btnWhatssapConversa.Visibility = Visibility.Hidden;
            }
            else
            {
                btnWhatssapConversa.Visibility = Visibility.Visible;
            }

            if (Delivery.FormaPagamento.CodigoFormaPagamento != 0)
            {
                txtFormaPagamentoDelivery.Text = Delivery.FormaPagamento.NomeFormaPagamento.ToUpper();
            }
            txtFormaPagamentoDelivery.Foreground = new SolidColorBrush(Colors.DarkCyan);

            // Payment form code 1 turns the second box into a change field. It shows the change in
            // pt-BR currency, for example R$ 20,00, or says none is needed when ValorTroco is zero
            // or less.
            if (Delivery.FormaPagamento.CodigoFormaPagamento == 1)
            {
                txtLabelOperadoraTrocoDelivery.Text = "Valor Troco";

                txtOperadoraTrocoDelivery.Foreground = new SolidColorBrush(Colors.DarkCyan);
                if (Delivery.ValorTroco > 0)
                {
                    txtOperadoraTrocoDelivery.Text = Delivery.ValorTroco.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                else
                {
                    txtOperadoraTrocoDelivery.Text = "NÃO PRECISA DE TROCO";
                }
            }

            // Any payment form not named "Dinheiro" labels the second box as the operator, keeping
            // the operator name set earlier. For "Dinheiro" with an operator code, the name is
            // shown in upper case.
            if (Delivery.FormaPagamento.NomeFormaPagamento != "Dinheiro")
            {
                txtLabelOperadoraTrocoDelivery.Text = "Operadora:";
                txtOperadoraTrocoDelivery.Foreground = new SolidColorBrush(Colors.DarkCyan);
            }
            else if (Delivery.Operadora.CodigoOperadora != 0)
            {
                txtOperadoraTrocoDelivery.Text = Delivery.Operadora.NomeOperadora.ToUpper();
            }

            if (!string.IsNullOrWhiteSpace(Delivery.HoraEntrega))
            {
                txtOutrasInformacoesDelivery.Text = "ENTREGA PROGRAMADA PARA " + Delivery.HoraEntrega;
            }

            // Loads the items last, so the total shown includes the current order's delivery fee.
            ExibirItensDelivery();
        }

        /// <summary>
        /// Loads the current delivery's items into dgItens and refreshes the totals. It does
        /// nothing when no order is selected (code 0).
        /// </summary>
        private void ExibirItensDelivery()
        {
            if (Delivery.CodigoPedido == 0) { return; }

            List<Pedido.Item> itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, Delivery.CodigoPedido);

            // The per-item delete column only appears when the focused tab is the tickets tab.
            if (TabItemFoco.Name == tabTickets.Name)
            {
                dgItensColunaExcluir.Visibility = Visibility.Visible;
            }
            else
            {
                dgItensColunaExcluir.Visibility = Visibility.Collapsed;
            }

            // The grid must hold the new items before ExibirItensDeliveryInfos runs, because that
            // method reads them back from dgItens.Items.
            dgItens.ItemsSource = itens;
            ExibirItensDeliveryInfos();
        }

        /// <summary>
        /// Recomputes the delivery totals from the grid's items, then rebuilds the grid with the
        /// chosen grouping and restores each row's mark and expansion state.
        /// </summary>
        private void ExibirItensDeliveryInfos()
        {
            var List = dgItens.Items.Cast<Pedido.Item>().ToList();

            //Objeto Tuple (decimal valorTotal, decimal valorDesconto, decimal valorVendaLiquida)
            var valores = PromocoesDAO.ObterValoresItens(List);

            // The tuple is (total, discount, net). The order total is the net plus the delivery
            // fee: a net of 50.00 with a fee of 5.00 gives 55.00.
            Delivery.ValorDesconto = valores.Item2;
            Delivery.ValorTotal = valores.Item3 + Delivery.TaxaEntrega;

            lblTotal.Content = "Total: " + Delivery.ValorTotal.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));

            ListCollectionView itensPedidoAgrupado = null;
            // Combo index 1 groups by the grouping product name, index 2 by customer name. Any
            // other index leaves the list ungrouped.
            if (cboAgrupamento.SelectedIndex == 1)
            {
                itensPedidoAgrupado = new ListCollectionView(List.OrderBy(m => m.NomeMercadoriaAgrupamento).ToList());
                itensPedidoAgrupado.GroupDescriptions.Add(new PropertyGroupDescription("NomeMercadoriaAgrupamento"));
            }
            else if (cboAgrupamento.SelectedIndex == 2)
            {
                itensPedidoAgrupado = new ListCollectionView(List.OrderBy(m => m.NomeCliente).ToList());
                itensPedidoAgrupado.GroupDescriptions.Add(new PropertyGroupDescription("NomeCliente"));
            }

            if (itensPedidoAgrupado == null)
            {
                // Without grouping, the newest item, the one with the highest CodigoItem, comes
                // first.
                dgItens.ItemsSource = List.OrderByDescending(i => i.CodigoItem).ToList();
            }
            else
            {
                dgItens.ItemsSource = itensPedidoAgrupado;
            }

            // Rebuilding the source loses row state. An item gets its mark and expansion back only
            // when exactly one saved item matches both CodigoItem and RegistroPedido.
            foreach (Pedido.Item it in dgItens.Items)
            {
                List<Pedido.Item> selecionado = ItensSelecionadosDelivery.Where(i => i.CodigoItem == it.CodigoItem && i.RegistroPedido == it.RegistroPedido).ToList();
                if (selecionado.Count == 1)
                {
                    it.IsMarcado = selecionado[0].IsMarcado;
                    it.isExpanded = selecionado[0].isExpanded;
                }
            }
        }

        /// <summary>
        /// Finishes the selected delivery in one of three ways. With no items, it deletes the order
        /// after confirmation. With every item cancelled, it finalizes and then deletes the order.
        /// Otherwise it opens the finalization dialog.
        /// </summary>
        private async Task FinalizarDeliveryAsync()
        {
            //Caso delivery estiver igual a 0, aborta a finalização.
            if (Delivery.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                return;
            }

            var itens = dgItens.Items.Cast<Pedido.Item>().ToList();
            if (itens.Count == 0)
            {
                // An empty order is not finalized, only deleted. The view is reset only when the
                // delete succeeds.
                if (Auxiliar.ExibirMensagem($"Confirma finalizar o delivery {Delivery.CodigoPedido} sem itens?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, false))
                {
                    if (PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, Delivery.CodigoPedido, Parametros.Usuario.CodigoUsuario))
                    {
                        Delivery = new();
                        await IniciarCarregamentoGerenciamentoAsync();
                        LimparCampos();
                    }
                }
                return;
            }

            var qtdeCancelados = itens.Where(i => i.IsExcluido).Count();
            var qtdeItens = dgItens.Items.Cast<Pedido.Item>().ToList().Count;
            // Example: with 3 items all marked IsExcluido, the order is recorded as finalized and
            // then removed from the delivery table, without opening the dialog.
            if (qtdeCancelados == qtdeItens && qtdeCancelados > 0)
            {
                await PedidosDAO.FinalizarPedidoAsync(new()
                {
                    NomeTabela = PedidosDAO.NomeTabelaDeliverys,
                    Pedido = Delivery,
                    Itens = itens,
                    TipoPedido = TipoPedido.Deliverys
                }, IsEnvioOffline);

                if (PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, Delivery.CodigoPedido, Parametros.Usuario.CodigoUsuario))
                {
                    Delivery = new();
                    await IniciarCarregamentoGerenciamentoAsync();
                    LimparCampos();
                }
                return;
            }

            // Closes any finalization window already open, so only one works on an order at a
            // time.
            if (IsAbertoWindow<PedidoFinalizacaoWindow>())
            {
                ObterWindow<PedidoFinalizacaoWindow>().Close();
            }

            Window finalizacao = new PedidoFinalizacaoWindow(_client, Delivery, itens, TipoFinalizacao.Delivery);
            finalizacao.ShowDialog();

            // The view is reset only when IsBool accepts the dialog's result text. A cancelled
            // dialog leaves the delivery shown.
            if (IsBool(finalizacao.DialogResult.ToString()))
            {
                Delivery = new();
                await IniciarCarregamentoGerenciamentoAsync();
                LimparCampos();
            }
        }

        /// <summary>
        /// Cancels the marked items of the selected delivery after checks and confirmation, prints
        /// the cancellation, then reloads the items.
        /// </summary>
        private void ExcluirItensDelivery()
        {
            if (Delivery.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                return;
            }

            //Validar itens do grid.
            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem($"O delivery {Delivery.CodigoPedido} não possui itens para serem cancelados.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                return;
            }

            //Validar itens selecionados.
            if (dgItens.Items.Cast<Pedido.Item>().ToList().Where(i => i.IsMarcado).ToList().Count == 0)
            {
                Auxiliar.ExibirMensagem($"O delivery {Delivery.CodigoPedido} não possui itens marcados para serem cancelados.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                return;
            }

            if (!Auxiliar.ExibirMensagem($"Confirma cancelar os itens marcados do delivery {Delivery.CodigoPedido}?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, false))
            {
                return;
            }

            //Obter os itens selecionados.
            foreach (Pedido.Item item in dgItens.Items)
            {
                if (item.IsMarcado)
                {
                    // Links each item to the current order before the delete call. Items whose
                    // delete succeeds are unmarked, so a failed item stays marked for another try.
                    item.RegistroPedido = Delivery.CodigoPedido;
                    if (PedidosDAO.ExcluirItem(PedidosDAO.NomeTabelaDeliverys, item, false))
                    {
                        item.IsMarcado = false;
                    }
                }
            }

            // The "." value is only there so the print loop runs at least once. An empty return
            // means printing succeeded.
            var ret = ".";
            Auxiliar.VerificarConsumirServidor();

            var continuar = true;
            // Retries printing while it keeps failing and the user keeps choosing yes.
            while (!String.IsNullOrWhiteSpace(ret) && continuar)
            {
                ret = Impressao.RealizarImpressoesPedidos(2, Delivery.CodigoPedido, 0, true);
                if (!String.IsNullOrWhiteSpace(ret))
                {
                    continuar = Auxiliar.ExibirMensagem($"Impressão não foi sucedida, deseja tentar imprimir o cancelamento dos itens novamente?\nDescrição: {ret}", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true);
                }
            }

            //Atualizar itens do pedido.
            ExibirItensDelivery();
        }

        /// <summary>
        /// Prints the delivery check slip on the configured delivery printer, using the grid's
        /// current grouping.
        /// </summary>
        private void ImprimirConferenciaDelivery()
        {
            #region VALIDAÇÕES

            //Caso a impressora não esteja atribuida, aborta a impressão.
            if (Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora == 0)
            {
                Auxiliar.ExibirMensagem("A impressora de conferência não foi configurada.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false);
                return;
            }

            //Caso delivery estiver igual a 0, aborta a impressão.
            if (Delivery.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false);
                return;
            }

            #endregion

            //NÃO AGRUPAR POR ITEM x MERCADORIA = 0, AGRUPAR = 1, AGRUPAR CLIENTE = 2.
            int agrupamento = cboAgrupamento.SelectedIndex;
            // Turns the combo index into the print setting. Index 0 and index 1 both give 0, and
            // index 2 gives 1.
            if (agrupamento > 0)
            {
                agrupamento--;
            }

            var p = new ParametrosImpressaoConferencia
            {
                Agrupamento = agrupamento,
                Tipo = "DELIVERY",
                CodigoPedido = Delivery.CodigoPedido,
                ValorDesconto = Delivery.ValorDesconto,
                NomeUsuario = Parametros.Usuario.NomeUsuario,
                IsImpressaoVellaVik = true
            };

            var ret = ".";
            var continuar = true;
            // Same retry loop as the cancellation print: "." forces the first attempt, and each
            // failure asks whether to try again.
            while (!string.IsNullOrWhiteSpace(ret) && continuar)
            {
                Impressao.GerarImpressaoConferencia(p, out ret);
                if (!string.IsNullOrWhiteSpace(ret))
                {
                    continuar = Auxiliar.ExibirMensagem($"Impressão não foi sucedida, deseja tentar imprimir a conferência novamente?\nDescrição: {ret}", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true);
                }
            }
        }

        /// <summary>
        /// Steps the grouping combo forward. From 0 it goes to 1, and from 1 it goes to 2, which
        /// wraps back to 0.
        /// </summary>
        private void AlterarAgrupamentoItensDelivery()
        {
            int agropamento = cboAgrupamento.SelectedIndex;
            agropamento = agropamento + 1;

            if (agropamento == 2)
                agropamento = 0;

            cboAgrupamento.SelectedIndex = agropamento;
        }

        #endregion

        #region Tickets

        /// <summary>
        /// Sorts the current grid items newest first, stores them as the ticket selection and shows
        /// the total. Unlike the delivery total, this one is the net value from ObterValoresItens
        /// with no delivery fee.
        /// </summary>
        private void ExibirItensTickets()
        {
            ItensSelecionadosTickets = dgItens.Items.Cast<Pedido.Item>().ToList().OrderByDescending(i => i.CodigoItem).ToList();

            dgItens.ItemsSource = ItensSelecionadosTickets;
            var valores = PromocoesDAO.ObterValoresItens(ItensSelecionadosTickets);

            lblTotal.Content = "Total: " + valores.Item3.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        /// <summary>
        /// Sends the grid's items to the finalization dialog as tickets, with a new empty order.
        /// This needs a ticket printer set for the current user and at least one item.
        /// </summary>
        private void ImprimirTickets()
        {
            #region VALIDAÇÕES

            if (Parametros.Usuario.ImpressoraTicket.CodigoImpressora == 0)
            {
                Auxiliar.ExibirMensagem($"A impressora de tickets não foi configurada para o usuário atual.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                return;
            }

            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem("Não existem tickets para impressão.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                return;
            }

            #endregion

            if (IsAbertoWindow<PedidoFinalizacaoWindow>())
            {
                ObterWindow<PedidoFinalizacaoWindow>().Close();
            }

            Window finalizacao = new PedidoFinalizacaoWindow(_client, new Pedido(), dgItens.Items.Cast<Pedido.Item>().ToList(), TipoFinalizacao.Ticket);
            finalizacao.ShowDialog();

            // The fields are cleared only when the dialog's result passes IsBool.
            if (IsBool(finalizacao.DialogResult.ToString()))
            {
                LimparCampos();
            }
        }

        /// <summary>
        /// Clears all tickets through LimparCampos, but only after the user confirms.
        /// </summary>
        private void LimparTickets()
        {
            if (!Auxiliar.ExibirMensagem($"Confirma limpar todos os tickets?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true))
            {
                return;
            }

            LimparCampos();
        }
       
        #endregion
    }
}
