/*
 * Handles the comanda (tab) side of the cashier window: creating a comanda, finding one by code,
 * listing open comandas, and showing, marking, cancelling and grouping the items of the selected
 * one. The selected comanda is kept in the shared Comanda field. ExibirComanda loads it into
 * Comanda, and the item actions check Comanda.CodigoPedido, where 0 means none is selected.
 * Actions that change data go through PedidosDAO and then reload the display, through
 * ExibirItensComanda or IniciarCarregamentoGerenciamentoAsync. Printing is retried in a loop until
 * it returns no error text or the user declines to try again.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Advanced.View.Vendas
{
    public partial class FrenteCaixaWindow : Window
    {
        #region Comanda        
        /// <summary>
        /// Asks for confirmation only when isExibirConfirmacao is true. It then saves a new comanda
        /// under a free code from PedidosDAO, selects it and prints it. The success message shows
        /// when the user setting or isExibirMensagem asks for it. Nothing after the save runs if
        /// Gravar returns false.
        /// </summary>
        public async Task NovaComandaAsync(bool isExibirConfirmacao = true, string nomeCliente = "", bool isExibirMensagem = false)
        {
            if (isExibirConfirmacao && !Auxiliar.ExibirMensagem("Confirma criar uma nova comanda?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, false)) return;

            // The name is trimmed before saving, and the comanda is stamped with the current user
            // and the current local time.
            Pedido comanda = new Pedido
            {
                CodigoPedido = PedidosDAO.RecuperarCodigoComandaLivre(),
                DataHoraPedido = DateTime.Now,
                NomeCliente = nomeCliente.Trim(),
                Usuario = new UsuarioMin { CodigoUsuario = Parametros.Usuario.CodigoUsuario }
            };
            if (PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, comanda))
            {
                ExibirComanda(comanda.CodigoPedido);
                lvwComandas.Items.Refresh();
                // Starts as "." and not empty, so the print loop body runs at least once;
                // afterwards an empty or whitespace result means the print succeeded.
                string msgErro = ".";
                Auxiliar.VerificarConsumirServidor();
                bool bContinuarPerguntando = true;
                while (!string.IsNullOrWhiteSpace(msgErro) && bContinuarPerguntando)
                {
                    msgErro = Impressao.ImprimirComanda(comanda.CodigoPedido, comanda.DataHoraPedido, Parametros.Configuracao.ImpressoraComandas.CodigoImpressora, 0, 0);
                    if (!string.IsNullOrWhiteSpace(msgErro))
                    {
                        // A "No" answer ends the loop even though the print failed, and creation
                        // still completes.
                        bContinuarPerguntando = Auxiliar.ExibirMensagem("Impressão não foi sucedida, deseja tentar imprimir a comanda novamente?\nDescrição: " + msgErro, Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao);
                    }
                }
                // Reloads the management data after printing so the new comanda shows as occupied.
                await IniciarCarregamentoGerenciamentoAsync();
                if (Parametros.Usuario.isExibirMensagemTemporariaComandas || isExibirMensagem) Auxiliar.ExibirMensagem($"Comanda {comanda.CodigoPedido}", "A comanda foi criada com sucesso!", MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 3);
            }
        }

        private void PesquisarComanda()
        {
            // The typed text is converted by Auxiliar.IsInt, and a result of 0 is treated as
            // nothing entered, so nothing happens.
            int codigoComanda = Auxiliar.IsInt(Functions.Functions.ExibirInput("Digite o código da comanda:", Title).Item2);
            if (codigoComanda != 0)
            {
                // The code is checked against the comandas currently in the list, not against the
                // database, and the comanda opens only when exactly one list entry has that code.
                if (lvwComandas.Items.Cast<Pedido>().ToList().Where(c => c.CodigoPedido == codigoComanda).Count() == 1) ExibirComanda(codigoComanda);
                else Auxiliar.ExibirMensagem($"A comanda {codigoComanda} não existe.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            }
        }
        #endregion

        #region Exibicao
        /// <summary>
        /// Clears the total, items and header labels, then collapses the delivery panels: the
        /// delivery grids span two rows and their detail grids and borders are hidden.
        /// </summary>
        public void LimparCampos()
        {
            lblTotal.Content = "Total: R$ 0,00";
            dgItens.ItemsSource = null;
            lblPedido.Content = lblPedidoInicio.Content = lblPedidoCliente.Content = lblDeliveryEntregador.Content = string.Empty;
            Grid.SetRowSpan(dgDeliverys, 2);
            Grid.SetRowSpan(dgVellaVik, 2);
            gridDelivery.Visibility = gridDeliveryVellaVik.Visibility = brdgridDelivery.Visibility = brdgridPedidoVellaVik.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Adding items needs a selected comanda that is not blocked; PedidoWindow gets the current
        /// comanda together with the cached merchandise and category lists.
        /// </summary>
        private async Task NovoItemComandaAsync()
        {
            if (Comanda.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhuma comanda foi selecionada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            else if (Comanda.isBloqueado)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} está bloqueada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            Window janela = new PedidoWindow(Comanda, new Pedido(), MaiorComandaCadastrada, Mercadorias, Categorias);
            janela.ShowDialog();
            // DialogResult is a nullable bool, so its text is passed to Auxiliar.IsBool. The
            // comanda is reloaded only when that check accepts the result.
            if (Auxiliar.IsBool(janela.DialogResult.ToString()))
            {
                await IniciarCarregamentoGerenciamentoAsync();
                ExibirComanda(Comanda.CodigoPedido);
            }
        }

        /// <summary>
        /// Marks every item in the grid, including those shown inside groups when ItemsSource is a
        /// grouped view. Refresh redraws the rows so the new IsMarcado values appear.
        /// </summary>
        private void MarcarTodosItensComanda()
        {
            if (Comanda.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhuma comanda foi selecionada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            }
            else if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens para serem marcados.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            }
            else
            {
                foreach (Pedido.Item item in dgItens.ItemsSource)
                {
                    item.IsMarcado = true;
                }
                dgItens.Items.Refresh();
            }
        }

        /// <summary>
        /// Mirror of MarcarTodosItensComanda, with the same guards, clearing IsMarcado on every
        /// item.
        /// </summary>
        private void DesmarcarTodosItensComanda()
        {
            if (Comanda.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhuma comanda foi selecionada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            }
            else if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens para serem desmarcados.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            }
            else
            {
                foreach (Pedido.Item item in dgItens.ItemsSource)
                {
                    item.IsMarcado = false;
                }
                dgItens.Items.Refresh();
            }
        }

        /// <summary>
        /// Cancels the marked items of the selected comanda, then reprints and reloads it. The
        /// guards run in order: a comanda is selected, it is not blocked, it has items, and the
        /// deductions still fit the remaining total.
        /// </summary>
        private void ExcluirItensComanda()
        {
            if (Comanda.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Nenhuma comanda foi selecionada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            else if (Comanda.isBloqueado)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} está bloqueada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            else if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens para serem cancelados.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            List<Pedido.Item> itensMarcados = dgItens.Items.Cast<Pedido.Item>().Where(i => i.IsMarcado).ToList();
            // Total left after cancelling: the subtotals of items not yet excluded, minus the
            // marked subtotals. For example, items of 30 and 20 with the 20 marked leave 30. A
            // deduction of 25 then gives 5 and cancelling is allowed, while a deduction of 40
            // gives -10 and cancelling is refused.
            decimal totalPedido = dgItens.Items.Cast<Pedido.Item>().Where(x => !x.IsExcluido).Sum(x => x.Subtotal) - itensMarcados.Sum(x => x.Subtotal);
            decimal totalAbatidoPedido = AbatimentosDAO.ListaAbatimentos(Comanda.CodigoPedido, TipoFinalizacao.Comanda).Sum(x => x.ValorAbatido);
            bool bAbatidoMaiorQueTotal = totalPedido - totalAbatidoPedido < 0;

            if (bAbatidoMaiorQueTotal)
            {
                Auxiliar.ExibirMensagem("Comanda possui valores abatidos", "Movimentação Não Permitida", MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false);
                return;
            }
            if (itensMarcados.Count == 0)
            {
                Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens marcados para serem cancelados.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            if (!Auxiliar.ExibirMensagem($"Confirma cancelar os itens marcados da comanda {Comanda.CodigoPedido}?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, false)) return;

            // Each marked item is tied to the current comanda code before PedidosDAO.ExcluirItem.
            // Every item, marked or not, is left unmarked afterwards.
            foreach (Pedido.Item item in dgItens.ItemsSource)
            {
                if (item.IsMarcado)
                {
                    item.RegistroPedido = Comanda.CodigoPedido;
                    PedidosDAO.ExcluirItem(PedidosDAO.NomeTabelaComandas, item);
                }
                item.IsMarcado = false;
            }

            if (bAbatidoMaiorQueTotal)
            {
                AbatimentosDAO.ExcluirPorPedido(Comanda.CodigoPedido);
            }

            string msgErro = ".";
            Auxiliar.VerificarConsumirServidor();
            bool bContinuarPerguntando = true;
            while (!string.IsNullOrWhiteSpace(msgErro) && bContinuarPerguntando)
            {
                // Reprints the comanda's order through the comanda order type, with the same
                // retry-until-success-or-declined loop as comanda creation.
                msgErro = Impressao.RealizarImpressoesPedidos((int)TipoPedido.Comandas, Comanda.CodigoPedido, 0, true);
                if (!string.IsNullOrWhiteSpace(msgErro))
                {
                    bContinuarPerguntando = Auxiliar.ExibirMensagem("Impressão não foi sucedida, deseja tentar imprimir os itens novamente?\nDescrição: " + msgErro, Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao);
                }
            }
            ExibirItensComanda();
        }

        /// <summary>
        /// Builds the comanda list and the tab header. The legacy mode shows every registered
        /// comanda up to MaiorComandaCadastrada and flags the occupied ones. The new mode lists
        /// comandas straight from PedidosDAO.
        /// </summary>
        private void ExibirComandas()
        {
            try
            {
                if (!Parametros.Configuracao.isUtilizarNovasComandas)
                {
                    QuantidadeComandasOcupadas = 0;
                    Comandas =
                    ComandasCadastradas.Where(c => c.CodigoPedido <= MaiorComandaCadastrada).ToList();
                    // Codes of all occupied comandas. Each code that matches a registered comanda
                    // is removed as it is found, so the codes left afterwards are open comandas
                    // outside the registered range.
                    CodigosComandasAbertas = PedidosDAO.ListarCodigosComandasOcupadas();
                    for (int i = 0; i < Comandas.Count; i++)
                    {
                        Pedido c = Comandas[i];
                        bool isSoneca, isBloqueado;
                        // Clears the soneca, blocked and used flags on each refresh, so a comanda
                        // freed since the last pass no longer shows as occupied.
                        Comandas[i].isSoneca = isSoneca = Comandas[i].isBloqueado = isBloqueado = false;
                        c.isUtilizado = isSoneca;
                        if (CodigosComandasAbertas.Contains(Comandas[i].CodigoPedido))
                        {
                            QuantidadeComandasOcupadas++;
                            Comandas[i].isUtilizado = true;
                            CodigosComandasAbertas.Remove(Comandas[i].CodigoPedido);
                            Pedido comanda = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, Comandas[i].CodigoPedido);
                            Comandas[i].isBloqueado = comanda.isBloqueado;
                            // The soneca flag is copied only when a soneca time is configured;
                            // otherwise it stays false.
                            if (Parametros.Configuracao.TempoSoneca > 0) Comandas[i].isSoneca = comanda.isSoneca;
                        }
                    }
                    // Open comandas beyond the registered range are loaded one by one and added to
                    // the end of the list as used.
                    foreach (int codigoComandaAberta in CodigosComandasAbertas)
                    {
                        QuantidadeComandasOcupadas++;
                        Pedido comandaNova = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, codigoComandaAberta);
                        comandaNova.isUtilizado = true;
                        Comandas.Add(comandaNova);
                    }
                }
                else
                {
                    Comandas = PedidosDAO.ListarComandas();
                }
            }
            catch (Exception ex)
            {
                // On error the management timer is stopped before the error is reported. The list
                // below is still bound to whatever Comandas holds at that point.
                if (_timerGerenciamento.IsEnabled) _timerGerenciamento.Stop();
                Auxiliar.RecuperarErro(ex, true);
            }
            lvwComandas.ItemsSource = Comandas;
            lvwComandas.Items.Refresh();
            if (Parametros.Configuracao.isUtilizarNovasComandas)
            {
                tabComandas.Header = $"Comandas ({Comandas.Count})";
            }
            else
            {
                // In legacy mode the header shows occupied over total, for example "Comandas
                // (4/30)"; in new mode it shows only the count.
                tabComandas.Header = $"Comandas ({QuantidadeComandasOcupadas}/{lvwComandas.Items.Count})";
            }
        }

        /// <summary>
        /// Selects a comanda and fills its header and items. The button style is reset first and
        /// switched to the release style only for a blocked comanda.
        /// </summary>
        private void ExibirComanda(int codigoComanda)
        {
            btnImprimirConferencia.Style = (Style)FindResource("BotaoImprimirConferenciaFrenteCaixa");
            LimparCampos();

            lblPedido.Content = $"Comanda {codigoComanda}";

            Comanda = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, codigoComanda);

            if (Comanda.CodigoPedido != 0)
            {
                lblPedidoInicio.Content = $"ABERTA EM {Comanda.DataHoraPedido:dd/MM/yyyy HH:mm} POR {Comanda.Usuario.NomeUsuario}";
                lblPedidoCliente.Content = "CLIENTE: " + Comanda.NomeCliente;
                lblDeliveryEntregador.Visibility = Visibility.Hidden;
                lblPedidoCliente.Visibility = string.IsNullOrWhiteSpace(Comanda.NomeCliente) ? Visibility.Hidden : Visibility.Visible;
                if (Comanda.isBloqueado) btnImprimirConferencia.Style = (Style)FindResource("BotaoLiberarConferenciaFrenteCaixa");

                ExibirItensComanda();
            }

            // Set after the lookup, so Comanda carries the requested code even when Recuperar
            // returned a record whose code is 0.
            Comanda.CodigoPedido = codigoComanda;
        }

        /// <summary>
        /// Reloads the items of the selected comanda, computes the displayed total, applies the
        /// grouping chosen in cboAgrupamento and restores each item's saved selection state.
        /// </summary>
        public void ExibirItensComanda()
        {
            if (Comanda.CodigoPedido == 0) return;

            List<Pedido.Item> listaItens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, Comanda.CodigoPedido);

            decimal totalCouvert = PedidosDAO.ObterTotalCouvertArtistico(Comanda.CodigoPedido);
            (decimal estimativaDesconto, decimal descontoPromocao, decimal subtotalDesconto) = PromocoesDAO.ObterValoresItens(listaItens);
            // When a cover-charge merchandise is configured, the cover total is taken from the
            // non-excluded cover items and saved on the comanda. Discounts are then recomputed
            // without those items, so the promotion discount and the waiter fee leave the cover
            // charge out.
            if (Parametros.Configuracao.MercadoriaCouvertArtistico?.CodigoMercadoria > 0)
            {
                List<Pedido.Item> itensSemCouvert = listaItens.Where(x => !Auxiliar.IsItemCouvert(x)).ToList();
                totalCouvert = listaItens.Where(x => Auxiliar.IsItemCouvert(x) && !x.IsExcluido).Sum(t => t.Subtotal);

                if (Comanda.CodigoPedido != 0)
                {
                    Comanda.ValorCouvertArtistico = totalCouvert;
                    PedidosDAO.Gravar("Comandas", Comanda, true, true);
                }

                (estimativaDesconto, descontoPromocao, subtotalDesconto) = PromocoesDAO.ObterValoresItens(itensSemCouvert);
            }


            Comanda.ValorDesconto = descontoPromocao;
            // Waiter fee is a percentage of the discounted subtotal, rounded to two places; for
            // example, a rate of 10 on 50.00 gives 5.00.
            decimal valorGarcom = Math.Round(Parametros.Configuracao.TaxaGarcom / (decimal)100 * subtotalDesconto, 2);
            decimal totalAbatido = AbatimentosDAO.ListaAbatimentos(Comanda.CodigoPedido, TipoFinalizacao.Comanda).Sum(a => a.ValorAbatido);
            // Total = discounted subtotal + cover + waiter fee − deductions. The configured fixed
            // cover value is used when no cover items add up. For example, 50.00 + 0 cover + 5.00
            // fee − 20.00 deducted shows 35.00 plus the configured cover, formatted as currency.
            lblTotal.Content = $"Total: {subtotalDesconto + (totalCouvert == 0 ? Parametros.Configuracao.CouvertArtistico : totalCouvert) + valorGarcom - totalAbatido:C}";

            ListCollectionView agrupador = null;
            // Index 1 groups the items by merchandise grouping name and index 2 by customer name.
            // Each list is sorted by that key first so the groups appear in order.
            if (cboAgrupamento.SelectedIndex == 1)
            {
                agrupador = new ListCollectionView(listaItens.OrderBy(m => m.NomeMercadoriaAgrupamento).ToList())
                {
                    GroupDescriptions = { new PropertyGroupDescription("NomeMercadoriaAgrupamento") }
                };
            }
            else if (cboAgrupamento.SelectedIndex == 2)
            {
                agrupador = new ListCollectionView(listaItens.OrderBy(m => m.NomeCliente).ToList())
                {
                    GroupDescriptions = { new PropertyGroupDescription("NomeCliente") }
                };
            }

            // The delete column is visible only while the focused tab is the tickets tab.
            if (TabItemFoco.Name == tabTickets.Name)
            {
                dgItensColunaExcluir.Visibility = Visibility.Visible;
            }
            else
            {
                dgItensColunaExcluir.Visibility = Visibility.Collapsed;
            }

            if (agrupador == null)
            {
                // Without grouping, items are shown newest first, by descending CodigoItem.
                dgItens.ItemsSource = listaItens.OrderByDescending(i => i.CodigoItem).ToList();
            }
            else
            {
                dgItens.ItemsSource = agrupador;
            }

            // Copies the marked, expanded, finalization subtotal and people-count values from
            // ItensSelecionadosComanda onto the reloaded items. Items are matched by both
            // CodigoItem and RegistroPedido.
            foreach (Pedido.Item it in dgItens.Items)
            {
                Pedido.Item iSalvar = ItensSelecionadosComanda.FirstOrDefault(i => i.CodigoItem == it.CodigoItem && i.RegistroPedido == it.RegistroPedido);
                if (iSalvar != null)
                {
                    it.IsMarcado = iSalvar.IsMarcado;
                    it.isExpanded = iSalvar.isExpanded;
                    it.SubTotalFinalizacao = iSalvar.SubTotalFinalizacao;
                    it.QuantidadePessoas = iSalvar.QuantidadePessoas;
                }
            }
        }

        /// <summary>
        /// Steps the grouping choice round 0 → 1 → 2 → 0. Setting SelectedIndex is the only action
        /// taken here.
        /// </summary>
        private void AlterarAgrupamentoItensComanda()
        {
            int novoIndiceCombo = cboAgrupamento.SelectedIndex;
            novoIndiceCombo++;
            if (novoIndiceCombo == 3) novoIndiceCombo = 0;

            cboAgrupamento.SelectedIndex = novoIndiceCombo;
        }
        #endregion
    }
}
