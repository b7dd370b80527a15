/*
 * Shows online VellaVik deliveries in the front-desk window and drives their status changes:
 * accept, reject, out for delivery or ready for pickup, and finalize. ExibirDeliveryVellaVikAsync
 * makes a delivery the current one in DeliveryVellaVik, fills the labels and detail panel, lays
 * out the item-option buttons for its status and then loads its items into dgItens. The action
 * methods check the focused tab, the selected delivery, the items in the grid and the local
 * deliveries table, then ask the user to confirm. They then fill the shared AcaoVellaVik and run
 * EnviarStatusPedidoVellaVikAsync through ExecuteTaskAsync behind a loading screen. Statuses are
 * compared as integers, and anything at or above PedidoOnline_RecusadoEmpresa is read from the
 * local deliveries table instead of being listed online.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Vendas;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using Formatacao = Advanced.Domain.Entities.Utils.Formatacao;

namespace Advanced.View.Vendas;

public partial class FrenteCaixaWindow
{
    /// <summary>
    /// Sets the given delivery as current, redraws the header, buttons and delivery panel, and only
    /// then loads its items, so the listing reads the new DeliveryVellaVik.
    /// </summary>
    public async Task ExibirDeliveryVellaVikAsync(Pedido delivery)
    {
        // Não exibe novamente o mesmo delivery enquanto ele ainda não tiver sido aceito.
        if ((int) delivery.StatusOnline < (int) StatusPedido.PedidoOnline_RecusadoEmpresa
            && DeliveryVellaVik.RegistroPedidoZTR == delivery.RegistroPedidoZTR)
        {
            return;
        }

        // Limpa os campos fora a tabela de pedidos.
        LimparCampos();

        // Must be assigned before any UI step, because everything below and
        // ExibirItensDeliveryVellaVikAsync read DeliveryVellaVik, not the parameter.
        DeliveryVellaVik = delivery;

        // Atualizando informações que são exibidas na tela do DGV do Controle Delivery.
        if ((int) DeliveryVellaVik.StatusOnline >= (int) StatusPedido.PedidoOnline_RecusadoEmpresa)
        {
            // For deliveries at or past RecusadoEmpresa, the client is reloaded by code from
            // EntidadesDAO, so the name, phone and celular shown below come from that record and
            // not from the Pedido passed in.
            DeliveryVellaVik.Entidade = EntidadesDAO.Recuperar(DeliveryVellaVik.Entidade.CodigoEntidade);
        }

        lblPedido.Content = $"Delivery {DeliveryVellaVik.RegistroPedidoZTR}";
        lblPedidoInicio.Content = $"PEDIDO EM {DeliveryVellaVik.DataHoraPedido:dd/MM/yyyy HH:mm}";

        if (!string.IsNullOrWhiteSpace(DeliveryVellaVik.Usuario.NomeUsuario))
        {
            lblPedidoInicio.Content += " ACEITO POR " + DeliveryVellaVik.Usuario.NomeUsuario;
        }

        lblPedidoCliente.Content = $"CLIENTE: {DeliveryVellaVik.Entidade.NomeEntidade}";

        lblPedidoCliente.Visibility = lblDeliveryEntregador.Visibility = Visibility.Visible;
        // The courier label is written only when a courier code is set; with code 0 its content is
        // left as it is here.
        if (DeliveryVellaVik.Entregador.CodigoEntidade != 0)
        {
            lblDeliveryEntregador.Content = $"ENTREGADOR: {DeliveryVellaVik.Entregador.NomeEntidade}";
        }

        // Atualizando informações que são exibidas na tela de opções do DGV de Itens.
        gridOpcoesItens.ColumnDefinitions.Clear();

        // Deixando os botões populares de acordo com o status atual.
        gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Baseline layout is two star columns with accept in column 0 and reject in column 1; each
        // status block below changes this baseline, so it must run first.
        gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Baseline state shows only accept and reject; a status not matched below (below
        // EmPreparo, or at/after RecusadoEmpresa other than SaiuEntrega/Pronto) keeps this layout.
        btnAceitarDelivery.Visibility = btnRejeitarDelivery.Visibility = Visibility.Visible;
        btnNovoItem.Visibility = btnSaiuParaEntregaDelivery.Visibility = btnFinalizarItens.Visibility = btnExcluirItens.Visibility = Visibility.Collapsed;

        Grid.SetColumn(btnImprimirConferencia, 2);
        Grid.SetColumn(btnAceitarDelivery, 0);
        Grid.SetColumn(btnRejeitarDelivery, 1);

        // Em preparo
        if (DeliveryVellaVik.StatusOnline == StatusPedido.PedidoOnilne_EmPreparo)
        {
            // The same button means "ready" for pickup orders and "out for delivery" otherwise;
            // SaiuParaEntregaDeliveryAsync uses the same flag to pick the status it sends.
            if (DeliveryVellaVik.isRetiradaEstabelecimento)
            {
                btnSaiuParaEntregaDelivery.Style = (Style)FindResource("BotaoProntoDelivery");
            }
            else
            {
                btnSaiuParaEntregaDelivery.Style = (Style)FindResource("BotaoEmEntregaDelivery");
            }

            btnFinalizarItens.Visibility = btnSaiuParaEntregaDelivery.Visibility = Visibility.Visible;
            btnAceitarDelivery.Visibility = Visibility.Collapsed;

            // A third column is added here so finalize can sit in column 1 and reject in column 2,
            // with accept collapsed.
            gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(btnRejeitarDelivery, 2);
            Grid.SetColumn(btnFinalizarItens, 1);
        }

        // Saiu para entrega ou Pronto
        if (DeliveryVellaVik.StatusOnline is StatusPedido.PedidoOnilne_SaiuEntrega or StatusPedido.PedidoOnline_Pronto)
        {
            // Out for delivery or ready leaves finalize and reject visible among the status
            // buttons, in columns 0 and 2 of the two-column baseline.
            btnFinalizarItens.Visibility = Visibility.Visible;
            btnAceitarDelivery.Visibility = btnSaiuParaEntregaDelivery.Visibility = Visibility.Collapsed;
            Grid.SetColumn(btnFinalizarItens, 0);
            Grid.SetColumn(btnRejeitarDelivery, 2);
        }

        // Mantém a visualização da área do DGV de PEDIDOS inteira
        Grid.SetRowSpan(dgVellaVik, 1);
        brdgridPedidoVellaVik.Visibility = gridDeliveryVellaVik.Visibility = Visibility.Visible;

        // Informações Delivery
        if (DeliveryVellaVik.Mesa != 0)
        {
            // Precedence is table number, then pickup, then address; only the address branch fills
            // complement, celular and neighbourhood.
            txtEnderecoDeliveryVellaVik.Text = $"O CLIENTE ESTÁ NA MESA {DeliveryVellaVik.Mesa} NO ESTABELECIMENTO";
        }
        else if (DeliveryVellaVik.isRetiradaEstabelecimento)
        {
            txtEnderecoDeliveryVellaVik.Text = "O CLIENTE IRÁ RETIRAR E PAGAR NO ESTABELECIMENTO";
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(DeliveryVellaVik.Endereco.Complemento))
            {
                txtComplementoVellaVik.Text = DeliveryVellaVik.Endereco.Complemento;
            }

            // A celular that passes IsValidoCelular is formatted; anything else shows "NÃO
            // INFORMADO".
            txtCelularDeliveryVellaVik.Text = Auxiliar.IsValidoCelular(DeliveryVellaVik.Entidade.Celular)
                ? Formatacao.FormatarCelular(DeliveryVellaVik.Entidade.Celular)
                : "NÃO INFORMADO";

            txtEnderecoDeliveryVellaVik.Text = DeliveryVellaVik.Endereco.NomeEndereco;

            txtBairroVellaVik.Text = DeliveryVellaVik.Endereco.Bairro;

            // Font size follows the length of txtEnderecoDelivery: under 60 gives 20, 61 to 74
            // gives 16, and anything else, including exactly 60 or 75, gives 13.
            if (txtEnderecoDelivery.Text.Length < 60)
            {
                txtEnderecoDelivery.FontSize = 20;
            }
            else if (txtEnderecoDelivery.Text.Length is > 60 and < 75)
            {
                txtEnderecoDelivery.FontSize = 16;
            }
            else
            {
                txtEnderecoDelivery.FontSize = 13;

                // Over 156 characters the full text moves to the tooltip and the visible text
                // becomes the first 155 characters plus "...".
                if (txtEnderecoDelivery.Text.Length > 156)
                {
                    txtEnderecoDelivery.ToolTip = txtEnderecoDelivery.Text;
                    txtEnderecoDelivery.Text = txtEnderecoDelivery.Text.Substring(0, 155) + "...";
                }
            }
        }

        // Defaults are set first and only overwritten when a payment form or operator code is
        // present.
        txtLabelOperadoraTrocoDeliveryVellaVik.Text = "Operadora:";
        txtFormaPagamentoDeliveryVellaVik.Text = txtOperadoraTrocoDeliveryVellaVik.Text = "NÃO INFORMADA";

        // Runs for every delivery type after the address block, so when both telefone and celular
        // are filled, the raw celular replaces the formatted one.
        if (!string.IsNullOrWhiteSpace(DeliveryVellaVik.Entidade.Telefone) && !string.IsNullOrWhiteSpace(DeliveryVellaVik.Entidade.Celular))
        {
            txtCelularDeliveryVellaVik.Text = DeliveryVellaVik.Entidade.Celular;
        }

        if (DeliveryVellaVik.FormaPagamento.CodigoFormaPagamento != 0)
        {
            txtFormaPagamentoDeliveryVellaVik.Text = DeliveryVellaVik.FormaPagamento.NomeFormaPagamento.ToUpper();
        }

        txtFormaPagamentoDeliveryVellaVik.Foreground = new SolidColorBrush(Colors.DarkCyan);
        // Payment form code 1 turns the operator field into a change field; for example ValorTroco
        // 50 shows "R$ 50,00" with the pt-BR culture, while zero or less shows "NÃO PRECISA DE
        // TROCO". Other forms show the operator name when its code is nonzero.
        if (DeliveryVellaVik.FormaPagamento.CodigoFormaPagamento == 1)
        {
            txtLabelOperadoraTrocoDeliveryVellaVik.Text = "Valor Troco:";
            txtOperadoraTrocoDeliveryVellaVik.Foreground = new SolidColorBrush(Colors.DarkCyan);

            if (DeliveryVellaVik.ValorTroco > 0m)
            {
                txtOperadoraTrocoDeliveryVellaVik.Text = DeliveryVellaVik.ValorTroco.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            else
            {
                txtOperadoraTrocoDeliveryVellaVik.Text = "NÃO PRECISA DE TROCO";
            }
        }
        else if (DeliveryVellaVik.Operadora.CodigoOperadora != 0)
        {
            txtOperadoraTrocoDeliveryVellaVik.Text = DeliveryVellaVik.Operadora.NomeOperadora.ToUpper();
        }

        if (!string.IsNullOrWhiteSpace(DeliveryVellaVik.DataHoraEntrega.ToString()))
        {
            // Each piece ends in " | "; this line assigns and the next appends, so the
            // scheduled-delivery text always comes first.
            txtOutrasInformacoesDeliveryVellaVik.Text = $"ENTREGA PROGRAMADA PARA {DeliveryVellaVik.DataHoraEntrega:dd/MM/yyyy HH:mm:ss} | ";
        }

        if (!string.IsNullOrWhiteSpace(DeliveryVellaVik.CPFCNPJCliente))
        {
            txtOutrasInformacoesDeliveryVellaVik.Text += "NOTA FISCAL FOI SOLICITADA PELO CLIENTE | ";
        }

        // Drops the last two characters, the trailing "| ", leaving a trailing space; for example
        // "A | B | " becomes "A | B ".
        if (txtOutrasInformacoesDeliveryVellaVik.Text.Contains('|'))
        {
            txtOutrasInformacoesDeliveryVellaVik.Text = txtOutrasInformacoesDeliveryVellaVik.Text.Substring(0, txtOutrasInformacoesDeliveryVellaVik.Text.Length - 2);
        }

        await ExibirItensDeliveryVellaVikAsync();
    }

    /// <summary>
    /// Accepting sends PedidoOnilne_EmPreparo; the delivery must be selected, below
    /// RecusadoEmpresa, with items already listed in dgItens.
    /// </summary>
    private async Task AceitarDeliveryAsync()
    {
        // Impede que o evento seja utilizado caso a aba selecionada seja diferente do VellaVik.
        if (TabItemFoco.Name != tabVellaVik.Name || IsUtilizandoAcaoVellaVik)
        {
            return;
        }

        // Client-side validation
        if (DeliveryVellaVik.CodigoPedido == 0 || DeliveryVellaVik.StatusOnline >= StatusPedido.PedidoOnline_RecusadoEmpresa)
        {
            DeliveryVellaVik = new Pedido();
            LimparCampos();
            Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        // Items are read from the grid, so they must have been loaded by
        // ExibirItensDeliveryVellaVikAsync; an empty grid also resets the selection.
        if (dgItens.Items.Cast<Pedido.Item>().ToList().Count == 0)
        {
            DeliveryVellaVik = new Pedido();
            LimparCampos();
            Auxiliar.ExibirMensagem("O delivery está sem itens. Por favor, clique novamente na linha do delivery para realizar a listagem.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }
        // Impede que o evento seja utilizado caso já exista um delivery que foi confirmado por outro período.
        if (PedidosDAO.RecuperarCodigoDeliveryZTR(DeliveryVellaVik.CodigoPedido) > 0)
        {
            await IniciarCarregamentoGerenciamentoAsync();
            await Functions.Functions.ObterWindow<MainWindow>().IniciarBackgroundWorkerVellaVikAsync();
            return;
        }
        if (Auxiliar.ExibirMensagem($"Confirma aceitar o delivery {DeliveryVellaVik.RegistroPedidoZTR}?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao) == false)
        {
            return;
        }

        // Impede que o evento seja utilizado caso já tenha uma operação rodando.
        if (StatusPedidoTask?.Status == TaskStatus.Running && (StatusPedidoTask?.IsCompleted == true || IsUtilizandoAcaoVellaVik))
        {
            return;
        }

        // AcaoVellaVik is the shared input read by EnviarStatusPedidoVellaVikAsync, so Delivery
        // and Status must be set before ExecuteTaskAsync starts it.
        AcaoVellaVik.Delivery = DeliveryVellaVik;
        AcaoVellaVik.Status = StatusPedido.PedidoOnilne_EmPreparo;
        Auxiliar.IniciarLoading($"Aceitando Delivery {DeliveryVellaVik.RegistroPedidoZTR}...", activeCloseButton: true);

        await ExecuteTaskAsync(EnviarStatusPedidoVellaVikAsync);
    }

    /// <summary>
    /// Unlike accepting, an invalid selection here does not reset the current delivery, there is no
    /// status-range check, and a typed reason is required.
    /// </summary>
    private async Task RejeitarDeliveryAsync()
    {
        // Impede que o evento seja utilizado caso a aba selecionada seja diferente do VellaVik.
        if (TabItemFoco.Name != tabVellaVik.Name || IsUtilizandoAcaoVellaVik)
        {
            return;
        }

        // Client-side validation
        if (DeliveryVellaVik.CodigoPedido == 0)
        {
            Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        if (dgItens.Items.Cast<Pedido.Item>().ToList().Count == 0)
        {
            Auxiliar.ExibirMensagem("O delivery está sem itens. Por favor, clique novamente na linha do delivery para realizar a listagem.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        // Impede que o evento seja utilizado caso já exista um delivery que foi confirmado por outro período.
        if (PedidosDAO.RecuperarCodigoDeliveryZTR(DeliveryVellaVik.CodigoPedido) > 0)
        {
            await IniciarCarregamentoGerenciamentoAsync();
            await Functions.Functions.ObterWindow<MainWindow>().IniciarBackgroundWorkerVellaVikAsync();
            return;
        }
        // Continues only when the input dialog returns Item1 true; the tuple is kept as input for
        // its text.
        if (Functions.Functions.ExibirInput($"Digite o motivo para rejeição do delivery {DeliveryVellaVik.RegistroPedidoZTR}", Title) is not { Item1: true } input)
        {
            return;
        }

        // A blank or whitespace-only reason stops the rejection before anything is sent.
        if (string.IsNullOrWhiteSpace(input.Item2))
        {
            Auxiliar.ExibirMensagem("O motivo da rejeição não foi informado corretamente.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        // Impede que o evento seja utilizado caso já tenha uma operação rodando.
        if (StatusPedidoTask?.Status == TaskStatus.Running && (StatusPedidoTask?.IsCompleted == true || IsUtilizandoAcaoVellaVik))
        {
            return;
        }

        AcaoVellaVik.Delivery = DeliveryVellaVik;
        AcaoVellaVik.Status = StatusPedido.PedidoOnline_RecusadoEmpresa;
        AcaoVellaVik.MotivoStatus = input.Item2;
        Auxiliar.IniciarLoading($"Rejeitando Delivery {DeliveryVellaVik.RegistroPedidoZTR}...", activeCloseButton: true);

        await ExecuteTaskAsync(EnviarStatusPedidoVellaVikAsync);
    }

    private async Task SaiuParaEntregaDeliveryAsync()
    {
        // Impede que o evento seja utilizado caso a aba selecionada seja diferente do VellaVik.
        if (TabItemFoco.Name != tabVellaVik.Name || IsUtilizandoAcaoVellaVik)
        {
            return;
        }

        // Client-side validation
        if (DeliveryVellaVik.CodigoPedido == 0)
        {
            Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        if (dgItens.Items.Cast<Pedido.Item>().ToList().Count == 0)
        {
            DeliveryVellaVik = new Pedido();
            LimparCampos();
            Auxiliar.ExibirMensagem("O delivery está sem itens. Por favor, clique novamente na linha do delivery para realizar a listagem.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        // For deliveries that are not picked up, the user picks a courier from the non-deleted
        // couriers sorted by name.
        if (DeliveryVellaVik.isRetiradaEstabelecimento == false)
        {
            var entregador = new Entidade();

            var listaEntregadores = EntidadesDAO.Listar((int) Entidade.Tipo.Entregador)
                                                .Where(e => e.IsExcluido == false)
                                                .OrderBy(e => e.NomeEntidade)
                                                .ToList();

            if (listaEntregadores.Count > 0)
            {
                // Keys are list positions 0 to n-1, so the key returned by ExibirOpcoes indexes
                // straight back into listaEntregadores.
                Dictionary<int, string> itens = new();
                foreach (var item in listaEntregadores)
                {
                    itens.Add(listaEntregadores.IndexOf(item), item.NomeEntidade);
                }

                var input = Functions.Functions.ExibirOpcoes("Definir Entregador", itens);

                if (input.Item1 == false)
                {
                    return;
                }

                entregador = listaEntregadores[input.Item2];
                DeliveryVellaVik.Entregador = entregador;
                // The chosen courier is saved to the deliveries table before the status is sent;
                // cancelling the chooser returns with nothing saved.
                PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, DeliveryVellaVik, true, true);
            }
            else
            {
                // With no couriers registered, only a confirmation is asked and no courier is
                // stored.
                if (Auxiliar.ExibirMensagem($"Confirma notificar que o delivery {DeliveryVellaVik.RegistroPedidoZTR} saiu para entrega?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao) == false)
                {
                    return;
                }
            }

            // After the chooser this repeats the code already set; with no couriers it sets the
            // courier code to that of a new Entidade.
            DeliveryVellaVik.Entregador.CodigoEntidade = entregador.CodigoEntidade;
        }
        else
        {
            if (Auxiliar.ExibirMensagem($"Confirma notificar que o delivery {DeliveryVellaVik.RegistroPedidoZTR} está pronto para retirada?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao) == false)
            {
                return;
            }
        }

        // Impede que o evento seja utilizado caso já tenha uma operação rodando.
        if (StatusPedidoTask?.Status == TaskStatus.Running && (StatusPedidoTask?.IsCompleted == true || IsUtilizandoAcaoVellaVik))
        {
            return;
        }

        AcaoVellaVik.Delivery = DeliveryVellaVik;
        // Pickup orders get PedidoOnline_Pronto, all others PedidoOnilne_SaiuEntrega.
        AcaoVellaVik.Status = DeliveryVellaVik.isRetiradaEstabelecimento == false ? StatusPedido.PedidoOnilne_SaiuEntrega : StatusPedido.PedidoOnline_Pronto;
        Auxiliar.IniciarLoading($"Notificando Delivery {DeliveryVellaVik.RegistroPedidoZTR}...", activeCloseButton: true);

        await ExecuteTaskAsync(EnviarStatusPedidoVellaVikAsync);
    }

    /// <summary>
    /// Entry point for finalization: it skips the tab, selection and item checks and takes the
    /// delivery from the finalization parameters, while the loading text still uses the current
    /// DeliveryVellaVik.
    /// </summary>
    public async Task ConfirmarFinalizacaoDeliveryVellaVikAsync(FinalizacaoPedido parametrosFinalizacao)
    {
        // Impede que o evento seja utilizado caso já tenha uma operação rodando.
        if (StatusPedidoTask?.Status == TaskStatus.Running && (StatusPedidoTask?.IsCompleted == true || IsUtilizandoAcaoVellaVik))
        {
            return;
        }

        // FinalizacaoVellaVik is kept on the window alongside AcaoVellaVik before the shared
        // status task runs.
        FinalizacaoVellaVik = parametrosFinalizacao;
        AcaoVellaVik.Delivery = FinalizacaoVellaVik.Pedido;
        AcaoVellaVik.Status = StatusPedido.PedidoOnline_Finalizado;
        Auxiliar.IniciarLoading($"Finalizando Delivery {DeliveryVellaVik.RegistroPedidoZTR}...", activeCloseButton: true);

        await ExecuteTaskAsync(EnviarStatusPedidoVellaVikAsync);
    }

    /// <summary>
    /// Chooses between a local listing for deliveries at/past RecusadoEmpresa and an online listing
    /// through ListarItensVellaVikAsync for the rest.
    /// </summary>
    private async Task ExibirItensDeliveryVellaVikAsync()
    {
        // Impede que o evento seja utilizado caso não exista DeliveryVellaVik.
        if (DeliveryVellaVik.CodigoPedido == 0)
        {
            return;
        }

        if ((int) DeliveryVellaVik.StatusOnline >= (int) StatusPedido.PedidoOnline_RecusadoEmpresa)
        {
            // Cancelando task antes de prosseguir.
            if (ListarItensVellaVikTask?.Status == TaskStatus.Running || ListarItensVellaVikTask?.IsCompleted != true)
            {
                _cancellationTokenSource.Cancel();
            }

            // Busca os itens salvos na tabela de pedidos e atualiza.
            var lstItens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, DeliveryVellaVik.CodigoPedido);
            // If nothing is stored under CodigoPedido, that value is used as a ZTR code to find
            // the local delivery and list items by its own code.
            if (lstItens.Any() == false)
            {
                var delivery = PedidosDAO.RecuperarPorCodigoZTR(DeliveryVellaVik.CodigoPedido);
                lstItens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido);
            }

            // The grid is filled before ExibirItensDeliveryInfosVellaVikAsync, which runs after
            // the items are in place.
            dgItens.ItemsSource = lstItens;
            await ExibirItensDeliveryInfosVellaVikAsync();

            return;
        }

        // Online listing runs through ExecuteTaskAsync behind a closable loading screen.
        Auxiliar.IniciarLoading($"Listando Itens Delivery {DeliveryVellaVik.RegistroPedidoZTR}...", activeCloseButton: true);

        await ExecuteTaskAsync(ListarItensVellaVikAsync);
    }

    /// <summary>
    /// Opens the finalization window for the current delivery with the items listed in dgItens.
    /// </summary>
    private void FinalizarDeliveryVellaVik()
    {
        // Impede que o evento seja utilizado caso já tenha uma operação rodando ou tenha outra aberta.
        if (StatusPedidoTask?.Status == TaskStatus.Running || IsUtilizandoAcaoVellaVik)
        {
            return;
        }

        // Client-side validation
        if (DeliveryVellaVik.CodigoPedido == 0)
        {
            Auxiliar.ExibirMensagem("Nenhum delivery foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        var lstItens = dgItens.Items.Cast<Pedido.Item>().ToList();
        if (lstItens.Count == 0)
        {
            DeliveryVellaVik = new Pedido();
            LimparCampos();
            Auxiliar.ExibirMensagem("O delivery está sem itens. Por favor, clique novamente na linha do delivery para realizar a listagem.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        // Joga pra cá para pode enviar para a tela de finalização.
        DeliveryVellaVik = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaDeliverys, DeliveryVellaVik.CodigoPedido);

        // An open finalization window is closed first, so only one is open at a time.
        if (Auxiliar.IsAbertoWindow<PedidoFinalizacaoWindow>())
        {
            Functions.Functions.ObterWindow<PedidoFinalizacaoWindow>().Close();
        }

        var window = new PedidoFinalizacaoWindow(_client, DeliveryVellaVik, lstItens, TipoFinalizacao.Delivery);
        // ShowDialog blocks until the finalization window closes.
        window.ShowDialog();
    }

    private async Task PesquisarDeliveryVellaVikAsync()
    {
        // IsInt converts the typed text; a result of 0 does nothing.
        int codigoDelivery = Auxiliar.IsInt(Functions.Functions.ExibirInput($"Digite o código do delivery:", Title).Item2);

        if (codigoDelivery != 0)
        {
            // Caso encontre no DGV atual.
            if (dgVellaVik.Items.Cast<Pedido>().ToList().FirstOrDefault(d => d.RegistroPedidoZTR == codigoDelivery) is { } delivery)
            {
                await ExibirDeliveryVellaVikAsync(delivery);
                return;
            }

            Auxiliar.ExibirMensagem($"O delivery {codigoDelivery} não existe.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
        }
    }
}
