/*
 * Handles the online-order side of the checkout window: it recalculates the displayed delivery
 * total, can issue an NFC-e for a finished delivery, switches and shows the online ordering
 * status, and opens WhatsApp or Google Maps links for the current delivery.
 * FinalizarDeliveryVellaVikLocalAsync asks the operator to confirm, builds a FinalizacaoPedido
 * from the stored order and passes it to PedidosDAO.FinalizarPedidoAsync, choosing the invoice
 * recipient differently for 14-character documents and for other lengths. TipoStatusPedidosOnline
 * stores the chosen status in the shared configuration and then calls
 * VerificarBotaoTipoStatusPedidosOnline, which reads that status back to style the button. Several
 * handlers share the Delivery and DeliveryVellaVik fields and the dgItens grid with the rest of
 * the window.
 */
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Interaction logic for FrenteCaixaWindow.xaml
    /// </summary>
    public partial class FrenteCaixaWindow : Window
    {
        /// <summary>
        /// HTTP helper used to call the online ordering API when the store is opened manually.
        /// Being readonly, it can only be assigned in a constructor.
        /// </summary>
        private readonly HttpClientService _client;
        /// <summary>
        /// Runs on the UI dispatcher because it reads and rewrites dgItens and lblTotal.
        /// PromocoesDAO.ObterValoresItens returns a tuple whose second value is stored as the
        /// discount and whose third is the item total, and the delivery fee is added to that total.
        /// For example, an item total of 50.00 with a fee of 7.00 gives ValorTotal 57.00 and the
        /// label "Total: R$ 57,00" in pt-BR currency format.
        /// </summary>
        private async Task ExibirItensDeliveryInfosVellaVikAsync()
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                List<Domain.Entities.Vendas.Pedido.Item> itens = dgItens.Items.Cast<Domain.Entities.Vendas.Pedido.Item>().ToList();
                Tuple<decimal, decimal, decimal> valores = PromocoesDAO.ObterValoresItens(itens);
                DeliveryVellaVik.ValorDesconto = valores.Item2;
                DeliveryVellaVik.ValorTotal = valores.Item3 + DeliveryVellaVik.TaxaEntrega;
                lblTotal.Content = "Total: " + (valores.Item3 + DeliveryVellaVik.TaxaEntrega).ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                // Rebinding to a new sorted list puts the highest CodigoItem on top. The totals
                // above are computed from the grid's items before this re-sort.
                dgItens.ItemsSource = itens.OrderByDescending(i => i.CodigoItem).ToList();
            });
        }

        /// <summary>
        /// Does anything only when the order has no invoice yet, has a customer CPF/CNPJ, is
        /// flagged IsVellaVik and is not a store pickup; otherwise it returns at once. If the
        /// operator declines the prompt, it also returns without emitting anything.
        /// </summary>
        public async Task FinalizarDeliveryVellaVikLocalAsync(Domain.Entities.Vendas.Pedido delivery)
        {
            if (delivery.RegistroNotaFiscal == 0 && !string.IsNullOrWhiteSpace(delivery.CPFCNPJCliente) && !delivery.isRetiradaEstabelecimento && delivery.IsVellaVik)
            {
                // An 11-character document is labelled CPF in the prompt, and any other length is
                // labelled CNPJ.
                string tipoDocumento = delivery.CPFCNPJCliente.Length == 11 ? "CPF" : "CNPJ";
                if (!Auxiliar.ExibirMensagem($"O cliente do delivery VellaVik {delivery.RegistroPedidoZTR} solicitou a emissão da nota fiscal para o {tipoDocumento} {Auxiliar.FormatarCpfCnpj(delivery.CPFCNPJCliente)}. Deseja emitir agora?", Title, Domain.Entities.MessageBoxTipo.YesNo, Domain.Entities.MessageBoxImagem.Interrogacao)) return;

                // The whole order value is recorded as a single payment that uses the order's own
                // payment method.
                List<Domain.Entities.Financeiro.FormaPagamento> formasPagamentos = [new ()
                {
                    CodigoFormaPagamento = delivery.FormaPagamento.CodigoFormaPagamento,
                    NomeFormaPagamento = delivery.FormaPagamento.NomeFormaPagamento,
                    Valor = delivery.ValorTotal
                }];

                // Loads the registered customer by its external record. If that record has no
                // CPF/CNPJ, the document from the order is saved onto it, so later lookups of the
                // same customer already carry it.
                Domain.Entities.Cadastros.Entidade entidade = Repository.Cadastros.EntidadesDAO.RecuperarZTR(delivery.Entidade.RegistroClienteZTR);
                if (string.IsNullOrEmpty(entidade.CpfCnpj) && !string.IsNullOrEmpty(delivery.CPFCNPJCliente))
                {
                    entidade.CpfCnpj = delivery.CPFCNPJCliente;
                    Repository.Cadastros.EntidadesDAO.Gravar(entidade);
                }

                // Emits and prints the NFC-e but keeps the order's items, because
                // IsExcluirItensPedido is false. The items are reloaded from the delivery table
                // rather than taken from the grid.
                Domain.Entities.Constants.FinalizacaoPedido pedidoZig = new()
                {
                    NomeTabela = PedidosDAO.NomeTabelaDeliverys,
                    Texto = $"Pedido VellaVik {delivery.RegistroPedidoZTR} de {delivery.DataHoraPedido}",
                    Pedido = delivery,
                    Itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido),
                    FormasPagamento = formasPagamentos,
                    ValorDesconto = delivery.ValorDesconto,
                    ValorTroco = delivery.ValorTroco,
                    IsEmitirNFCe = true,
                    IsImprimirDanfeNFCe = true,
                    IsExcluirItensPedido = false,
                    TipoPedido = Domain.Entities.Enums.Vendas.TipoPedido.Deliverys
                };

                // A 14-character document needs a registered customer chosen by the operator in
                // SelecaoEntidadeWindow. Any instance of that window already open is closed first,
                // so only one dialog is shown.
                if (delivery.CPFCNPJCliente.Length == 14)
                {
                    if (Auxiliar.IsAbertoWindow<SelecaoEntidadeWindow>())
                        Functions.Functions.ObterWindow<SelecaoEntidadeWindow>().Close();
                    Boolean isSelecionado = false;
                    SelecaoEntidadeWindow window = new SelecaoEntidadeWindow(delivery);
                    window.ShowDialog();
                    // The invoice is finalized only when the dialog returns true with a saved
                    // customer (CodigoEntidade > 0). The city is reloaded by its code so the NFC-e
                    // recipient carries the full city record. Cancelling, or picking an unsaved
                    // entity, shows an error and leaves the order without an invoice.
                    if (window.DialogResult == true && window.Entidade.CodigoEntidade > 0)
                    {
                        isSelecionado = true;
                        window.Entidade.Endereco.Cidade = CidadesDAO.Recuperar(window.Entidade.Endereco.Cidade.CodigoCidade);

                        pedidoZig.EntidadeNFCe = window.Entidade;
                        await PedidosDAO.FinalizarPedidoAsync(pedidoZig, IsEnvioOffline);
                    }
                    if (!isSelecionado)
                    {
                        Auxiliar.ExibirMensagem("A nota fiscal não foi emitida pois o cliente não foi informado corretamente. Para retornar imprima a conferência novamente.", Title, Domain.Entities.MessageBoxTipo.OK, Domain.Entities.MessageBoxImagem.Erro);
                    }
                }
                else
                {
                    // For other lengths, the registered customer is used when its code is
                    // non-zero. Otherwise a transient recipient is built that holds only the
                    // order's document and the customer name.
                    pedidoZig.EntidadeNFCe = pedidoZig.EntidadeNFCe = entidade.CodigoEntidade != 0 ? entidade : new()
                    {
                        CpfCnpj = delivery.CPFCNPJCliente,
                        NomeEntidade = delivery.Entidade.NomeEntidade
                    };
                    await PedidosDAO.FinalizarPedidoAsync(pedidoZig, IsEnvioOffline);
                }
            }
        }

        /// <summary>
        /// Works only while the status button is visible. Options 1 to 3 map to stored status 0
        /// (opening hours), 1 (open) and 2 (closed) by subtracting one, and cancelling leaves the
        /// status unchanged. Choosing "Aberto" first calls the API's AbrirEstabelecimento endpoint
        /// with the configured CNPJ, then saves the status.
        /// </summary>
        private async Task TipoStatusPedidosOnline()
        {
            if (btnTipoStatusPedidosOnline.Visibility != Visibility.Visible) return;
            Tuple<bool, int> ret = Functions.Functions.ExibirOpcoes("Status dos Pedidos Online", new Dictionary<int, string>() { { 1, "Horários de funcionamento" }, { 2, "Aberto" }, { 3, "Fechado" } });
            if (!ret.Item1) return;

            if (ret.Item2 == 2)
            {
                string url = $"{Domain.Entities.Parametros.URL_API_VELLAVIK}/api/VellaVik/{"v1"}/{"Empresa"}/{"AbrirEstabelecimento?cnpj=" + Domain.Entities.Parametros.Configuracao.CpfCnpjCliente}";
                // The returned value is not used. An exception from this call would end the method
                // before the status is saved.
                await _client.GetAsync<Int32>(url);
            }
            Domain.Entities.Parametros.Configuracao.TipoStatusPedidosOnline = ret.Item2 - 1;
            VerificarBotaoTipoStatusPedidosOnline();
        }

        /// <summary>
        /// Status 0 follows the opening hours, so its colour and text come from
        /// MainWindow.IsEnviarStatusVellaVik. Status 1 is forced open (green) and 2 is forced
        /// closed (red). Any other value leaves the button as it was. The method is public so it
        /// can be called from outside this class to refresh the button.
        /// </summary>
        public void VerificarBotaoTipoStatusPedidosOnline()
        {
            if (Domain.Entities.Parametros.Configuracao.TipoStatusPedidosOnline == 0)
            {
                if (Functions.Functions.ObterWindow<MainWindow>().IsEnviarStatusVellaVik)
                {
                    btnTipoStatusPedidosOnline.Style = (Style)FindResource("BotaoVerde");
                    btnTipoStatusPedidosOnline.Content = "Pedidos Online: Aberto (horários) (F7)";
                }
                else
                {
                    btnTipoStatusPedidosOnline.Style = (Style)FindResource("BotaoVermelho");
                    btnTipoStatusPedidosOnline.Content = "Pedidos Online: Fechado (horários) (F7)";
                }
            }
            else if (Domain.Entities.Parametros.Configuracao.TipoStatusPedidosOnline == 1)
            {
                btnTipoStatusPedidosOnline.Style = (Style)FindResource("BotaoVerde");
                btnTipoStatusPedidosOnline.Content = "Pedidos Online: Aberto (F7)";
            }
            else if (Domain.Entities.Parametros.Configuracao.TipoStatusPedidosOnline == 2)
            {
                btnTipoStatusPedidosOnline.Style = (Style)FindResource("BotaoVermelho");
                btnTipoStatusPedidosOnline.Content = "Pedidos Online: Fechado (F7)";
            }
        }

        /// <summary>
        /// Builds the display name of an online order item. With no extra goods and no size, it is
        /// just the product name; with only a size, it is "Name(size)". With extra goods, each
        /// part, main product first, gets a fraction prefix. For example, two extra goods with size
        /// G give "1/3 A(G) 1/3 B(G) 1/3 C(G) " with a trailing space, and an empty size gives
        /// "()".
        /// </summary>
        private string FormatarNomeMercadoriaPedido(Domain.Entities.VellaVik.PedidoItemVellaVik item)
        {
            if (item.Mercadorias.Any() || !string.IsNullOrEmpty(item.RegistroTamanho))
            {
                if (!item.Mercadorias.Any() && !string.IsNullOrEmpty(item.RegistroTamanho))
                {
                    return item.Mercadoria.NomeMercadoria + "(" + item.RegistroTamanho + ")";
                }
                string nm = $"1/{item.Mercadorias.Count + 1} {item.Mercadoria.NomeMercadoria}({item.RegistroTamanho}) ";
                foreach (Domain.Entities.VellaVik.PedidoItemMercadoriaVellaVik mercadoria in item.Mercadorias)
                {
                    nm += $"1/{item.Mercadorias.Count + 1} {mercadoria.NomeMercadoria}({item.RegistroTamanho}) ";
                }
                return nm;
            }
            return item.Mercadoria.NomeMercadoria;
        }

        /// <summary>
        /// Closes any open about window before showing a new non-modal one, so only one instance is
        /// shown.
        /// </summary>
        private void btnConfiCell_Click(object sender, RoutedEventArgs e)
        {
            if (Auxiliar.IsAbertoWindow<SobreWindow>())
                Functions.Functions.ObterWindow<SobreWindow>().Close();
            new SobreWindow().Show();
        }

        /// <summary>
        /// Thin handlers that forward these buttons to the window's item actions.
        /// </summary>
        private void btnMarcarTodos_Click(object sender, RoutedEventArgs e) { MarcarTodosItens(); }
        private void btnDesmarcarTodos_Click(object sender, RoutedEventArgs e) { DesmarcarTodosItens(); }
        private void btnExcluirItem_Click(object sender, RoutedEventArgs e) { ExcluirItemTicket(); }


        private void btnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EnviarNotificacaoPedido($"{txtCelularDelivery.Text}", "Caro cliente{ nome} segue a confirmação do seu pedido");
        }

        /// <summary>
        /// Builds a WhatsApp send link from the phone text and opens it through
        /// Auxiliar.StartProcess. The stored number has its spaces removed and
        /// Auxiliar.RemoverPontos applied before it is appended. When textoEnviar is non-empty, it
        /// is appended as the text parameter exactly as given.
        /// </summary>
        public static void EnviarNotificacaoPedido(string telefone, string textoEnviar)
        {
            string telef = telefone;
            if (telef.StartsWith("+55"))
                telef.Remove(0, 3);
            if (telef.StartsWith("55"))
                telef.Remove(0, 2);

            telef = Auxiliar.RemoverPontos(telef.Replace(" ", ""));

            if (string.IsNullOrWhiteSpace(telefone))
            {
                Auxiliar.ExibirMensagem("Telefone inexistente", "Telefone inválido", Domain.Entities.MessageBoxTipo.YesNo, Domain.Entities.MessageBoxImagem.Erro);
            }
            string urlWhatsapp = "https://api.whatsapp.com/send?phone=" + telef;
            if (!string.IsNullOrEmpty(textoEnviar))
            {
                urlWhatsapp += "&text=" + textoEnviar;
            }
            Auxiliar.StartProcess(urlWhatsapp);
        }

        private void btnWhatssapDialog_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EnviarNotificacaoPedido($"{txtCelularDelivery.Text}", "");
        }

        /// <summary>
        /// Opens a Google Maps place search that joins street, number, district, the configured
        /// default city and state, and the ZIP code with "+", using the Delivery order's address.
        /// The city and state always come from the configuration, not from the order.
        /// </summary>
        private void btnAbrirGogleMap_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string cidadePadrao = Domain.Entities.Parametros.Configuracao.CidadePadrao.Estado.ToString();
            string nomeCidadePadrao = Domain.Entities.Parametros.Configuracao.CidadePadrao.NomeCidade;
            Auxiliar.StartProcess($"https://www.google.com/maps/place/{Delivery.Endereco.NomeEndereco}+{Delivery.Endereco.Numero}+{Delivery.Endereco.Bairro}+{nomeCidadePadrao}+{cidadePadrao}+{Delivery.Endereco.CEP}");
        }

        /// <summary>
        /// Builds the same kind of map link as the handler above, but from the DeliveryVellaVik
        /// address.
        /// </summary>
        private void btnAbrirGogleMapVellaVik_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string cidadePadrao = Domain.Entities.Parametros.Configuracao.CidadePadrao.Estado.ToString();
            string nomeCidadePadrao = Domain.Entities.Parametros.Configuracao.CidadePadrao.NomeCidade;
            Auxiliar.StartProcess($"https://www.google.com/maps/place/{DeliveryVellaVik.Endereco.NomeEndereco}+{DeliveryVellaVik.Endereco.Numero}+{DeliveryVellaVik.Endereco.Bairro}+{nomeCidadePadrao}+{cidadePadrao}+{DeliveryVellaVik.Endereco.CEP}");
        }

        /// <summary>
        /// Opens WhatsApp with the text box content as typed, without the clean-up that
        /// EnviarNotificacaoPedido applies.
        /// </summary>
        private void btnWhatssapDialogVellaVik_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Auxiliar.StartProcess($"https://api.whatsapp.com/send?phone={txtCelularDeliveryVellaVik.Text}");
        }

        private void btnEmPreparoAviso_Click(object sender, RoutedEventArgs e)
        {
            // The asterisks are WhatsApp bold markers around the notice title and the Delivery
            // order code.
            EnviarNotificacaoPedido($"{txtCelularDelivery.Text}", $"*Aviso Delivery**{Delivery.CodigoPedido}* Itens do Pedido");
        }

        /// <summary>
        /// Needs a selected grid item; with none it returns. After the modal split dialog closes,
        /// any entry in ItensSelecionadosComanda with the same item and order codes is replaced by
        /// this item, keeping one entry per item. The grid is then refreshed so it re-reads the
        /// item's values.
        /// </summary>
        private void btnRatearItem2_Click(object sender, RoutedEventArgs e)
        {
            if (dgItens.SelectedItem is not Domain.Entities.Vendas.Pedido.Item item) return;
            new FrenteCaixaRatearItemWindow(item).ShowDialog();
            ItensSelecionadosComanda.RemoveAll(i => i.CodigoItem == item.CodigoItem && i.RegistroPedido == item.RegistroPedido);
            ItensSelecionadosComanda.Add(item);
            dgItens.Items.Refresh();
        }
    }
}
