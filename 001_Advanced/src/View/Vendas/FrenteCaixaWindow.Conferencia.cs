/*
 * Prints conference receipts for the window's selected comanda or VellaVik delivery, and lets the
 * user assign a delivery person from the VellaVik grid. Both print methods check the printer
 * configuration and the current selection, build a ParametrosImpressaoConferencia, and call
 * Impressao.GerarImpressaoConferencia repeatedly until it returns a blank message or the user
 * declines a retry. The comanda path saves the comanda with the chosen waiter fee before printing
 * and may lock it after a successful print, then reloads the management view. The delivery path
 * finalizes the delivery locally after the print loop. All of them read the window's Comanda,
 * DeliveryVellaVik and dgItens state, so the order has to be loaded into the grid before they run.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Vendas;
using static Advanced.Domain.Entities.Vendas.Pedido;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Advanced.View.Vendas
{
    public partial class FrenteCaixaWindow : Window
    {

        /// <summary>
        /// Prints the comanda conference, or unlocks the comanda if it is already locked. Any
        /// exception is passed to Auxiliar.GerenciarErroAsync instead of being raised to the
        /// caller.
        /// </summary>
        private async Task VisualizarConferenciaComandaAsync() {
            try {
                if (Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora == 0) {
                    Auxiliar.ExibirMensagem("A impressora de conferência não foi configurada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                    return;
                }
                if (Comanda.CodigoPedido == 0) {
                    Auxiliar.ExibirMensagem("Nenhuma comanda foi selecionada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
                    return;
                }
                // If the user confirms on a locked comanda, the method only unlocks it and reloads
                // the view. Nothing is printed, so the user has to run this again to print.
                if (Comanda.isBloqueado) {
                    if (!Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} está bloqueada. Deseja realmente desbloqueá-la?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao)) {
                        return;
                    }
                    PedidosDAO.DesconfirmarImpressaoConferenciaComanda(Comanda.CodigoPedido);
                    await IniciarCarregamentoGerenciamentoAsync();
                    return;
                }
                // isVazia becomes true when the grid is empty or when every item is marked
                // excluded. In that case the waiter fee question is skipped and Comanda.TaxaGarcom
                // is left unchanged.
                Boolean isVazia = false;
                if (dgItens.Items.Count == 0) {
                    isVazia = true;
                    if (!Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens. Deseja realmente imprimir?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao)) {
                        return;
                    }
                }
                else if (dgItens.Items.Cast<Item>().Where(i => i.IsExcluido == false).ToList().Count == 0) {
                    isVazia = true;
                    if (!Auxiliar.ExibirMensagem($"A comanda {Comanda.CodigoPedido} não possui itens. Deseja realmente imprimir?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao)) {
                        return;
                    }
                }
                // The answer is written into Comanda itself, so the save below and the print
                // parameters both carry the fee. Answering no stores 0.
                if (Parametros.Configuracao.TaxaGarcom > 0 && !isVazia) {
                    if (!Auxiliar.ExibirMensagem($"Deseja considerar a taxa do garçom para a conferência?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true)) {
                        Comanda.TaxaGarcom = 0;
                    }
                    else {
                        Comanda.TaxaGarcom = Parametros.Configuracao.TaxaGarcom;
                    }
                }
                // Saves the comanda, including the fee just chosen, before anything is sent to the
                // printer.
                PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, Comanda, true, false);
                // Starting at "." rather than blank makes the retry loop run at least once. A
                // blank or whitespace return from the printer call means success.
                String retorno = ".";
                String itens = String.Empty;
                // Only the marked items are printed. If none are marked, every grid row is used,
                // excluded rows included. Codes 12 and 15 produce "12,15".
                List<Item> lItens = dgItens.Items.Cast<Item>().Where(i => i.IsMarcado == true).ToList();
                if (lItens.Count == 0) lItens = dgItens.Items.Cast<Item>().ToList();
                foreach (Item i in lItens) {
                    if (!String.IsNullOrWhiteSpace(itens)) {
                        itens += ",";
                    }
                    itens += i.CodigoItem;
                }
                // Grid grouping index shifts down by one, but indexes 0 and 1 both become 0. Index
                // 3, for example, is sent as 2.
                Int32 agrupamento = cboAgrupamento.SelectedIndex;
                if (agrupamento > 0) {
                    agrupamento--;
                }
                // The cover charge starts from the comanda's stored value. When a cover
                // merchandise is configured, it is replaced by the sum of Subtotal over the
                // non-excluded items of that merchandise. For items of 10 and 15 that gives 25. A
                // sum of 0 falls back to the stored value.
                Decimal total = 0;
                if (Comanda.CodigoPedido != 0 && Comanda.ValorCouvertArtistico > 0) {
                    total = Comanda.ValorCouvertArtistico;
                }
                if (Parametros.Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria != 0) {
                    total = dgItens.Items.Cast<Item>().Where(i => i.IsExcluido == false).Where(x => x.Mercadoria.CodigoMercadoria == Parametros.Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria).ToList().Sum(x => x.Subtotal);
                    total = total == 0 ? Comanda.ValorCouvertArtistico : total;
                }
                ParametrosImpressaoConferencia parametrosImpressao = new ParametrosImpressaoConferencia {
                    Tipo = "COMANDA",
                    Agrupamento = agrupamento,
                    CodigoPedido = Comanda.CodigoPedido,
                    Itens = itens,
                    ValorDesconto = Comanda.ValorDesconto,
                    ValorCouvertArtistico = total,
                    NomeUsuario = Parametros.Usuario.NomeUsuario,
                    TaxaGarcom = Comanda.TaxaGarcom
                };
                // Keeps printing while the printer returns a message and the user keeps choosing
                // to retry. If the user says no, the loop ends with retorno still non-blank.
                Boolean isTentar = true;
                while (!String.IsNullOrWhiteSpace(retorno) && isTentar) {
                    Impressao.GerarImpressaoConferencia(parametrosImpressao, out retorno);
                    if (!String.IsNullOrWhiteSpace(retorno)) {
                        isTentar = Auxiliar.ExibirMensagem($"Impressão não foi sucedida, deseja tentar imprimir a conferência novamente?\nDescrição: {retorno}", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true);
                    }
                }
                // The comanda is locked only after a successful print, when locking is enabled,
                // and when the grid has at least one row. That row count includes excluded items.
                if (String.IsNullOrWhiteSpace(retorno) && Parametros.Configuracao.isBloquearComandaImpressaoConferencia && dgItens.Items.Cast<Item>().ToList().Count > 0) {
                    PedidosDAO.ConfirmarImpressaoConferenciaComanda(Comanda.CodigoPedido);
                    await IniciarCarregamentoGerenciamentoAsync();
                }
            }
            catch (Exception ex) {
                // Error handling is marshalled onto the UI dispatcher.
                _ = await Application.Current.Dispatcher.InvokeAsync(async () => await Auxiliar.GerenciarErroAsync(ex));
            }
        }

        /// <summary>
        /// Prints the conference for the selected VellaVik delivery. Unlike the comanda path, it
        /// has no try/catch.
        /// </summary>
        private async Task VisualizarConferenciaDeliveryVellaVikAsync() {
            if (Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora == 0) {
                Auxiliar.ExibirMensagem("A impressora de conferência não foi configurada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            if (DeliveryVellaVik.CodigoPedido == 0) {
                Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            // The status must be strictly greater than Aceito. A delivery that is exactly Aceito
            // is rejected.
            if (DeliveryVellaVik.StatusOnline <= StatusPedido.Aceito) {
                Auxiliar.ExibirMensagem("O delivery VellaVik precisa ser aceito para imprimir a conferência.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            // With no rows loaded, the selection and fields are cleared, and the user must click
            // the delivery row again to load its items.
            if (dgItens.Items.Cast<Item>().ToList().Count == 0) {
                DeliveryVellaVik = new Pedido();
                LimparCampos();
                Auxiliar.ExibirMensagem("O delivery está sem itens. Por favor, clique novamente na linha do delivery para realizar a listagem.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            // Only the order code, discount and user name are set. The fields that select items
            // and grouping keep their defaults.
            ParametrosImpressaoConferencia parametrosImpressao = new ParametrosImpressaoConferencia {
                Tipo = "DELIVERY",
                CodigoPedido = DeliveryVellaVik.CodigoPedido,
                ValorDesconto = DeliveryVellaVik.ValorDesconto,
                NomeUsuario = Parametros.Usuario.NomeUsuario
            };
            String retorno = ".";
            Boolean isOk = true;
            while (!String.IsNullOrWhiteSpace(retorno) && isOk) {
                Impressao.GerarImpressaoConferencia(parametrosImpressao, out retorno);
                if (!String.IsNullOrWhiteSpace(retorno)) {
                    isOk = Auxiliar.ExibirMensagem($"Impressão não foi sucedida, deseja tentar imprimir a conferência novamente?\nDescrição: {retorno}", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true);
                }
            }
            // Finalization runs once the loop ends, whether it ended on success or because the
            // user declined a retry.
            await FinalizarDeliveryVellaVikLocalAsync(DeliveryVellaVik);
        }

        /// <summary>
        /// A right-click first loads the selected delivery into the window. If the clicked column's
        /// header is "E", the user can then choose a delivery person.
        /// </summary>
        private async void dgVellaVikLinha_PreviewMouseRightButtonDown(Object sender, MouseButtonEventArgs e) {
            Object obj = dgVellaVik.SelectedItem;
            Pedido pedido = obj as Pedido;
            if (pedido != null) {
                await ExibirDeliveryVellaVikAsync(pedido);
                if (e.Source is DataGrid linha && linha != null) {
                    if (linha.CurrentColumn != null) {
                        if ((e.Source as DataGrid)?.CurrentColumn.Header?.ToString() == "E") {
                            // If a delivery person is already set, the user must confirm before it
                            // is replaced.
                            if (pedido.Entregador.CodigoEntidade != 0) {
                                if (!Auxiliar.ExibirMensagem($"O entregador do delivery {pedido.CodigoPedido} já foi definido, deseja alterar?", $"Delivery {pedido.CodigoPedido}", MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true)) {
                                    return;
                                }
                            }
                            // Builds the candidate list from EntidadesDAO.Listar(5), dropping
                            // excluded entities and sorting by name. If the list is empty, nothing
                            // happens.
                            List<Entidade> lEntregador = EntidadesDAO.Listar(5).Where(x => x.IsExcluido == false).OrderBy(x => x.NomeEntidade).ToList();
                            if (lEntregador.Count > 0) {
                                // Keys are list positions, so the index returned by ExibirOpcoes
                                // maps straight back into lEntregador.
                                Dictionary<Int32, String> dic = new Dictionary<Int32, String>();
                                foreach (Entidade i in lEntregador) {
                                    dic.Add(lEntregador.IndexOf(i), i.NomeEntidade);
                                }
                                (Boolean isEscolhido, Int32 index) = Functions.Functions.ExibirOpcoes("Definir Entregador", dic);
                                if (!isEscolhido) {
                                    return;
                                }
                                // The chosen person is written to the window's DeliveryVellaVik,
                                // not to the local pedido. It is then saved to the deliveries
                                // table, and the grid is refreshed to show the change.
                                DeliveryVellaVik.Entregador.CodigoEntidade = lEntregador[index].CodigoEntidade;
                                DeliveryVellaVik.Entregador.NomeEntidade = lEntregador[index].NomeEntidade;
                                PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, DeliveryVellaVik, true, true);
                                dgVellaVik.Items.Refresh();
                            }
                        }
                    }
                }
            }

        }

    }

}
