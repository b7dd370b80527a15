/*
 * Runs the checkout window that closes a comanda, a delivery, a PDV sale or a ticket sale. The
 * constructor takes the order and its items, and CarregarInformacoesAsync, run on Loaded, fills in
 * totals, stored partial payments and the payment picker. Buttons and keyboard shortcuts then add
 * payments, discounts, a waiter fee, a cover charge or extra comandas. AtualizarValoresItens
 * recomputes totals from the items, and AtualizarValores then folds the payment list into paid,
 * remaining and change; both write the shared decimal properties and the labels, so item changes
 * must go through the first before the second. FinalizarItens checks payment, card, NFC-e and
 * convenio rules and builds the description text, then FinalizarPedidoAsync saves through
 * PedidosDAO for the flow and removes merged comandas and their abatements. Partial payments on
 * comandas and deliveries are kept as Abatimento records, so they are still there when the window
 * is reopened.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.View.Fiscal;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Vendas;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using Microsoft.Extensions.Hosting;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Advanced.View.Vendas
{
    using static global::Advanced.Domain.Entities.Parametros;
    public partial class PedidoFinalizacaoWindow : MetroWindow
    {
        /// <summary>
        /// HTTP client passed in by the caller. Inside this window it is used only to post the
        /// online-comanda close to the orders portal before a comanda with online items is
        /// finalized; it is also handed to the error handler.
        /// </summary>
        private readonly Functions.HttpClientService _client;
        private readonly ErrorHandler _errorHandler;
        private bool isFinalizacao;
        /// <summary>
        /// Holds the last choice from the cover dialog. When it is true, the cover value, the
        /// people count and CobrarCouvert are all cleared, so ListarLabelsComanda stops applying
        /// the configured cover.
        /// </summary>
        private bool abaterCouvert;

        /// <summary>
        /// The order being closed, replaced by the constructor argument. Its change, paid,
        /// waiter-fee and cover fields are written back as values change, so each PedidosDAO.Gravar
        /// or AtualizaTroco call persists the current figures.
        /// </summary>
        private Pedido Pedido { get; set; } = new Pedido();
        /// <summary>
        /// Working item list. It includes cover items and items flagged IsExcluido, and most totals
        /// filter both of them out. It is reassigned when an item or a comanda is removed and
        /// extended with AddRange when a comanda is merged.
        /// </summary>
        private List<Pedido.Item> Itens { get; set; } = new List<Pedido.Item>();
        /// <summary>
        /// The cover-charge items. They are shown in the cover dialog and passed to
        /// ExcluirItensCouvertArtistico after a comanda is closed, and DefinirCouvertArtistico
        /// refreshes them from the non-excluded items.
        /// </summary>
        private List<Pedido.Item> ItensCouvert { get; set; } = new List<Pedido.Item>();
        /// <summary>
        /// Flow chosen by the caller. Nearly every method branches on it, and a value other than
        /// Comanda, Delivery, PDV or Ticket makes CarregarInformacoesAsync close the window.
        /// </summary>
        private TipoFinalizacao _TipoFinalizacao { get; set; }
        /// <summary>
        /// Sum of the Subtotal of non-excluded, non-cover items, before discounts, fee and cover.
        /// In delivery-abatement mode, ListarAbatimentosEncomentdas sets it from
        /// Abatimento.ValorTotalPedido instead.
        /// </summary>
        private decimal ValorTotal { get; set; }
        /// <summary>
        /// The same field and labels carry the waiter fee on comandas and the delivery fee on
        /// deliveries.
        /// </summary>
        private decimal ValorTaxaGarcomEntrega { get; set; }
        private decimal ValorCouvertArtistico { get; set; }
        private decimal ValorDescontoPromocional { get; set; }
        private decimal ValorDesconto { get; set; }
        /// <summary>
        /// Amount due: ValorTotal minus the manual and promotional discounts and any abated amount,
        /// plus fee and cover, rounded to cents. Example: 100.00 of items, 10.00 promotion, a 10%
        /// fee on 90.00 (9.00) and 5.00 cover give 104.00.
        /// </summary>
        private decimal ValorTotalAPagar { get; set; }
        /// <summary>
        /// Sum of the payment list. AtualizarValores rebuilds it from zero on every call, and it
        /// becomes the cash handed over when Pedido.Troco exceeds the order total.
        /// </summary>
        private decimal ValorPago { get; set; }
        /// <summary>
        /// Sum of delivery abatements already recorded for the order. When it is positive, it is
        /// subtracted from the amount due.
        /// </summary>
        private decimal ValorAbatido { get; set; }
        /// <summary>
        /// Amount still due. AtualizarValores never leaves it negative: any overpayment is moved
        /// into ValorTroco, or dropped when it matches the recorded delivery abatements.
        /// </summary>
        private decimal ValorRestante { get; set; }
        private decimal ValorTroco { get; set; }
        /// <summary>
        /// Waiter-fee percentage, not an amount; a value of 10 means 10%. Only comandas load it
        /// from configuration, so other flows keep it at zero.
        /// </summary>
        private decimal TaxaGarcom { get; set; }
        private int CodigoPedido { get; set; }
        /// <summary>
        /// Last partial-payment record built in AdicionarFormaPagamento. It is attached to every
        /// payment added after it, including full payments, until a newer abatement replaces it.
        /// </summary>
        private Abatimento AbatimentoFormaPagamento { get; set; } = new Abatimento();
        /// <summary>
        /// Methods offered in the picker grid. Each one has Valor preset to the remaining amount
        /// and a shortcut suffix appended to its name.
        /// </summary>
        private List<FormaPagamento> FormasPagamento { get; set; } = new List<FormaPagamento>();
        /// <summary>
        /// Payments actually added to this checkout. ValorPago is summed from them, and they are
        /// the payments passed to PedidosDAO.FinalizarPedidoAsync.
        /// </summary>
        private List<FormaPagamento> FormasPagamentoFinalizacao { get; set; } = new List<FormaPagamento>();
        /// <summary>
        /// Extra comandas merged into this checkout. Their items are already in Itens, and after
        /// finalization each one is deleted together with its abatements.
        /// </summary>
        private List<Pedido> ComandasFinalizacao { get; set; } = new List<Pedido>();
        private Entidade EntidadeSelecionada { get; set; } = new Entidade();
        private Abatimento Abatimento { get; set; } = new Abatimento();
        /// <summary>
        /// Entity code used for a PDV sale paid by convenio. When it is zero, FinalizarItens asks
        /// for an entity and aborts if none is picked.
        /// </summary>
        private int RegistroEntidadeConvenioPDV { get; set; }
        /// <summary>
        /// Description saved with the finalization. FinalizarItens builds it per flow and resets it
        /// to empty at the start of every attempt.
        /// </summary>
        private string TextoFinalizacao { get; set; } = string.Empty;
        private bool IsEmitirNFCe { get; set; }
        private bool IsImprimirDanfeNFCe { get; set; }
        private bool IsPossuiConvenio { get; set; }
        /// <summary>
        /// Kept as a field so that, after a delivery flagged IsVellaVik is processed, the same
        /// parameter object can be handed to the front-cashier window's confirmation.
        /// </summary>
        private FinalizacaoPedido ParametrosFinalizacao { get; set; } = new FinalizacaoPedido();
        /// <summary>
        /// True when only part of the order is closed. On load, items with a positive
        /// SubTotalFinalizacao then recompute a partial subtotal.
        /// </summary>
        private bool Parcial { get; set; }

        /// <summary>
        /// Read once when the window is built. It is passed to FinalizarPedidoAsync, and when true
        /// the DANFCe printout is offered after saving through FinalizarImpressaoNfceOffline.
        /// </summary>
        private bool IsEnvioOffline { get; } = Configuracao.IsEnvioNotaOffline;
        /// <summary>
        /// Enables partial payments (abatements) on deliveries. ExibirLabels switches to the
        /// total-abated view, and a payment below the total due is recorded as an abatement.
        /// </summary>
        public bool IsAbatimentoDelivery { get; } = Configuracao.isUtilizarAbatimentoDelivery;
        /// <summary>
        /// Cleared when the user waives the cover in the cover dialog. While it is true,
        /// ListarLabelsComanda applies the configured cover on load.
        /// </summary>
        public bool CobrarCouvert { get; set; } = true;
        /// <summary>
        /// People at the table for the cover charge. It is zero when the cover is waived, otherwise
        /// it comes from the cover dialog, and ListarLabelsComanda saves it as at least 1.
        /// </summary>
        public int QuantidadePessoasNaMesa { get; set; } = 1;
        /// <summary>
        /// Card acquirer chosen for card payments. Its Cnpj is copied onto payment lines, and a
        /// CodigoCredenciadora of zero blocks finalizing when card data is required.
        /// </summary>
        public Credenciadora Credenciadora { get; set; } = new Credenciadora();
        /// <summary>
        /// Card brand stored as a two-digit string, so 1 becomes "01"; an empty value means no
        /// brand has been chosen yet.
        /// </summary>
        public string Bandeira { get; set; }
        /// <summary>
        /// Set to true at the end of AdicionarFormaPagamento, unless it returned early or threw.
        /// </summary>
        public bool hasRestante { get; set; } = false;

        /// <summary>
        /// Saves the finalization for the current flow and then runs that flow's follow-up steps.
        /// FinalizarItens calls it only after validation and after TextoFinalizacao is built. Each
        /// flow sends the manual plus promotional discount, the change and the NFC-e options.
        /// Afterwards, comandas delete merged comandas and abatements, deliveries delete their row,
        /// and tickets print.
        /// </summary>
        private async Task FinalizarPedidoAsync()
        {
            if (_TipoFinalizacao == TipoFinalizacao.Comanda)
            {
                // Cover items are left out of the items finalized for comandas; the cover
                // deletions below handle them.
                ParametrosFinalizacao = new FinalizacaoPedido
                {
                    NomeTabela = PedidosDAO.NomeTabelaComandas,
                    Texto = TextoFinalizacao,
                    Pedido = Pedido,
                    Itens = Itens.Where(x => !Auxiliar.IsItemCouvert(x)).ToList(),
                    FormasPagamento = FormasPagamentoFinalizacao,
                    ValorDesconto = ValorDesconto + ValorDescontoPromocional,
                    ValorTroco = ValorTroco,
                    IsEmitirNFCe = IsEmitirNFCe,
                    EntidadeNFCe = EntidadeSelecionada,
                    IsImprimirDanfeNFCe = IsImprimirDanfeNFCe,
                    TipoPedido = TipoPedido.Comandas 
                };

                // FinalizarPedido
                await PedidosDAO.FinalizarPedidoAsync(ParametrosFinalizacao, IsEnvioOffline, false);

                // Merged comandas were finalized under the main comanda's items, so each one is
                // now deleted with its user code and its comanda abatements.
                foreach (var comanda in ComandasFinalizacao)
                {
                    PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido, Parametros.Usuario.CodigoUsuario);

                    // The cover record is deleted only when every item in the checkout is a cover
                    // item; the cover items themselves are removed at the end in either case.
                    if (Itens.All(Auxiliar.IsItemCouvert))
                        PedidosDAO.ExcluirCouvertArtistico(comanda.CodigoPedido);

                    AbatimentosDAO.Excluir(comanda.CodigoPedido, (int)TipoFinalizacao.Comanda);
                }

                // The same all-cover rule applied to the main comanda.
                if (Itens.All(Auxiliar.IsItemCouvert))
                    PedidosDAO.ExcluirCouvertArtistico(Pedido.CodigoPedido);

                PedidosDAO.ExcluirItensCouvertArtistico(ItensCouvert);
            }
            else if (_TipoFinalizacao == TipoFinalizacao.Delivery)
            {
                ParametrosFinalizacao = new FinalizacaoPedido
                {
                    NomeTabela = PedidosDAO.NomeTabelaDeliverys,
                    Texto = TextoFinalizacao,
                    Pedido = Pedido,
                    Itens = Itens,
                    FormasPagamento = FormasPagamentoFinalizacao,
                    ValorDesconto = ValorDesconto + ValorDescontoPromocional,
                    ValorTroco = ValorTroco,
                    IsEmitirNFCe = IsEmitirNFCe,
                    EntidadeNFCe = EntidadeSelecionada,
                    IsImprimirDanfeNFCe = IsImprimirDanfeNFCe,
                    TipoPedido = TipoPedido.Deliverys
                };

                // Orders flagged IsVellaVik are not saved or deleted here. They go to the
                // front-cashier window's confirmation after loading ends, and only if that window
                // is open.
                if (!Pedido.IsVellaVik)
                {
                    // Only the delivery flow passes IsAbatimentoDelivery to the DAO; every other
                    // flow passes false.
                    await PedidosDAO.FinalizarPedidoAsync(ParametrosFinalizacao, IsEnvioOffline, IsAbatimentoDelivery);
                    PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, Pedido.CodigoPedido, Parametros.Usuario.CodigoUsuario);
                }
            }
            else if (_TipoFinalizacao == TipoFinalizacao.PDV)
            {
                ParametrosFinalizacao = new FinalizacaoPedido
                {
                    NomeTabela = "PDV",
                    Texto = TextoFinalizacao,
                    Itens = Itens,
                    FormasPagamento = FormasPagamentoFinalizacao,
                    ValorDesconto = ValorDesconto + ValorDescontoPromocional,
                    ValorTroco = ValorTroco,
                    IsEmitirNFCe = IsEmitirNFCe,
                    RegistroEntidadeConvenioPDV = RegistroEntidadeConvenioPDV,
                    EntidadeNFCe = EntidadeSelecionada,
                    IsImprimirDanfeNFCe = IsImprimirDanfeNFCe,
                    TipoPedido = TipoPedido.PDV
                };

                // FinalizarPedido
                await PedidosDAO.FinalizarPedidoAsync(ParametrosFinalizacao, IsEnvioOffline, false);
            }
            else if (_TipoFinalizacao == TipoFinalizacao.Ticket)
            {
                // Tickets send a new Pedido that carries only change, paid and total, so no order
                // code or entity reaches the DAO for them.
                ParametrosFinalizacao = new FinalizacaoPedido
                {
                    NomeTabela = "Tickets",
                    Texto = TextoFinalizacao,
                    Itens = Itens,
                    Pedido = new Pedido
                    {
                        Troco = Pedido.Troco,
                        ValorPago = Pedido.ValorPago,
                        ValorTotal = Pedido.ValorTotal
                    },
                    FormasPagamento = FormasPagamentoFinalizacao,
                    ValorDesconto = ValorDesconto + ValorDescontoPromocional,
                    ValorTroco = ValorTroco,
                    IsEmitirNFCe = IsEmitirNFCe,
                    EntidadeNFCe = EntidadeSelecionada,
                    IsImprimirDanfeNFCe = IsImprimirDanfeNFCe,
                    TipoPedido = TipoPedido.PDV
                };

                // FinalizarPedido
                await PedidosDAO.FinalizarPedidoAsync(ParametrosFinalizacao, IsEnvioOffline, false);
            }

            // Loading is closed here and again by the dispatcher lambda in FinalizarItens after
            // this method returns.
            Auxiliar.FinalizarLoading();

            // In offline mode the DANFCe printout is offered after saving, using the last stored
            // note.
            if (IsEnvioOffline)
                FinalizarImpressaoNfceOffline();

            if (_TipoFinalizacao == TipoFinalizacao.Delivery)
            {
                if (Pedido.IsVellaVik)
                {
                    // The flag is cleared on the saved parameters before they are handed to the
                    // front-cashier window. If that window is not open, nothing confirms the order
                    // here.
                    ParametrosFinalizacao.IsFinalizarLoadingNFCe = false;

                    if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                        await Functions.Functions.ObterWindow<FrenteCaixaWindow>().ConfirmarFinalizacaoDeliveryVellaVikAsync(ParametrosFinalizacao);
                }
            }
            else if (_TipoFinalizacao == TipoFinalizacao.Ticket)
            {
                // The "." seed makes the print run at least once; an empty or whitespace result
                // means success.
                string error = ".";

                // With a PDF conference printer, tickets are printed once and a failure only shows
                // a message.
                if (Configuracao.ImpressoraConferencia.IsPdf)
                {
                    error = Impressao.ImprimirTickets(Itens);

                    if (!string.IsNullOrWhiteSpace(error))
                        Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência novamente?\nDescrição do Erro: {error}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                }
                else
                {
                    // Non-PDF printing checks the server first, then retries until a print
                    // succeeds or the user answers No.
                    Auxiliar.VerificarConsumirServidor();

                    bool hasSucceeded = true;

                    while (!string.IsNullOrWhiteSpace(error) && hasSucceeded)
                    {
                        error = Impressao.ImprimirTickets(Itens);

                        if (!string.IsNullOrWhiteSpace(error))
                            hasSucceeded = Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir os tickets novamente?\nDescrição do Erro: {error}", Title, MessageBoxTipo.YesNo);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the window for one order and flow; partial mode is off by default. A zero order
        /// total is rebuilt from the items, comanda-only values (waiter rate and minimum cover) are
        /// loaded, promotions are applied, and the layout is adjusted per flow before Loaded fires.
        /// </summary>
        public PedidoFinalizacaoWindow(Functions.HttpClientService httpClientService, Pedido pedido, List<Pedido.Item> itens, TipoFinalizacao tipoFinalizacao, bool parcial = false) {
            _client = httpClientService;
            _errorHandler = new( httpClientService );
            Bandeira = string.Empty;

            InitializeComponent();

            Pedido = pedido;
            Itens = itens;
            // Cover items are taken from the full list here, including any already flagged
            // IsExcluido.
            ItensCouvert = Itens.Where(Auxiliar.IsItemCouvert).ToList();
            _TipoFinalizacao = tipoFinalizacao;
            Parcial = parcial;
            CodigoPedido = pedido.CodigoPedido;

            // Total = Σ(quantity × price + surcharge) + delivery fee. For example, 2 × 15.00 with
            // a 1.00 surcharge plus a 5.00 fee gives 36.00.
            if (Pedido.ValorTotal == 0)
            {
                Pedido.ValorTotal = itens.Sum(i => (i.Quantidade * i.Preco) + i.Acrescimo) + Pedido.TaxaEntrega;
            }

            // For IsVellaVik deliveries, the incoming ValorTroco is treated as the cash handed
            // over: it moves to Troco, and ValorTroco becomes the change. With a 36.00 total and
            // 50.00 handed over, Troco is 50.00 and ValorTroco is 14.00.
            if (pedido.IsVellaVik && _TipoFinalizacao == TipoFinalizacao.Delivery)
            {
                Pedido.ValorTotal = itens.Sum(i => (i.Quantidade * i.Preco) + i.Acrescimo) + Pedido.TaxaEntrega;
                Pedido.Troco = Pedido.ValorTroco;
                Pedido.ValorTroco = (Pedido.ValorTroco > 0) ? (Pedido.Troco - Pedido.ValorTotal) : Pedido.ValorTroco;
                ValorTroco = Pedido.ValorTroco;
            }

            switch (_TipoFinalizacao)
            {
                case TipoFinalizacao.Comanda:
                    TaxaGarcom = Configuracao.TaxaGarcom;
                    // Cover is the sum of non-excluded cover-item subtotals, raised to the
                    // configured minimum. With no cover items and a 10.00 setting it becomes
                    // 10.00.
                    ValorCouvertArtistico = itens.Where(x => Auxiliar.IsItemCouvert(x) && !x.IsExcluido).Sum(x => x.Subtotal);

                    if (ValorCouvertArtistico < Configuracao.CouvertArtistico)
                        ValorCouvertArtistico = Configuracao.CouvertArtistico;

                    break;
            }

            // Sets ValorTotal and the promotional discount before Loaded runs.
            DefinirDescontoPromocional();

            // Only comandas show the comanda list. For other flows the first grid column is
            // removed and the main panel is moved into column 0, so the layout does not keep an
            // empty column.
            if (_TipoFinalizacao == TipoFinalizacao.Comanda)
            {
                borderComandas.Visibility = Visibility.Visible;
            }
            else
            {
                borderComandas.Visibility = Visibility.Collapsed;
                gridGeral.ColumnDefinitions.RemoveAt(0);
                Grid.SetColumn(gridPrincipal, 0);
            }

            // The offline label is shown only when notes are sent offline.
            if (IsEnvioOffline)
            {
                lbModoOffline.Visibility = Visibility.Visible;
            }
            else
            {
                lbModoOffline.Visibility = Visibility.Hidden;
            }

            // The abated-total panel starts hidden; ExibirLabels shows it only in
            // delivery-abatement mode.
            if (spTotalAbatido.Visibility == Visibility.Visible) {
                spTotalAbatido.Visibility = Visibility.Collapsed;
            }

            // The people counter is shown only for comandas and collapsed for every other flow.
            if (_TipoFinalizacao == TipoFinalizacao.Comanda) {
                if (cvPessoas == null || cvPessoas.Visibility != Visibility.Visible) {
                    cvPessoas.Visibility = Visibility.Visible;
                }
            } else {
                if (cvPessoas != null && cvPessoas.Visibility == Visibility.Visible)
                    cvPessoas.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// ObterValoresItens returns a tuple: the first value is used as the total and the second
        /// as the promotional discount. Cover and excluded items are left out.
        /// </summary>
        private void DefinirDescontoPromocional()
        {
            var valoresItens = PromocoesDAO.ObterValoresItens(Itens.Where(x => !Auxiliar.IsItemCouvert(x) && !x.IsExcluido).ToList());

            ValorDescontoPromocional = valoresItens.Item2;
            ValorTotal = valoresItens.Item1;
        }

        /// <summary>
        /// All data loading, payment prefill and button setup run once the window has loaded.
        /// </summary>
        private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await CarregarInformacoesAsync();
        }

        /// <summary>
        /// Fixed letters run actions, X and N only when NFC-e is on, and every other key is matched
        /// against payment-method shortcuts. A key handled by an earlier case never reaches the
        /// shortcuts, so a method using F, K or G as its shortcut cannot be picked by key.
        /// </summary>
        private async void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F:
                    await FinalizarItens(false);
                    break;
                case Key.K:
                    AdicionarComanda();
                    break;
                case Key.OemPlus:
                case Key.Add:
                case Key.Insert:
                    AumentarQuantidadePessoas();
                    break;
                case Key.OemMinus:
                case Key.Subtract:
                case Key.Delete:
                    DiminuirQuantidadePessoas();
                    break;
                case Key.Z:
                    ValidarDesconto();
                    break;
                case Key.X when Configuracao.isUtilizarNFCe:
                    IdentificarCliente();
                    break;
                case Key.N when Configuracao.isUtilizarNFCe:
                    await FinalizarItens(true);
                    break;
                case Key.G:
                    AlterarTaxaGarcom();
                    break;
                case Key.I:
                    await ImprimirConferenciaAsync();
                    break;
                case Key.H:
                    CalcularCouvertArtistico();
                    break;
                default:
                    AdicionarFormaPagamentoAtalho(e);
                    break;
            }
        }

        /// <summary>
        /// Removes the selected payment. When a stored abatement matches the order, method and
        /// value, the user must confirm and the abatement is deleted first; a payment without one
        /// is removed without asking.
        /// </summary>
        private void btnExcluirPagamento_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgFormasPagamento.SelectedItem is not FormaPagamento formaPagamento)
                    return;

                formaPagamento.Abatimento = AbatimentosDAO.ObterAbatimento(CodigoPedido, formaPagamento.CodigoFormaPagamento, formaPagamento.Valor);

                if (formaPagamento.Abatimento.RegistroFinalizacao != 0)
                {
                    if (!Auxiliar.ExibirMensagem($"Confirma remover o pagamento {formaPagamento.Abatimento.FormaPagamento.NomeFormaPagamento} de {formaPagamento.Valor:C}?", Title, MessageBoxTipo.YesNo))
                        return;
                    string planoConta = string.Empty;

                    if (_TipoFinalizacao == TipoFinalizacao.Comanda) {
                        // For comandas, the plan account is the text after the first "(" with ")"
                        // removed. For "Dinheiro R$ 10,00 (Mesa)" that is "Mesa"; a name without
                        // "(" gives an empty string.
                        planoConta = formaPagamento.NomeFormaPagamento.Contains("(") ? formaPagamento.NomeFormaPagamento.Split('(')[1].Replace(")","") : string.Empty;
                    }
                    AbatimentosDAO.Excluir(formaPagamento, planoConta);
                }

                // Removes the first payment with the same method and value, so two identical
                // payments take two clicks.
                FormasPagamentoFinalizacao.Remove(FormasPagamentoFinalizacao.First(x => x.CodigoFormaPagamento == formaPagamento.CodigoFormaPagamento && x.Valor == formaPagamento.Valor));

                // Removing a cash payment clears the cash-handed amount, so AtualizarValores stops
                // deriving change from Pedido.Troco.
                if (formaPagamento.NomeFormaPagamento.ToLower().Contains("dinheiro"))
                    Pedido.Troco = 0;

                AtualizarValores();
                dgItens.Items.Refresh();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void dgFormasPagamentoSelecionar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (dgFormasPagamentoSelecionar.SelectedItem is not FormaPagamento formaPagamento)
                    return;

                AdicionarFormaPagamento(formaPagamento);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void btnDiminiuirQuantidade_Click(object sender, RoutedEventArgs e)
        {
            DiminuirQuantidadePessoas();
        }

        private void btnAumentarQuantidade_Click(object sender, RoutedEventArgs e)
        {
            AumentarQuantidadePessoas();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Taking a merged comanda out drops its items by RegistroPedido, rebuilds the title and
        /// recomputes the totals.
        /// </summary>
        private void lvwComandasFinalizacao_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (lvwComandasFinalizacao.SelectedItem is not Pedido pedido)
                return;

            if (!Auxiliar.ExibirMensagem($"Confirma retirar a comanda {pedido.CodigoPedido} da finalização?", Title, MessageBoxTipo.YesNo))
                return;

            ComandasFinalizacao.Remove(pedido);

            Title = $"Finalização de Itens da Comanda {Pedido.CodigoPedido}";

            foreach (var pedidoStr in ComandasFinalizacao)
                Title += $", {pedidoStr.CodigoPedido}";

            // The filter builds a new list instead of removing items in place.
            Itens = Itens.Where(c => c.RegistroPedido != pedido.CodigoPedido).ToList();
            AtualizarComandasFinalizacao();
            lvwComandasFinalizacao.SelectedIndex = -1;
        }

        private void btnAdicionarComanda_Click(object sender, RoutedEventArgs e)
        {
            AdicionarComanda();
        }

        private void btnInformacoesItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Pedido.Item item)
                    return;

                if (Auxiliar.IsAbertoWindow<PedidoItemWindow>())
                    Functions.Functions.ObterWindow<PedidoItemWindow>().Close();
                // Only one item-details window is kept open. The mode argument is 1 for comandas
                // and 2 for other flows.
                new PedidoItemWindow(item, Pedido, new(), false, _TipoFinalizacao == TipoFinalizacao.Comanda ? 1 : 2, true).ShowDialog();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void btnInformarDesconto_Click(object sender, RoutedEventArgs e)
        {
            ValidarDesconto();
        }

        private void btnIdentificarCliente_Click(object sender, RoutedEventArgs e)
        {
            IdentificarCliente();
        }

        private async void btnEmitirNFCe_Click(object sender, RoutedEventArgs e)
        {
            await FinalizarItens(Configuracao.isUtilizarNFCe);
        }

        private void btnAlterarTaxaGarcom_Click(object sender, RoutedEventArgs e)
        {
            AlterarTaxaGarcom();
        }

        private async void btnImprimirConferencia_Click(object sender, RoutedEventArgs e)
        {
            await ImprimirConferenciaAsync();
        }

        private void btnDiminuirQuantidadeItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Pedido.Item item)
                    return;

                // Quantities are locked once any payment exists, so totals cannot change under
                // payments that are already sized.
                if (!FormasPagamentoFinalizacao.Count.Equals(0))
                {
                    Auxiliar.ExibirMensagem("Não é possível diminuir a quantidade quando já existe algum pagamento.", "Diminuir Quantidade", imagem: MessageBoxImagem.Atencao);
                    return;
                }

                // Quantity never goes below 1 here; the line is discarded with the exclude button
                // instead.
                if (item.Quantidade > 1)
                {
                    item.Quantidade -= 1;
                    // The surcharge is rescaled per unit from the original values: a 3.00
                    // surcharge on 3 units becomes 2.00 at 2 units.
                    item.Acrescimo = item.AcrescimoAnterior / item.QuantidadeAnterior * item.Quantidade;

                    // ItemsSource is set to null first so the grid rebinds to the new filtered
                    // query.
                    dgItens.ItemsSource = null;
                    dgItens.ItemsSource = Itens.Where(i => !i.IsExcluido);

                    // Here the cover is price × quantity of non-excluded cover items, not their
                    // Subtotal.
                    Pedido.ValorCouvertArtistico = ValorCouvertArtistico = Itens.Where(x => Auxiliar.IsItemCouvert(x) && !x.IsExcluido).Sum(x => x.Preco * x.Quantidade);

                    AtualizarValoresItens();
                    AtualizarValores();
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void btnAumentarQuantidadeItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Pedido.Item item)
                    return;

                if (!FormasPagamentoFinalizacao.Count.Equals(0))
                {
                    Auxiliar.ExibirMensagem("Não é possível aumentar a quantidade quando já existe algum pagamento.", "Aumentar Quantidade", imagem: MessageBoxImagem.Atencao);
                    return;
                }

                // Quantity can only be raised back up to QuantidadeAnterior, never above the
                // quantity on the order.
                if (item.QuantidadeAnterior > item.Quantidade)
                {
                    item.Quantidade++;
                    item.Acrescimo = item.AcrescimoAnterior / item.QuantidadeAnterior * item.Quantidade;

                    dgItens.ItemsSource = null;
                    dgItens.ItemsSource = Itens.Where(i => !i.IsExcluido);

                    Pedido.ValorCouvertArtistico = ValorCouvertArtistico = Itens.Where(x => Auxiliar.IsItemCouvert(x) && !x.IsExcluido).Sum(x => x.Preco * x.Quantidade);

                    AtualizarValoresItens();
                    AtualizarValores();
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private async void btnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Pedido.Item item)
                    return;

                if (!Auxiliar.ExibirMensagem($"Confirmar descartar o item '{item.NomeMercadoriaAgrupamento}' da finalização?", Title, MessageBoxTipo.YesNo))
                    return;

                // The item is removed by CodigoItem. All added payments are dropped before
                // everything reloads, because they were sized against the old total.
                Itens = Itens.Where(f => !f.CodigoItem.Equals(item.CodigoItem)).ToList();

                dgItens.ItemsSource = null;
                dgItens.ItemsSource = Itens.Where(i => !i.IsExcluido);

                ExcluirFormasPagamento();
                await CarregarInformacoesAsync();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void btnCalcularCouvertArtistico_Click(object sender, RoutedEventArgs e)
        {
            CalcularCouvertArtistico();
        }

        private void MetroWindow_Activated(object sender, EventArgs e)
        {
            Opacity = 1;
        }

        /// <summary>
        /// Edits brand and acquirer for the selected payment. Both are saved on the order, then the
        /// same payment object is put back in the list with the new brand and acquirer CNPJ.
        /// </summary>
        private void btnEditarPagamento_Click(object sender, RoutedEventArgs e) {
            if (dgFormasPagamento.SelectedItem is not FormaPagamento formaPagamento) {
                return;
            }

            CredenciadoraPagamentoWindow credenciadoraWindow = new(formaPagamento);

            // The credit flag sent to the DAO is true only for deliveries.
            bool isCredito = _TipoFinalizacao == TipoFinalizacao.Delivery;

            if (credenciadoraWindow.ShowDialog() == true)
            {
                // One-character brands are left-padded to two digits, so "1" becomes "01".
                Bandeira = credenciadoraWindow.Bandeira.Length == 1 ? credenciadoraWindow.Bandeira.PadLeft(2, '0') : credenciadoraWindow.Bandeira;
                Credenciadora = credenciadoraWindow.Credenciadora;

                PedidosDAO.AtualizarCondicaoPagamento(Pedido.CodigoPedido, Bandeira, Credenciadora, isCredito);

                // Remove o item com a mesma condicao
                FormasPagamentoFinalizacao = dgFormasPagamento.Items.Cast<FormaPagamento>().Where(p => !ReferenceEquals(p, formaPagamento)).ToList();
                // Faz a formatacao dos valores necerssarios para passar a condicao em forma de pagamento
                FormaPagamento pagamentoAdd = formaPagamento;
                pagamentoAdd.BandeiraNF = Bandeira;
                pagamentoAdd.CnpjCredenciadora = Credenciadora.Cnpj;
                // Adiciona a forma de pagamento com o padrão
                FormasPagamentoFinalizacao.Add(pagamentoAdd);
                // Atualiza os valores
                AtualizarValores();
                // The confirmation message closes itself; the last argument is passed to
                // ExibirMensagem as given.
                Auxiliar.ExibirMensagem("Registro Salvo", "Editar Condicao Pagamento", MessageBoxTipo.OK, MessageBoxImagem.Informacao, 4);
            }
        }

        /// <summary>
        /// Loads everything the window shows, in the order the totals depend on. Stored abatements
        /// and the delivery payment go into the payment list first, then labels, then the picker
        /// and the totals. After that the saved payment is applied, buttons are removed per
        /// configuration and flow, and any change is persisted. It runs on Loaded and after an item
        /// is discarded.
        /// </summary>
        private async Task CarregarInformacoesAsync()
        {
            try
            {
                // Dims the front-cashier window behind this dialog.
                if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                    Functions.Functions.ObterWindow<FrenteCaixaWindow>().Opacity = 0.5;

                ToogleCouvertMesa();

                // Partial checkout recomputes the subtotal of each item being closed before any
                // total is taken.
                if (Parcial)
                    foreach (var item in Itens)
                        if (item.SubTotalFinalizacao > 0)
                            item.CalcularSubTotalParcial();

                ListarAbatimentosEncomentdas();
                CarregarAbatimentosComanda();
                CarregarPagamentosDelivery();
                ListarLabels();
                dgItens.ItemsSource = Itens.Where(i => !i.IsExcluido);

                // Closes the window when there are no items and neither new comandas nor counter
                // mode is on, or when the flow is not one of the four known types. && binds
                // tighter than ||, so the first three conditions group together.
                if (Itens.Count == 0 && !Configuracao.isUtilizarNovasComandas && !Configuracao.isUtilizarBalcao ||
                    !(_TipoFinalizacao == TipoFinalizacao.Comanda || _TipoFinalizacao == TipoFinalizacao.Delivery  ||  _TipoFinalizacao == TipoFinalizacao.Ticket ||  _TipoFinalizacao == TipoFinalizacao.PDV))
                {
                    Auxiliar.ExibirMensagem("Alguma coisa aconteceu. Não detectamos nenhum item para finalização. Por favor, tente novamente.", Title, MessageBoxTipo.OK, imagem: MessageBoxImagem.Atencao);
                    Close();

                    return;
                }

                CarregarValoresFormasPagamento();

                // AdicionarFormaPagamento with isPedirValor false adds no line; it only refreshes
                // the totals. Prefilled payments therefore come from CarregarAbatimentosComanda
                // and CarregarPagamentosDelivery, and this step just recalculates with them in the
                // list.
                if (Pedido.FormaPagamento.CodigoFormaPagamento != 0)
                {
                    var formaPagamento = FormasPagamento.FirstOrDefault(f => f.CodigoFormaPagamento == Pedido.FormaPagamento.CodigoFormaPagamento);

                    if (formaPagamento != null)
                        AdicionarFormaPagamento(formaPagamento, false);
                }
                else if (_TipoFinalizacao == TipoFinalizacao.Comanda) // Se houver mais de 1 comanda da finalizado mais de uma vez na FC
                {
                    foreach (var abat in AbatimentosDAO.ListaAbatimentos(CodigoPedido, _TipoFinalizacao).Where(x => !x.isConcluido).ToList())
                    {
                        AdicionarFormaPagamento(new FormaPagamento
                        {
                            CodigoFormaPagamento = abat.FormaPagamento.CodigoFormaPagamento,
                            NomeFormaPagamento = abat.FormaPagamento.NomeFormaPagamento,
                            TipoFormaPagamentoNF = abat.FormaPagamento.TipoFormaPagamentoNF,
                            isConvenio = abat.FormaPagamento.isConvenio,
                            Valor = abat.ValorAbatido,
                            Abatimento = abat
                        }, false);
                    }
                }

                // A ticket sale that is already fully paid finalizes at once when NFC-e is not in
                // use.
                if (_TipoFinalizacao == TipoFinalizacao.Ticket && ValorRestante == 0 && !Configuracao.isUtilizarNFCe)
                {
                    await FinalizarItens(Configuracao.isUtilizarNFCe);
                }

                // Without NFC-e, the identify-customer button is removed and the finalize button
                // takes the plain finalize style.
                if (!Configuracao.isUtilizarNFCe)
                {
                    btnIdentificarCliente.IsEnabled = false;

                    if (spOpcoes.Children.Contains(btnIdentificarCliente))
                        spOpcoes.Children.Remove(btnIdentificarCliente);

                    btnEmitirNFCe.Style = (Style)FindResource("BotaoFinalizarItens");
                }

                VerificarNotaFiscalPedido();

                // Orders flagged IsVellaVik lose the manual discount button.
                if (Pedido.IsVellaVik)
                {
                    btnInformarDesconto.IsEnabled = false;

                    if (spOpcoes.Children.Contains(btnInformarDesconto))
                        spOpcoes.Children.Remove(btnInformarDesconto);
                }

                // Tickets lose the conference button; ImprimirConferenciaAsync has no ticket
                // branch either.
                if (_TipoFinalizacao == TipoFinalizacao.Ticket)
                {
                    btnImprimirConferencia.IsEnabled = false;

                    if (spOpcoes.Children.Contains(btnImprimirConferencia))
                        spOpcoes.Children.Remove(btnImprimirConferencia);
                }

                // Positive change is copied to the order and saved to its table for deliveries and
                // comandas. Orders flagged IsVellaVik are skipped; their change was set in the
                // constructor.
                if (ValorTroco > 0 && !Pedido.IsVellaVik)
                {
                    Pedido.ValorTroco = ValorTroco;

                    if (_TipoFinalizacao == TipoFinalizacao.Delivery)
                    {
                        PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, Pedido, true, true);
                    }
                    else if (_TipoFinalizacao == TipoFinalizacao.Comanda)
                    {
                        PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, Pedido, true, true);
                    }
                }

                VerificarPedido();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Each stored abatement of the comanda becomes a payment line carrying its Abatimento, so
        /// a reopened comanda shows what was already paid.
        /// </summary>
        private void CarregarAbatimentosComanda()
        {
            if (_TipoFinalizacao == TipoFinalizacao.Comanda)
            {
                var abatimentos = AbatimentosDAO.ListaAbatimentos(Pedido.CodigoPedido, _TipoFinalizacao);

                foreach (var abatimento in abatimentos)
                {
                    FormasPagamentoFinalizacao.Add(new FormaPagamento
                    {
                        Valor = abatimento.ValorAbatido,
                        CodigoFormaPagamento = abatimento.FormaPagamento.CodigoFormaPagamento,
                        NomeFormaPagamento = abatimento.FormaPagamento.NomeFormaPagamento,
                        Abatimento = abatimento
                    });
                }
            }
        }

        /// <summary>
        /// A delivery with a saved payment method gets one payment line for the whole order, with
        /// the order's brand and acquirer. Cash with change is recorded as total plus change: 36.00
        /// with 14.00 change gives a 50.00 cash line.
        /// </summary>
        private void CarregarPagamentosDelivery()
        {
            if (_TipoFinalizacao == TipoFinalizacao.Delivery)
            {
                if (Pedido.FormaPagamento.CodigoFormaPagamento != 0)
                {
                    // The method is looked up by code in the full method list, so its name and
                    // convenio flag come from the current registry.
                    var formaPagamento = FormasPagamentoDAO.Listar().FirstOrDefault(f => f.CodigoFormaPagamento == Pedido.FormaPagamento.CodigoFormaPagamento);

                    if (formaPagamento != null)
                    {
                        string registroCNPJ = Pedido?.FormaPagamento?.CnpjCredenciadora ?? string.Empty;
                        Credenciadora = CredenciadorasDAO.Recuperar(registroCNPJ);

                        Bandeira = Pedido.FormaPagamento.BandeiraNF;

                        if (formaPagamento.NomeFormaPagamento.Equals("dinheiro", StringComparison.InvariantCultureIgnoreCase) && Pedido?.ValorTroco > 0)
                        {
                            FormasPagamentoFinalizacao.Add(new FormaPagamento
                            {
                                Valor = Pedido.ValorTotal + Pedido.ValorTroco,
                                CodigoFormaPagamento = formaPagamento.CodigoFormaPagamento,
                                NomeFormaPagamento = formaPagamento.NomeFormaPagamento,
                                BandeiraNF = Bandeira,
                                CnpjCredenciadora = Credenciadora.Cnpj,
                                isConvenio = formaPagamento.isConvenio
                            });
                        }
                        else
                        {
                            FormasPagamentoFinalizacao.Add(new FormaPagamento
                            {
                                Valor = Pedido.ValorTotal,
                                CodigoFormaPagamento = formaPagamento.CodigoFormaPagamento,
                                NomeFormaPagamento = formaPagamento.NomeFormaPagamento,
                                BandeiraNF = Bandeira,
                                CnpjCredenciadora = Credenciadora.Cnpj,
                                isConvenio = formaPagamento.isConvenio
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the item-driven totals after items, discount, fee or cover change; callers
        /// then run AtualizarValores to fold in the payments. For comandas, DefinirCouvertArtistico
        /// also saves the order during this step.
        /// </summary>
        private void AtualizarValoresItens()
        {
            Tuple<decimal, decimal, decimal> valoresItens = PromocoesDAO.ObterValoresItens(Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)).ToList());

            // ValorTotal comes from item subtotals; only the promotional discount is taken from
            // the tuple.
            ValorTotal = Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)).Sum(x => x.Subtotal); // Subtotal da selecao

            // Faz os calculos para o couvert
            DefinirCouvertArtistico();

            // The waiter fee is charged on the subtotal after the promotional discount: 100.00
            // minus 10.00 at 10% gives 9.00. When TaxaGarcom is zero the previous amount stays,
            // which keeps a delivery's delivery fee.
            decimal subTotalFinalizacao = ValorTotal - (decimal)valoresItens.Item2;

            if (TaxaGarcom > 0)
                ValorTaxaGarcomEntrega = Pedido.ValorTaxaGarcom = subTotalFinalizacao * (TaxaGarcom / 100);

            ValorDescontoPromocional = valoresItens.Item2;

            if (ValorAbatido > 0)
            {
                ValorTotalAPagar = ValorTotal - ValorAbatido - ValorDescontoPromocional - ValorDesconto + ValorTaxaGarcomEntrega + ValorCouvertArtistico;
                ValorAbatido = Math.Round(ValorAbatido, 2);
                lblValorAbatido.Content = ValorAbatido.ToString("C");
            }
            else
            {
                ValorTotalAPagar = ValorTotal - ValorDescontoPromocional - ValorDesconto + ValorTaxaGarcomEntrega + ValorCouvertArtistico;
            }

            // The amount due is rounded to cents before the remaining amount is derived from it.
            ValorTotalAPagar = Math.Round(ValorTotalAPagar, 2);
            ValorRestante = ValorTotalAPagar - ValorPago;
     
            lblDesconto.Content = ValorDesconto.ToString("C");
            lblValorTotal.Content = ValorTotal.ToString("C");
            lblValorPessoa.Content = ValorRestante.ToString("C");
            lblRestante.Content = ValorRestante.ToString("C");
            lblTotalAPagar.Content = ValorTotalAPagar.ToString("C");
            lblDescontoPromocional.Content = ValorDescontoPromocional.ToString("C");

            if (ValorDescontoPromocional > 0)
            {
                lblDescontoPromTitle.Visibility = Visibility.Visible;
                lblDescontoPromocional.Visibility = Visibility.Visible;
            }
            else
            {
                lblDescontoPromTitle.Visibility = Visibility.Collapsed;
                lblDescontoPromocional.Visibility = Visibility.Collapsed;
            }

            if (ValorTaxaGarcomEntrega > 0)
            {
                lblTaxaEntregaGarcom.Visibility =
                    lblTaxaEntregaGarcomInfo.Visibility = Visibility.Visible;

                lblTaxaEntregaGarcom.Content = ValorTaxaGarcomEntrega.ToString("C2");
            }
            else
            {
                lblTaxaEntregaGarcom.Visibility =
                    lblTaxaEntregaGarcomInfo.Visibility = Visibility.Collapsed;
            }

            if (ValorCouvertArtistico > 0)
            {
                lblCouvertArtistico.Visibility =
                    lblTCouvertArtisticoInfo.Visibility = Visibility.Visible;

                lblCouvertArtistico.Content = ValorCouvertArtistico.ToString("C2");
            }
            else
            {
                lblCouvertArtistico.Visibility =
                    lblTCouvertArtisticoInfo.Visibility = Visibility.Collapsed;
            }

            // The people count resets to 1, so the per-person split starts over after any change
            // to the totals.
            lblQuantidadePessoas.Content = "1";
        }

        /// <summary>
        /// For comandas only, the cover becomes Σ price × quantity of non-excluded cover items,
        /// replacing any earlier value. The comanda is saved right away.
        /// </summary>
        private void DefinirCouvertArtistico()
        {
            if (_TipoFinalizacao != TipoFinalizacao.Comanda)
                return;

            Pedido.ValorCouvertArtistico = ValorCouvertArtistico = Itens.Where(i => !i.IsExcluido && Auxiliar.IsItemCouvert(i)).Sum(x => x.Preco * x.Quantidade); // atualiza aqui o valor do couvert do pedido se preciso.
            ItensCouvert = Itens.Where(i => !i.IsExcluido && Auxiliar.IsItemCouvert(i)).ToList(); // Seleciona os itens que teram dados atualizados ao final da finalizacao.

            PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, Pedido, true, true);
        }

        /// <summary>
        /// Checks and closes the checkout; the argument chooses NFC-e emission. Every failed check
        /// shows a message and returns before anything is saved. Flags and text are reset first, so
        /// a previous aborted attempt leaves nothing behind.
        /// </summary>
        private async Task FinalizarItens(bool _isEmitirNFCe) {
            // The disabled-button check also blocks the F and N shortcuts and the automatic ticket
            // finalization.
            if (!btnEmitirNFCe.IsEnabled)
                return;

            IsImprimirDanfeNFCe = false;
            IsEmitirNFCe = _isEmitirNFCe;
            IsPossuiConvenio = false;
            TextoFinalizacao = string.Empty;

            // The recipient cannot have the same CPF/CNPJ as the issuer.
            if (Pedido.Entidade.CpfCnpj == Configuracao.CpfCnpjCliente)
            {
                Auxiliar.ExibirMensagem("Operação não permitida. Destinario com identificação igual ao do emitente, favor usar CPF/CNPJ diferente", "Operação Não Permitida");
                return;
            }

            // Card lines of NF type 03 or 04 need a brand and an acquirer when NT2015_2 or the
            // acquirer option is on. The check reads the grid rows.
            bool isAtualizarBandeira = Configuracao.useNT2015_2 || Configuracao.isUtitlizarCredenciadora;
            bool isCartao = dgFormasPagamento.Items.Cast<FormaPagamento>().Any(x => x.TipoFormaPagamentoNF == "03" || x.TipoFormaPagamentoNF == "04");

            if (isAtualizarBandeira && isCartao)
            {
                if (Credenciadora.CodigoCredenciadora <= 0 || string.IsNullOrWhiteSpace(Bandeira))
                {
                    Auxiliar.ExibirMensagem("Operação não permitida. Insira a Bandeira e Credenciadora do cartão", "Operação Não Permitida");
                    return;
                }
            }

            try
            {
                // Finalizar a venda
                if (ValorPago.Equals(0))
                {
                    Auxiliar.ExibirMensagem("Nenhum pagamento adicionado. Favor inserir valor e forma de pagamento.", Title, imagem: MessageBoxImagem.Atencao);
                    return;
                }

                // Deliveries skip this check; every other flow must have paid at least the amount
                // due, unless that amount is zero or less.
                if (ValorPago < ValorTotalAPagar && ValorTotalAPagar > 0 && _TipoFinalizacao != TipoFinalizacao.Delivery)
                {
                    Auxiliar.ExibirMensagem("O valor total não foi atingido.", Title, imagem: MessageBoxImagem.Atencao);
                    return;
                }

                // For NFC-e, at least one item must allow NFC-e emission. The certificate check
                // only warns; it never blocks finalizing.
                if (IsEmitirNFCe)
                {
                    // Verificar Vencimento do certificado digital
                    VerificarVencimentoCertificadoDigital();

                    // Somente mercadorias que emitem NFCe
                    var listaItensNFCe = Itens.Where(i => !i.Mercadoria.isBloquearEmissaoNFCe).ToList();

                    if (listaItensNFCe.Count <= 0)
                    {
                        Auxiliar.ExibirMensagem("A venda não possui nenhum item que emite NFC-e. Verifique as configurações da mercadoria e tente novamente.", Title, imagem: MessageBoxImagem.Atencao);
                        return;
                    }

                    if (Configuracao.isExibirPerguntaImpressaoDANFCe && Auxiliar.ExibirMensagem("Deseja realizar a impressão do DANFCe?", "Imprimir DANFCe", MessageBoxTipo.YesNo))
                    {
                        IsImprimirDanfeNFCe = true;
                    }
                }

                // Any convenio payment line makes an entity mandatory for comandas and PDV.
                IsPossuiConvenio = FormasPagamentoFinalizacao.Any(x => x.isConvenio);

                // Se não for PDV, gravar a tabela de preço padrão da configuração
                int codigoTabelaPreco = 0;
                // Cost prices are read from the configured default price table, except for PDV,
                // which passes table 0.
                if (_TipoFinalizacao != TipoFinalizacao.PDV)
                    codigoTabelaPreco = Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco;

                foreach (Pedido.Item item in Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)))
                {
                    item.PrecoCusto = TabelasPrecoDAO.RecuperarPrecoCusto(
                        codigoTabelaPreco,
                        item.Mercadoria.CodigoMercadoria,
                        item.Mercadoria.TamanhoPadrao.CodigoTamanho,
                        item.Preco
                    );
                }

                // A comanda paid by convenio with no entity opens the picker; cancelling it, or
                // picking an entity with code 0, aborts.
                if (_TipoFinalizacao == TipoFinalizacao.Comanda)
                {
                    if (IsPossuiConvenio && Pedido.Entidade.CodigoEntidade == 0)
                    {
                        var selecionarClienteWindow = new SelecaoEntidadeWindow();

                        selecionarClienteWindow.ShowDialog();

                        if (selecionarClienteWindow.DialogResult == true && selecionarClienteWindow.Entidade.CodigoEntidade > 0)
                        {
                            Pedido.Entidade = selecionarClienteWindow.Entidade;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // If any item came in online, the portal must accept the close first. A
                    // non-empty message counts as failure and aborts.
                    if (Itens.Any(x => x.Online))
                    {
                        var fields = new
                        {
                            CodigoEmpresa = Configuracao.CodigoEmpresaAlimentare,
                            CodigoComanda = Pedido.CodigoPedido,
                        };

                        var controller = $"{Parametros.URL_PORTAL_PEDIDOS}/api/Pedidos/v1/Comandas/Finalizar";

                        var message = await _client.PostAsync<string>(controller, fields);

                        if (!string.IsNullOrWhiteSpace(message.Mensagem))
                        {
                            Auxiliar.ExibirMensagem($"Para finalizar essa comanda é necessário possuir conexão com a internet! {Environment.NewLine}{message.Mensagem}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true, MessageBoxTamanho.Grande);
                            return;
                        }
                    }

                    int ItensLista = Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)).Count();
                    // The conference slip is offered only for a single, unmerged comanda that has
                    // non-cover items and a configured printer. isFinalizacao is set around the
                    // call so the slip lists the payments.
                    if (Configuracao.ImpressoraConferencia.CodigoImpressora != 0 && ItensLista != 0 && Configuracao.isExibirOpcaoConferenciaFinalizacao && ComandasFinalizacao.Count == 0)
                    {
                        if (Auxiliar.ExibirMensagem($"Deseja realizar impressão de conferência dos itens selecionados da comanda {Pedido.CodigoPedido}?", Title, imagem: MessageBoxImagem.Interrogacao, retorno: MessageBoxTipo.YesNo))
                        {
                            isFinalizacao = true;
                            await ImprimirConferenciaComandaAsync();
                            isFinalizacao = false;
                        }
                    }

                    // The text names the comanda and its date, then the client in parentheses when
                    // there is one.
                    TextoFinalizacao = $"Comanda {Pedido.CodigoPedido} de {Pedido.DataHoraPedido}";

                    if (!string.IsNullOrWhiteSpace(Pedido.NomeCliente))
                        TextoFinalizacao += " (" + Pedido.NomeCliente + ")";

                    // Merged codes are appended as " (12,15)": each code gets a trailing comma,
                    // and Substring drops the last one before ")" is added.
                    if (ComandasFinalizacao.Count > 0)
                    {
                        TextoFinalizacao += " (";

                        foreach (Pedido comanda in ComandasFinalizacao)
                            TextoFinalizacao += $"{comanda.CodigoPedido},";

                        TextoFinalizacao = TextoFinalizacao.Substring(0, TextoFinalizacao.Length - 1);

                        TextoFinalizacao += ")";
                    }
                }
                else if (_TipoFinalizacao == TipoFinalizacao.Delivery)
                {
                    // Delivery counts every non-excluded item, including cover items.
                    int ItensLista = Itens.Where(i => !i.IsExcluido).Count();

                    if (Configuracao.ImpressoraConferencia.CodigoImpressora != 0 && ItensLista != 0 && Configuracao.isExibirOpcaoConferenciaFinalizacao && !Pedido.IsVellaVik)
                    {
                        if (Auxiliar.ExibirMensagem($"Deseja realizar impressão de conferência do delivery {Pedido.CodigoPedido}?", Title, imagem: MessageBoxImagem.Interrogacao, retorno: MessageBoxTipo.YesNo))
                        {
                            await ImprimirConferenciaDeliveryAsync();
                        }
                    }

                    // The last matching rule wins: the delivery text first, then the IsVellaVik
                    // text, then the pickup text when delivery abatements are on.
                    TextoFinalizacao = $"Delivery {Pedido.CodigoPedido} de {Pedido.DataHoraPedido}";

                    if (Pedido.IsVellaVik)
                        TextoFinalizacao = $"Pedido VellaVik {Pedido.RegistroPedidoZTR} de {Pedido.DataHoraPedido}";

                    if (Configuracao.isUtilizarAbatimentoDelivery && Pedido.isRetiradaEstabelecimento)
                        TextoFinalizacao = $"Retirada {Pedido.CodigoPedido} de {Pedido.DataHoraPedido}";
                }
                else if (_TipoFinalizacao == TipoFinalizacao.PDV)
                {
                    // A PDV sale paid by convenio with no entity asks for one; cancelling aborts.
                    if (IsPossuiConvenio && RegistroEntidadeConvenioPDV == 0)
                    {
                        var selecionarClienteWindow = new SelecaoEntidadeWindow();

                        selecionarClienteWindow.ShowDialog();

                        if (selecionarClienteWindow.DialogResult == true && selecionarClienteWindow.Entidade.CodigoEntidade > 0)
                        {
                            RegistroEntidadeConvenioPDV = selecionarClienteWindow.Entidade.CodigoEntidade;
                        }
                        else
                        {
                            return;
                        }
                    }

                    if (Configuracao.ImpressoraConferencia.CodigoImpressora != 0)
                    {
                        if (Configuracao.isExibirOpcaoConferenciaFinalizacao && Auxiliar.ExibirMensagem("Deseja realizar impressão de conferência?", Title, imagem: MessageBoxImagem.Interrogacao, retorno: MessageBoxTipo.YesNo))
                        {
                            ImprimirConferenciaPDV();
                        }
                    }

                    TextoFinalizacao = $"Venda PDV {DateTime.Now}";
                }
                else if (_TipoFinalizacao == TipoFinalizacao.Ticket)
                {
                    TextoFinalizacao = $"Tickets de {DateTime.Now}";
                }

                // Texto de referência ao desconto promocional
                if (ValorDescontoPromocional != 0)
                {
                    // The promotional discount is added to the text on a new line when it is not
                    // zero.
                    TextoFinalizacao += $"\nDesconto Promocional de {ValorDescontoPromocional:C}";
                }

                // Saving runs on the UI dispatcher under a loading overlay. The double await waits
                // for the inner task, so exceptions from saving reach the catch below.
                // DialogResult true closes the window only after the save completes.
                await await Application.Current.Dispatcher.InvokeAsync<Task>(
                async () => {
                    Auxiliar.IniciarLoading("Finalizando Itens...", true);
                    await FinalizarPedidoAsync();
                    Auxiliar.FinalizarLoading();
                    DialogResult = true; } );
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Copies the acquirer's credit rate for type 03 or its debit rate for type 04 onto the
        /// order. It does nothing when no acquirer is selected.
        /// </summary>
        private void SelecionarCredenciadora (string formaPagamento) {
            if ( Credenciadora is null || Credenciadora.CodigoCredenciadora == 0 ) {
                return;
            }

            if ( formaPagamento == "03" ) {
                Pedido.TaxaCredenciadora = Credenciadora.TaxaCredenciadoraCredito;
            } else if ( formaPagamento == "04" ) {
                Pedido.TaxaCredenciadora = Credenciadora.TaxaCredenciadoraDebito;
            }
        }

        /// <summary>
        /// Returns the shortcut as a suffix such as " (D)", or an empty string when the method has
        /// none.
        /// </summary>
        private string RecuperarAtalhoFormaPagamento(FormaPagamento formaPagamento)
        {
            if (!string.IsNullOrWhiteSpace(formaPagamento.Atalho))
                return $" ({formaPagamento.Atalho})";

            return string.Empty;
        }

        /// <summary>
        /// Adds a payment picked in the grid or by shortcut. With isPedirValor, it asks for card
        /// data if needed, prompts for the value, may record the payment as an abatement, appends
        /// the line and saves the change. Without isPedirValor it only refreshes the totals.
        /// </summary>
        private void AdicionarFormaPagamento(FormaPagamento formaPagamento, bool isPedirValor = true) {
            try {
                Abatimento abatimentoAprovacao = new();
                // Lista abatimentos para aprovacao.
                List<Abatimento> abatimentosDelivery = AbatimentosDAO.ListaAbatimentos(Pedido.CodigoPedido, TipoFinalizacao.Delivery);

                // The plan account is the name cut before any "R$" and any "(": "Cartão (D)" gives
                // "Cartão".
                string planoConta = formaPagamento.NomeFormaPagamento.Replace("R$", "|").Split('|')[0].Trim().Split('(')[0].Trim();
                // Card methods ask for brand and acquirer before the value; cancelling either
                // choice adds nothing.
                if (isPedirValor && (( formaPagamento.TipoFormaPagamentoNF == "03" || formaPagamento.TipoFormaPagamentoNF == "04" ) && ( Configuracao.useNT2015_2 || Configuracao.isUtitlizarCredenciadora ))) {
                    // Se Nfce configurada com nova Bandeiras e condições de pagamento
                    if ( !IncluirCredenciadora( formaPagamento ) ) {
                        return;
                    }
                }

                // Criar um pagamento
                FormaPagamento pag = new();
                decimal valor = 0;
                // Total already recorded as delivery abatements for this order; it is also used to
                // test for an exact settlement.
                decimal valorAparelhado = abatimentosDelivery.Sum(x => x.ValorAbatido);

                if (isPedirValor) {
                    // The value dialog opens with the remaining amount; a value of zero or less
                    // cancels.
                    PedidoFinalizacaoPagamentoWindow window = new(planoConta, ValorRestante, _TipoFinalizacao, CodigoPedido);
                    window.ShowDialog();

                    valor = window.Valor;
                    string NomeClienteAbatimento = window.NomeCliente;

                    if (valor <= 0)
                        return;

                    // Abatimento de delivery nao finaliza venda
                    var aparelhadoMaiorQueValorTotal = (IsAbatimentoDelivery
                        && _TipoFinalizacao == TipoFinalizacao.Delivery
                        && (valor < ValorTotalAPagar || ValorTotal == (valor + valorAparelhado)));

                    // On comandas, a payment below the amount due is saved at once as an
                    // abatement. Its generated id is read back, so it is still there if the window
                    // closes without finalizing. A user code of 0 is stored as 1.
                    if (_TipoFinalizacao == TipoFinalizacao.Comanda && valor < ValorTotalAPagar) {
                        if (abatimentoAprovacao == null || abatimentoAprovacao.CodigoAbatimento == 0) {
                            abatimentoAprovacao = new() {
                                RegistroFinalizacao = CodigoPedido,
                                DataHoraAbatimento = DateTime.Now,
                                FormaPagamento = new() { CodigoFormaPagamento = formaPagamento.CodigoFormaPagamento },
                                NomeCliente = NomeClienteAbatimento,
                                Usuario = new() { CodigoUsuario = Configuracao.CodigoUsuario == 0 ? 1 : Configuracao.CodigoUsuario },
                                ValorAbatido = valor,
                                ValorTotalPedido = ValorTotal,
                                TipoFinalizacao = _TipoFinalizacao,
                                isRetirarNoLocal = Pedido.isRetiradaEstabelecimento
                            };
                            if ( AbatimentosDAO.Gravar( abatimentoAprovacao, true ) ) {
                                // RecuperarAutoIncrement reads the id from the last insert, so it
                                // must follow Gravar directly.
                                abatimentoAprovacao.CodigoAbatimento = Connection.RecuperarAutoIncrement();
                                AbatimentoFormaPagamento = abatimentoAprovacao;
                            }
                        }
                    }
                    else if (aparelhadoMaiorQueValorTotal)
                    {
                        // Earlier delivery abatements are saved again with the current total. The
                        // new abatement is only kept in memory and attached to the payment line.
                        foreach (Abatimento abatimento in abatimentosDelivery)
                        {
                            abatimento.ValorTotalPedido = ValorTotal;
                            AbatimentosDAO.Gravar(abatimento, true, true);
                        }

                        abatimentoAprovacao = new()
                        {
                            RegistroFinalizacao = CodigoPedido,
                            DataHoraAbatimento = DateTime.Now,
                            FormaPagamento = new() { CodigoFormaPagamento = formaPagamento.CodigoFormaPagamento },
                            NomeCliente = NomeClienteAbatimento,
                            Usuario = new() { CodigoUsuario = Configuracao.CodigoUsuario == 0 ? 1 : Configuracao.CodigoUsuario },
                            ValorAbatido = valor,
                            ValorTotalPedido = ValorTotal,
                            TipoFinalizacao = _TipoFinalizacao,
                            isRetirarNoLocal = Pedido.isRetiradaEstabelecimento
                        };
                        AbatimentoFormaPagamento = abatimentoAprovacao;
                    }

                    if ( valor == 0 ) {
                        valor = formaPagamento.Valor;
                    }

                    // Rounded to cents before it becomes the line value.
                    valor = Math.Round( valor, 2 );

                    // The line carries the latest abatement, or the default instance when none was
                    // created in this window.
                    pag.Abatimento = AbatimentoFormaPagamento;
                    pag.CodigoFormaPagamento = formaPagamento.CodigoFormaPagamento;
                    pag.NomeFormaPagamento = planoConta;
                    pag.Valor = valor;
                    pag.TipoFormaPagamentoNF = formaPagamento.TipoFormaPagamentoNF;
                    pag.isConvenio = formaPagamento.isConvenio;

                    // Registro is one more than the highest so far, starting at 1 on an empty
                    // list; the grid sorts newest first by it.
                    pag.Registro = FormasPagamentoFinalizacao.Select(x => x.Registro).DefaultIfEmpty().Max() + 1;
                    // Brand and acquirer CNPJ, with special characters removed, are copied only
                    // once a brand is known.
                    if ( !string.IsNullOrEmpty( Bandeira ) ) {
                        pag.BandeiraNF = Bandeira;
                        pag.CnpjCredenciadora = Auxiliar.RemoverCaracteresEspeciais( Credenciadora.Cnpj );
                    }
                    FormasPagamentoFinalizacao.Add( pag );
                    Pedido.ValorTroco = ValorTroco;

                    // Only comandas and deliveries save the change to their table; PDV and tickets
                    // keep it in memory.
                    if ( _TipoFinalizacao == TipoFinalizacao.Comanda  ) {
                        PedidosDAO.AtualizaTroco( PedidosDAO.NomeTabelaComandas, Pedido );
                    } else if ( _TipoFinalizacao == TipoFinalizacao.Delivery ) {
                        PedidosDAO.AtualizaTroco( PedidosDAO.NomeTabelaDeliverys, Pedido );
                    }
                }

                AtualizarValores();
                hasRestante = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// The pressed key's name, such as "D" or "F1", is compared with each method's Atalho.
        /// </summary>
        private void AdicionarFormaPagamentoAtalho(KeyEventArgs e)
        {
            FormaPagamento formaPagamento = FormasPagamento.FirstOrDefault(f => f.Atalho == e.Key.ToString());

            if (formaPagamento != null)
                AdicionarFormaPagamento(formaPagamento);
        }
        /// <summary>
        /// Folds the payment list into paid, remaining and change, then refreshes the labels and
        /// the payment grid. The amount due is recomputed here only when a discount exists or it is
        /// zero, so callers that change items must run AtualizarValoresItens first.
        /// </summary>
        private void AtualizarValores() {
            try {
                ValorTroco = 0;
                ValorRestante = 0;
                ValorPago = 0;

                foreach (var formaPagamento in FormasPagamentoFinalizacao)
                {
                    ValorPago += formaPagamento.Valor;

                    // The undecorated name is stored once, so repeated calls do not append the
                    // value twice.
                    if (string.IsNullOrWhiteSpace(formaPagamento.NomeFormaPagamentoAntigo))
                        formaPagamento.NomeFormaPagamentoAntigo = formaPagamento.NomeFormaPagamento;

                    // Produces text such as "Dinheiro R$ 20,00", followed by the abatement's
                    // client name in parentheses when one is set.
                    formaPagamento.NomeFormaPagamento = $"{formaPagamento.NomeFormaPagamentoAntigo} {formaPagamento.Valor:C}";
                    if (!string.IsNullOrWhiteSpace(formaPagamento.Abatimento.NomeCliente))
                        formaPagamento.NomeFormaPagamento = $"{formaPagamento.NomeFormaPagamento} ({formaPagamento.Abatimento.NomeCliente})";

                }
                // ATUALIZA VALOR TOTAL COM O NOVO VALOR DE DESCONTO INFORMADO
                if (ValorDesconto + ValorDescontoPromocional > 0)
                {
                    ValorTotalAPagar = ValorTotal + ValorTaxaGarcomEntrega + ValorCouvertArtistico - ValorDesconto - ValorDescontoPromocional;
                    Pedido.ValorDesconto = ValorDesconto;
                }
                // A zero amount due is rebuilt as total plus fee plus cover, without discounts.
                if (ValorTotalAPagar == 0)
                {
                    ValorTotalAPagar = ValorTotal + ValorTaxaGarcomEntrega + ValorCouvertArtistico;
                }

                ValorRestante = ValorTotalAPagar - ValorPago;

                // Refreshes card types and edit flags before the grid is rebound.
                ToggleBtnCondicaoPagamento();

                dgFormasPagamento.ItemsSource = null;
                dgFormasPagamento.ItemsSource = FormasPagamentoFinalizacao.OrderByDescending(x => x.Registro).ToList();

                // Change is decided in order. An overpayment equal to the recorded delivery
                // abatements means the order was settled, so there is no change. Cash handed above
                // the order total gives change from Pedido.Troco and counts as paid. Any other
                // overpayment becomes change: 30.00 due and 50.00 paid gives 20.00.
                var valorAparelhado = AbatimentosDAO.ListaAbatimentos(CodigoPedido, TipoFinalizacao.Delivery).Sum(a => a.ValorAbatido); // lista abatimentos delivery aparelhados
                if (ValorRestante < 0 && Math.Abs(ValorRestante) == valorAparelhado) // Venda zerada pelo cliente
                {
                    ValorTroco = 0;
                    ValorRestante = 0;
                }
                else if (Pedido.Troco > Pedido.ValorTotal && Pedido.Troco > 0)
                {
                    ValorTroco = Pedido.Troco - Pedido.ValorTotal;
                    ValorRestante = 0;
                    ValorPago = Pedido.Troco;
                }
                else if (ValorRestante < 0) // Se der negativo é porque deu o dinheiro maior que o valor
                {
                    ValorTroco = Math.Abs(ValorRestante);
                    ValorRestante = 0;
                }

                // Per-person share from the people label: 30.00 left among 3 people shows 10.00.
                lblValorPessoa.Content = (ValorRestante / (decimal)Auxiliar.IsInt(lblQuantidadePessoas.Content.ToString())).ToString("C");
                Pedido.ValorPago = ValorPago;
                ValorTotalAPagar = Math.Round(ValorTotalAPagar, 2);
                ValorTotal = Math.Round(ValorTotal, 2);
                ValorPago = Math.Round(ValorPago, 2);
                ValorAbatido = Math.Round(ValorAbatido, 2);
                ValorTroco = Math.Round(ValorTroco, 2);
                ValorRestante = Math.Round(ValorRestante, 2);
                ValorDescontoPromocional = Math.Round(ValorDescontoPromocional, 2);
                ValorDesconto = Math.Round(ValorDesconto, 2);

                lblValorTotal.Content = ValorTotal.ToString("C");
                lblTotalPago.Content = ValorPago.ToString("C");
                lblValorAbatido.Content = ValorAbatido.ToString("C");
                lblTroco.Content = ValorTroco.ToString("C");
                lblRestante.Content = ValorRestante.ToString("C");
                lblDescontoPromocional.Content = ValorDescontoPromocional.ToString("C");
                lblDesconto.Content = ValorDesconto.ToString("C");

                if (ValorDesconto > 0)
                {
                    lblDesconto.Visibility = Visibility.Visible;
                    lblDescontoTitle.Visibility = Visibility.Visible;
                }
                else
                {
                    lblDesconto.Visibility = Visibility.Collapsed;
                    lblDescontoTitle.Visibility = Visibility.Collapsed;
                }

                if (ValorDescontoPromocional > 0)
                {
                    lblDescontoPromTitle.Visibility = Visibility.Visible;
                    lblDescontoPromocional.Visibility = Visibility.Visible;
                }
                else
                {
                    lblDescontoPromTitle.Visibility = Visibility.Collapsed;
                    lblDescontoPromocional.Visibility = Visibility.Collapsed;
                }

                if (ValorTroco > 0)
                {
                    lblTroco.Visibility = Visibility.Visible;
                    lblTrocoTitle.Visibility = Visibility.Visible;
                }
                else
                {
                    lblTroco.Visibility = Visibility.Collapsed;
                    lblTrocoTitle.Visibility = Visibility.Collapsed;
                }

                if (ValorTaxaGarcomEntrega > 0)
                {
                    lblTaxaEntregaGarcom.Visibility =
                        lblTaxaEntregaGarcomInfo.Visibility = Visibility.Visible;

                    lblTaxaEntregaGarcom.Content = ValorTaxaGarcomEntrega.ToString("C2");
                }
                else
                {
                    lblTaxaEntregaGarcom.Visibility =
                        lblTaxaEntregaGarcomInfo.Visibility = Visibility.Collapsed;
                }

                if (ValorCouvertArtistico > 0)
                {
                    lblCouvertArtistico.Visibility =
                        lblTCouvertArtisticoInfo.Visibility = Visibility.Visible;

                    lblCouvertArtistico.Content = ValorCouvertArtistico.ToString("C2");
                }
                else
                {
                    lblCouvertArtistico.Visibility =
                        lblTCouvertArtisticoInfo.Visibility = Visibility.Collapsed;
                }

                lblTotalAPagar.Content = ValorTotalAPagar.ToString("C");

                ExibirLabels();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void AumentarQuantidadePessoas()
        {
            try
            {
                // The people count is capped at 99.
                if (Auxiliar.IsDecimal(lblQuantidadePessoas.Content.ToString()) == 99)
                    return;

                decimal quantidadePessoas = Auxiliar.IsDecimal(lblQuantidadePessoas.Content.ToString());

                quantidadePessoas++;

                lblQuantidadePessoas.Content = quantidadePessoas.ToString();

                AtualizarValorPessoas();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void DiminuirQuantidadePessoas()
        {
            try
            {
                // A floor of 1 keeps the per-person division away from zero.
                if (Auxiliar.IsDecimal(lblQuantidadePessoas.Content.ToString()) == 1)
                    return;

                decimal quantidadePessoas = Auxiliar.IsDecimal(lblQuantidadePessoas.Content.ToString());

                quantidadePessoas--;

                lblQuantidadePessoas.Content = quantidadePessoas.ToString();

                AtualizarValorPessoas();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Splits the remaining amount, not the total, by the people count.
        /// </summary>
        private void AtualizarValorPessoas()
        {
            try
            {
                var valorPessoa = ValorRestante / Auxiliar.IsInt(lblQuantidadePessoas.Content.ToString());

                lblValorPessoa.Content = valorPessoa.ToString("C");
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Merges another comanda into this checkout. It rejects a zero code, a duplicate, the main
        /// comanda and, while the front-cashier window is open, codes missing from its list. It
        /// then appends the comanda's items and recomputes the totals.
        /// </summary>
        private void AdicionarComanda()
        {
            try
            {
                if (!btnAdicionarComanda.IsEnabled)
                    return;

                // Item1 is false when the input is cancelled; Item2 is the typed text.
                var informarCodigoComanda = Functions.Functions.ExibirInput("Informe a comanda para adicioná-la à finalização:", Title);

                if (!informarCodigoComanda.Item1)
                    return;

                int codigo = Auxiliar.IsInt(informarCodigoComanda.Item2);

                if (codigo == 0)
                {
                    Auxiliar.ExibirMensagem("A comanda não foi informada corretamente.", Title, imagem: MessageBoxImagem.Atencao);
                    return;
                }

                Pedido comanda = new()
                {
                    CodigoPedido = codigo
                };

                if (ComandasFinalizacao.FirstOrDefault(c => c.CodigoPedido == codigo) != null || Pedido.CodigoPedido == codigo)
                {
                    Auxiliar.ExibirMensagem("A comanda já foi adicionada à finalização.", Title, imagem: MessageBoxImagem.Atencao);
                    return;
                }else if ( Auxiliar.IsAbertoWindow<FrenteCaixaWindow>() && Functions.Functions.ObterWindow<FrenteCaixaWindow>().lvwComandas.Items.Cast<Pedido>().ToList().Where(c => c.CodigoPedido == codigo).Count() == 0) {
                    Auxiliar.ExibirMensagem( $"A comanda {codigo} não existe.", Title, imagem: MessageBoxImagem.Atencao );
                    return;
                }

                ComandasFinalizacao.Add(comanda);

                // Items are read from the comandas table by code and appended to the working list.
                var itensComanda = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, codigo);

                Itens.AddRange(itensComanda);

                AtualizarComandasFinalizacao();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Rebuilds the title, both grids and the totals after a comanda is merged or removed; the
        /// people count resets to 1.
        /// </summary>
        private void AtualizarComandasFinalizacao()
        {
            Title = $"Finalização de Itens da Comanda {Pedido.CodigoPedido}";

            foreach (var comanda in ComandasFinalizacao)
                Title += $", {comanda.CodigoPedido}";

            dgItens.ItemsSource = Itens.Where(i => !i.IsExcluido);
            dgItens.Items.Refresh();

            lvwComandasFinalizacao.ItemsSource = ComandasFinalizacao;
            lvwComandasFinalizacao.Items.Refresh();

            ValorTotal = Math.Round(Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)).Sum(it => it.Subtotal), 2);
            ValorCouvertArtistico = Math.Round(Itens.Where(i => !i.IsExcluido && Auxiliar.IsItemCouvert(i)).Sum(it => it.Preco * it.Quantidade), 2);
            lblQuantidadePessoas.Content = "1";

            AtualizarValoresItens();
        }

        /// <summary>
        /// The discount dialog starts from the subtotal of all non-excluded items, including cover.
        /// A new discount may not exceed what remains plus the current discount: with 50.00 left
        /// and 10.00 already given, up to 60.00 is accepted.
        /// </summary>
        private void ValidarDesconto()
        {
            try
            {
                if (!btnInformarDesconto.IsEnabled)
                    return;

                PedidoFinalizacaoDescontoWindow window = new(Itens.Where(i => !i.IsExcluido).Sum(x => x.Subtotal), ValorDesconto);
                window.ShowDialog();

                if (window.DialogResult != true)
                    return;

                if (window.ValorDesconto < 0)
                {
                    Auxiliar.ExibirMensagem("O desconto não pode ser negativo.", "Informar Desconto", imagem: MessageBoxImagem.Atencao);
                    return;
                }

                if (window.ValorDesconto > (ValorRestante + ValorDesconto))
                {
                    Auxiliar.ExibirMensagem("O desconto não pode ser maior que o valor restante.", "Informar Desconto", imagem: MessageBoxImagem.Atencao);
                    return;
                }

                ValorDesconto = window.ValorDesconto;

                AtualizarValoresItens();
                AtualizarValores();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// The picked entity becomes the NFC-e recipient and the PDV convenio entity. Deliveries
        /// keep their own order entity.
        /// </summary>
        private void IdentificarCliente()
        {
            if (!btnIdentificarCliente.IsEnabled)
                return;

            var window = new SelecaoEntidadeWindow(Pedido);
            window.ShowDialog();

            if (window.DialogResult == true)
            {
                EntidadeSelecionada = window.Entidade;
                RegistroEntidadeConvenioPDV = window.Entidade.CodigoEntidade;

                if (_TipoFinalizacao != TipoFinalizacao.Delivery)
                    Pedido.Entidade = window.Entidade;

                VerificarEntidadeSelecionada();
            }
        }

        /// <summary>
        /// Computes totals from the items and builds the payment picker. Each method's Valor is
        /// preset to the remaining amount. Methods hidden from the front cashier are excluded, and
        /// the rest are sorted by code.
        /// </summary>
        private void CarregarValoresFormasPagamento()
        {
            ValorTotal = Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)).Sum(x => x.Subtotal); // Subtotal de todos os itens
            ValorCouvertArtistico = Itens.Where(i => !i.IsExcluido && Auxiliar.IsItemCouvert(i)).Sum(x => x.Preco * x.Quantidade); // Subtotal Somente do couvert
            
            var valoresItens = PromocoesDAO.ObterValoresItens(Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)).ToList());
            ValorDescontoPromocional = valoresItens.Item2;

            if (ValorAbatido > 0)
            {
                ValorTotalAPagar = ValorTotal - ValorAbatido - ValorDescontoPromocional - ValorDesconto + ValorTaxaGarcomEntrega + ValorCouvertArtistico;
            }
            else
            {
                ValorTotalAPagar = ValorTotal - ValorDescontoPromocional - ValorDesconto + ValorTaxaGarcomEntrega + ValorCouvertArtistico;
            }

            ValorTotalAPagar = Math.Round(ValorTotalAPagar, 2);
            ValorRestante = ValorTotalAPagar - ValorPago;

            FormasPagamento = FormasPagamentoDAO.Listar(true).Where(x => x.OcultarNaFrenteCaixa == false)
                                                .OrderBy(f => f.CodigoFormaPagamento).ToList();
            foreach (var pag in FormasPagamento)
            {
                pag.NomeFormaPagamentoAntigo = pag.NomeFormaPagamento;
                pag.NomeFormaPagamento = pag.NomeFormaPagamento + RecuperarAtalhoFormaPagamento(pag);
                pag.Valor = Math.Round(ValorRestante, 2);
            }

            dgFormasPagamentoSelecionar.ItemsSource = FormasPagamento;

            lblDesconto.Content = ValorDesconto.ToString("C");
            lblValorTotal.Content = ValorTotal.ToString("C");
            lblValorPessoa.Content = ValorRestante.ToString("C");
            lblRestante.Content = ValorRestante.ToString("C");
            lblDescontoPromocional.Content = ValorDescontoPromocional.ToString("C");
            lblQuantidadePessoas.Content = "1";
            lblTaxaEntregaGarcom.Content = ValorTaxaGarcomEntrega.ToString("C");
            lblCouvertArtistico.Content = ValorCouvertArtistico.ToString("C");
            lblTotalAPagar.Content = ValorTotalAPagar.ToString("C");
        }

        /// <summary>
        /// The waiter-fee dialog works on the subtotal after the promotional discount. A fee that
        /// would push the remaining amount below zero restores the order's old amount and rate.
        /// </summary>
        private void AlterarTaxaGarcom()
        {
            try
            {
                decimal subTotalFinalizacao = Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)).Sum(x => x.Subtotal) - ValorDescontoPromocional;

                if (!btnAlterarTaxaGarcom.IsEnabled)
                    return;

                PedidoFinalizacaoTaxaGarcomWindow window = new(subTotalFinalizacao, TaxaGarcom);
                window.ShowDialog();

                if (window.DialogResult != true)
                    return;

                if (window.TaxaGarcom < 0)
                {
                    Auxiliar.ExibirMensagem("A taxa do garçom não pode ser negativa.", "Taxa do Garçom", imagem: MessageBoxImagem.Atencao);
                    return;
                }

                decimal valorTaxaGarcomEntregaAntigo = Pedido.ValorTaxaGarcom;
                decimal taxaGarcomAntigo = Pedido.TaxaGarcom;

                TaxaGarcom = Pedido.TaxaGarcom = window.TaxaGarcom;
                ValorTaxaGarcomEntrega = Pedido.ValorTaxaGarcom = window.ValorTaxaGarcom;

                if ((ValorRestante - valorTaxaGarcomEntregaAntigo) + Pedido.ValorTaxaGarcom < 0)
                {
                    ValorTaxaGarcomEntrega = Pedido.ValorTaxaGarcom = valorTaxaGarcomEntregaAntigo;
                    Pedido.TaxaGarcom = taxaGarcomAntigo;

                    Auxiliar.ExibirMensagem("A taxa do garçom não pode fazer que o valor restante fique negativo.", "Taxa do Garçom", imagem: MessageBoxImagem.Atencao);
                    return;
                }

                AtualizarValoresItens();
                AtualizarValores();

                // Always saved to the comandas table. ToggleTaxaLabel disables the button outside
                // comandas, and the G key checks that state.
                PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, Pedido, true, false);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Manual conference print. It needs the conference printer, for deliveries also the
        /// delivery printer, and the menu permission or a login by an allowed user. Merged comandas
        /// and tickets print nothing here.
        /// </summary>
        private async Task ImprimirConferenciaAsync()
        {
            if (btnImprimirConferencia.Visibility == Visibility.Hidden)
                return;

            if (Configuracao.ImpressoraConferencia.CodigoImpressora == 0)
            {
                Auxiliar.ExibirMensagem("A impressora de conferência não foi configurada.", Title, imagem: MessageBoxImagem.Atencao);
                return;
            }

            if (_TipoFinalizacao == TipoFinalizacao.Delivery && Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora == 0)
            {
                Auxiliar.ExibirMensagem("A impressora de delivery não foi configurada.", Title, imagem: MessageBoxImagem.Atencao);
                return;
            }

            PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Imprimir Conferência no Frente de Caixa") ?? new();

            if (!permissao.isVisualizar)
            {
                var usuarios = UsuariosDAO.ListarComPermissao("NomeMenu = 'Imprimir Conferência no Frente de Caixa' AND NomeModulo='Especiais' AND isVisualizar = 1").ToList();

                if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para imprimir conferência.", usuarios) == 0)
                {
                    Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, imagem: MessageBoxImagem.Atencao);
                    return;
                }
            }

            if (_TipoFinalizacao == TipoFinalizacao.Comanda && ComandasFinalizacao.Count == 0)
            {
                await ImprimirConferenciaComandaAsync();
            }
            else if (_TipoFinalizacao == TipoFinalizacao.Delivery)
            {
                await ImprimirConferenciaDeliveryAsync();
            }
            else if (_TipoFinalizacao == TipoFinalizacao.PDV)
            {
                ImprimirConferenciaPDV();
            }
        }

        /// <summary>
        /// When the comanda is blocked and the user agrees, it is unblocked instead of printed.
        /// Otherwise the slip prints with retries, and a clean print may block the comanda per
        /// configuration.
        /// </summary>
        private async Task ImprimirConferenciaComandaAsync()
        {
            if (Pedido.isBloqueado && Auxiliar.ExibirMensagem($"A comanda {Pedido.CodigoPedido} está bloqueada. Deseja realmente desbloqueá-la?", Title, retorno: MessageBoxTipo.YesNo))
            {
                if (PedidosDAO.DesconfirmarImpressaoConferenciaComanda(Pedido.CodigoPedido))
                {
                    Pedido.isBloqueado = false;

                    VerificarPedido();

                    if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                        await Functions.Functions.ObterWindow<FrenteCaixaWindow>().IniciarCarregamentoGerenciamentoAsync();
                }
            }
            else
            {
                int agrupamento = 0;

                System.Text.StringBuilder sbItens = new();

                foreach (Pedido.Item item in Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)))
                {
                    if (!string.IsNullOrWhiteSpace(sbItens.ToString()))
                        sbItens.Append(",");

                    // Items are sent as "code:qty" pairs joined by commas, with the decimal comma
                    // turned into a point, as in "17:2,18:1.5".
                    sbItens.Append($"{item.CodigoItem}:{item.Quantidade.ToString().Replace(',', '.')}");
                }

                if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                {
                    // The front-cashier grouping index is shifted down by one when it is above
                    // zero.
                    agrupamento = Functions.Functions.ObterWindow<FrenteCaixaWindow>().cboAgrupamento.SelectedIndex;

                    if (agrupamento > 0)
                        agrupamento--;
                }

                ParametrosImpressaoConferencia parametros = new()
                {
                    Tipo = "COMANDA",
                    Agrupamento = agrupamento,
                    CodigoPedido = Pedido.CodigoPedido,
                    Itens = sbItens.ToString(),
                    ValorDesconto = ValorDesconto + ValorDescontoPromocional,
                    ValorCouvertArtistico = ValorCouvertArtistico,
                    NomeUsuario = Parametros.Usuario.NomeUsuario,
                    TaxaGarcom = TaxaGarcom
                };

                if (isFinalizacao)
                    parametros.Pagamentos = FormasPagamentoFinalizacao;

                string error = ".";
                bool boolError = true;

                while (!string.IsNullOrWhiteSpace(error) && boolError)
                {
                    Impressao.GerarImpressaoConferencia(parametros, out error);

                    if (!string.IsNullOrWhiteSpace(error))
                        boolError = Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência novamente?\nDescrição do Erro: {error}", Title, MessageBoxTipo.YesNo);
                }

                // The comanda is blocked only after a clean print, with items in the grid, when
                // the DAO confirms the block.
                if (string.IsNullOrWhiteSpace(error) && Configuracao.isBloquearComandaImpressaoConferencia && 
                    dgItens.Items.Cast<Pedido.Item>().ToList().Count > 0 && PedidosDAO.ConfirmarImpressaoConferenciaComanda(Pedido.CodigoPedido))
                {
                    Pedido.isBloqueado = true;

                    VerificarPedido();

                    if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                        await Functions.Functions.ObterWindow<FrenteCaixaWindow>().IniciarCarregamentoGerenciamentoAsync();
                }
            }
        }

        /// <summary>
        /// The IsImpressaoVellaVik flag is set on every delivery slip. After printing, the order
        /// goes to the front-cashier window's local finalization when that window is open, and the
        /// fiscal banner is refreshed.
        /// </summary>
        private async Task ImprimirConferenciaDeliveryAsync()
        {
            ParametrosImpressaoConferencia parametros = new()
            {
                Tipo = "DELIVERY",
                CodigoPedido = Pedido.CodigoPedido,
                ValorDesconto = ValorDesconto + ValorDescontoPromocional,
                NomeUsuario = Parametros.Usuario.NomeUsuario,
                IsImpressaoVellaVik = true
            };

            string error = ".";
            bool boolError = true;

            while (!string.IsNullOrWhiteSpace(error) && boolError)
            {
                Impressao.GerarImpressaoConferencia(parametros, out error);

                if (!string.IsNullOrWhiteSpace(error))
                    boolError = Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência novamente?\nDescrição do Erro: {error}", Title, MessageBoxTipo.YesNo);
            }

            if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                await Functions.Functions.ObterWindow<FrenteCaixaWindow>().FinalizarDeliveryVellaVikLocalAsync(Pedido);

            VerificarNotaFiscalPedido();
        }

        /// <summary>
        /// The PDV slip carries the full item list instead of codes and retries until it prints or
        /// the user declines.
        /// </summary>
        private void ImprimirConferenciaPDV()
        {
            ParametrosImpressaoConferencia parametros = new()
            {
                Tipo = "PDV",
                ValorDesconto = ValorDesconto + ValorDescontoPromocional,
                NomeUsuario = Parametros.Usuario.NomeUsuario,
                ListaItens = Itens
            };

            string mensagem = ".";
            var deveTentar = true;

            while (!string.IsNullOrWhiteSpace(mensagem) && deveTentar)
            {
                Impressao.GerarImpressaoConferencia(parametros, out mensagem);

                if (!string.IsNullOrWhiteSpace(mensagem))
                    deveTentar = Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência novamente?\nDescrição do Erro: {mensagem}", Title, MessageBoxTipo.YesNo);
            }
        }

        /// <summary>
        /// A blocked comanda shows the release style, and the same button then unblocks it.
        /// </summary>
        private void VerificarPedido()
        {
            btnImprimirConferencia.Style = Pedido.isBloqueado ? (Style)FindResource("BotaoLiberarConferenciaFrenteCaixa")
                                                              : (Style)FindResource("BotaoImprimirConferenciaFrenteCaixa");
        }

        /// <summary>
        /// The banner turns red with the requested CPF/CNPJ when the order carries one. Otherwise
        /// it turns yellow and names the chosen entity or its document. Eleven characters read as
        /// CPF; any other length reads as CNPJ.
        /// </summary>
        private void VerificarEntidadeSelecionada()
        {
            if (!string.IsNullOrWhiteSpace(Pedido.CPFCNPJCliente))
            {
                string tipoCpfCnpj = Pedido.CPFCNPJCliente.Length == 11 ? "CPF" : "CNPJ";

                canvasLabel.Background = (SolidColorBrush)FindResource("CorVermelha");
                lblNotificacao.Content = $"O CLIENTE SOLICITOU A NOTA FISCAL PARA ESSE PEDIDO E AINDA NÃO FOI EMITIDA ({tipoCpfCnpj}: {Auxiliar.FormatarCpfCnpj(Pedido.CPFCNPJCliente)})";
            }
            else
            {
                canvasLabel.Background = (SolidColorBrush)FindResource("CorAmarela");

                string mensagemNotificacao = "";

                if ( EntidadeSelecionada.CodigoEntidade > 0 || !string.IsNullOrWhiteSpace( EntidadeSelecionada.CpfCnpj ) ) {
                    if ( EntidadeSelecionada.CodigoEntidade > 0 ) {
                        mensagemNotificacao = $"ENTIDADE SELECIONADA: {EntidadeSelecionada.NomeEntidade} (CÓDIGO: {EntidadeSelecionada.CodigoEntidade})";
                    } else {
                        if ( EntidadeSelecionada.CpfCnpj.Length == 11 )
                            mensagemNotificacao = "CPF";
                        else
                            mensagemNotificacao = "CNPJ";

                        mensagemNotificacao += " SELECIONADO: " + Auxiliar.FormatarCpfCnpj( EntidadeSelecionada.CpfCnpj );

                        if ( !string.IsNullOrWhiteSpace( EntidadeSelecionada.NomeEntidade ) ) {
                            mensagemNotificacao += " - NOME: " + EntidadeSelecionada.NomeEntidade;
                        }
                    }
                }

                lblNotificacao.Content = mensagemNotificacao;
            }
        }

        /// <summary>
        /// If a note already exists, identification is removed and the note code is shown.
        /// Otherwise a requested CPF/CNPJ is copied to the selected entity, so NFC-e uses it.
        /// </summary>
        private void VerificarNotaFiscalPedido()
        {
            if (Pedido.RegistroNotaFiscal > 0)
            {
                btnEmitirNFCe.Style = (Style)FindResource("BotaoFinalizarItens");

                btnIdentificarCliente.IsEnabled = false;

                if (spOpcoes.Children.Contains(btnIdentificarCliente))
                    spOpcoes.Children.Remove(btnIdentificarCliente);

                canvasLabel.Background = (SolidColorBrush)FindResource("CorAmarela");
                lblNotificacao.Content = $"A NOTA FISCAL DESSE PEDIDO JÁ FOI EMITIDA (CÓDIGO DA NOTA FISCAL: {Pedido.RegistroNotaFiscal})";
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Pedido.CPFCNPJCliente))
                {
                    string tipoCpfCnpj = Pedido.CPFCNPJCliente.Length == 11 ? "CPF" : "CNPJ";

                    lblNotificacao.Foreground = (SolidColorBrush)FindResource("CorBackground");
                    canvasLabel.Background = (SolidColorBrush)FindResource("CorVermelha");
                    lblNotificacao.Content = $"O CLIENTE SOLICITOU A NOTA FISCAL PARA ESSE PEDIDO E AINDA NÃO FOI EMITIDA ({tipoCpfCnpj}: {Auxiliar.FormatarCpfCnpj(Pedido.CPFCNPJCliente)})";

                    EntidadeSelecionada.CpfCnpj = Pedido.CPFCNPJCliente;
                    VerificarEntidadeSelecionada();
                }
            }
        }

        /// <summary>
        /// After an offline save, and only if the user agrees, prints the DANFCe of the last
        /// numbered note on the conference printer, reading its QR code from the stored XML.
        /// </summary>
        private void FinalizarImpressaoNfceOffline() {
            if ( IsEmitirNFCe && Configuracao.isExibirPerguntaImpressaoDANFCe ) {
                if ( Auxiliar.ExibirMensagem( "Pedido finalizado. Deseja realizar a impressão do DANFCe?", "Imprimir DANFCe", MessageBoxTipo.YesNo ) ) {
                    IsImprimirDanfeNFCe = true;

                    int numeracaoUltimokNT2015 = NotasFiscaisDAO.ObterUltimaNumeracao( );

                    NotaFiscal notaFiscalNT2015;
                    if ( numeracaoUltimokNT2015 != 0 ) {
                        notaFiscalNT2015 = NotasFiscaisDAO.RecuperarPorNumero( 65, "1", numeracaoUltimokNT2015 );
                    } else {
                        numeracaoUltimokNT2015 = NotasFiscaisDAO.ObterUltimaNumeracao( ); // tentando mais uma vez
                        notaFiscalNT2015 = NotasFiscaisDAO.RecuperarPorNumero( 65, "1", numeracaoUltimokNT2015 );
                    }

                    System.Xml.XmlDocument doc = new();
                    doc.LoadXml( notaFiscalNT2015.XML );

                    string qrCode = string.Empty;
                    // The QR code stays empty when the XML has no qrCode element.
                    var list = doc.GetElementsByTagName( "qrCode" );
                    if ( list.Count > 0 ) {
                        qrCode = list[ 0 ].InnerText;
                    }

                    List<NotaFiscal.Pagamento> pagamentosNFCeNT2015 = NotasFiscaisDAO.ListarPagamentosPorNotaFiscal( notaFiscalNT2015.CodigoNotaFiscal );
                    List<NotaFiscal.Item> itensNFCeNT2015 = NotasFiscaisDAO.ListarItensPorNotaFiscal( notaFiscalNT2015.CodigoNotaFiscal );

                    ImpressorasDAO.Recuperar( Configuracao.ImpressoraConferencia.CodigoImpressora );

                    Impressao.ImprimirDanfeNFCe( notaFiscalNT2015, itensNFCeNT2015, pagamentosNFCeNT2015, qrCode, true, Configuracao.ImpressoraConferencia.CodigoImpressora, false );

                    Auxiliar.ExibirMensagem( "Pedido finalizado. Para emissão de NFCe, consulte o menu NotasFiscais.", "Pedido Salvo", MessageBoxTipo.OK, MessageBoxImagem.Informacao, 3 );
                }
            }

        }

        /// <summary>
        /// Clears only the local payment list; stored abatements are left as they are.
        /// </summary>
        private void ExcluirFormasPagamento ( ) {
            FormasPagamentoFinalizacao = new List<FormaPagamento>();
            AtualizarValores();
        }

        /// <summary>
        /// Delivery-abatement mode shows the total abated instead of cover, paid and remaining.
        /// </summary>
        private void ExibirLabels()
        {
            if (IsAbatimentoDelivery && _TipoFinalizacao == TipoFinalizacao.Delivery)
            {
                spCouvertArtistico.Visibility = Visibility.Collapsed;
                spTotalPago.Visibility = Visibility.Collapsed;
                spRestante.Visibility = Visibility.Collapsed;
                spTotalAbatido.Visibility = Visibility.Visible;
            }
            else
            {
                spCouvertArtistico.Visibility = Visibility.Visible;
                spTotalPago.Visibility = Visibility.Visible;
                spRestante.Visibility = Visibility.Visible;
                spTotalAbatido.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The cover dialog either waives the cover (zero value, zero people, charging stopped) or
        /// takes people and total from the dialog. The order is updated and saved to comandas.
        /// </summary>
        private void CalcularCouvertArtistico()
        {
            try
            {
                if (!btnCalcularCouvertArtistico.IsEnabled)
                    return;

                PedidoFinalizacaoCouvertWindow window = new(ItensCouvert);
                window.ShowDialog();

                if (window.DialogResult != true)
                    return;

                abaterCouvert = window.chkAbaterCouvert.IsChecked == true;

                if (abaterCouvert)
                {
                    ValorCouvertArtistico = 0;
                    QuantidadePessoasNaMesa = 0;
                    CobrarCouvert = false;
                }
                else
                {
                    QuantidadePessoasNaMesa = window.Quantidade;
                    ValorCouvertArtistico = window.TotalCouvertArtistico;
                }

                Pedido.ValorCouvertArtistico = ValorCouvertArtistico;
                Pedido.QuantidadePessoasMesa = QuantidadePessoasNaMesa;

                AtualizarValoresItens();
                AtualizarValores();

                PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, Pedido, true, false);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// The cover button is visible only for comandas with a configured cover value or cover
        /// product.
        /// </summary>
        private void ToogleCouvertMesa()
        {
            if (_TipoFinalizacao == TipoFinalizacao.Comanda)
            {
                if (Configuracao.CouvertArtistico > 0 || Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria > 0)
                {
                    btnCalcularCouvertArtistico.Visibility = Visibility.Visible;
                    return;
                }
            }

            btnCalcularCouvertArtistico.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Brand options keyed by code, returned with a flag that is false on cancel.
        /// </summary>
        private Tuple<bool, int> OpcoesBandeira() {
            Dictionary<int, string> opcoes = new( ) {
                { 1, "Visa" },
                { 2, "Mastercard" },
                { 3, "American Express" },
                { 4, "Sorocred" },
                { 99, "Outros" }
            };

            return Functions.Functions.ExibirOpcoes( "SELECIONE A OPERADORA", opcoes );
        }
        /// <summary>
        /// Acquirers keyed by their code; Dictionary.Add throws if two share a code.
        /// </summary>
        private Tuple<bool, int> OpcoesCredenciadoras( ) {
            Dictionary<int, string> opcoes = new( );

            foreach ( var credenciadora in CredenciadorasDAO.Listar( ) ) {
                opcoes.Add( credenciadora.CodigoCredenciadora, credenciadora.NomeEmpresa );
            }

            return Functions.Functions.ExibirOpcoes( "SELECIONE A MÁQUINA DO CARTÃO", opcoes );
        }
        /// <summary>
        /// Asks for the brand, then for the acquirer when more than one exists; a single acquirer
        /// is taken directly. It returns false on cancel or when no acquirer is registered, and
        /// always returns false for non-card types.
        /// </summary>
        private bool IncluirCredenciadora( FormaPagamento formaPagamento ) {
            if ( formaPagamento.TipoFormaPagamentoNF == "03" || formaPagamento.TipoFormaPagamentoNF == "04" ) {
                var bandeiraSelecionada = OpcoesBandeira( );

                if ( !bandeiraSelecionada.Item1 ) {
                    return false;
                }

                // Se tem mais de uma credenciadora, informa qual a certa
                var actualCredenciadora = CredenciadorasDAO.Listar( );
                if ( actualCredenciadora.Count > 1 ) {
                    var credenciadoraSelecionada = OpcoesCredenciadoras( );

                    if ( !credenciadoraSelecionada.Item1 ) {
                        return false;
                    }

                    Credenciadora = CredenciadorasDAO.Recuperar( credenciadoraSelecionada.Item2 );
                } else
                    Credenciadora = actualCredenciadora.FirstOrDefault( );

                // SelecionarCredenciadora returns early on a null or zero acquirer, so it is safe
                // to call before the check below.
                SelecionarCredenciadora( formaPagamento.TipoFormaPagamentoNF );

                if ( Credenciadora is null || Credenciadora.CodigoCredenciadora.Equals( 0 ) ) {
                    Auxiliar.ExibirMensagem( "Nenhuma Máquina de cartão cadastrada.", Title, retorno: MessageBoxTipo.OK, imagem: MessageBoxImagem.Atencao );
                    return false;
                }

                // Codes below 9 are padded to two digits (1 becomes "01"); 99 stays "99".
                Bandeira = bandeiraSelecionada.Item2 < 9 ? bandeiraSelecionada.Item2.ToString().PadLeft( 2, '0' ) : bandeiraSelecionada.Item2.ToString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// In delivery-abatement mode the abated sum is loaded, and ValorTotal comes from the
        /// Abatimento property's ValorTotalPedido rather than from the items.
        /// </summary>
        private void ListarAbatimentosEncomentdas() {
            if (IsAbatimentoDelivery && _TipoFinalizacao == TipoFinalizacao.Delivery )
            {
                // Lista de abatimentos de um pedido
                var listaAbatimentos = AbatimentosDAO.ListaAbatimentos(Pedido.CodigoPedido, _TipoFinalizacao);
                ValorAbatido = listaAbatimentos.Sum(x => x.ValorAbatido);

                ValorTotal = Abatimento.ValorTotalPedido;
                ValorTotalAPagar = ValorTotal - ValorAbatido;
                AtualizarValores();
            }
        }

        /// <summary>
        /// Runs flow-specific labels first, then drops the fee and cover rows where they do not
        /// apply.
        /// </summary>
        private void ListarLabels()
        {
            int itensListados = Itens.Where(i => !i.IsExcluido).Count();

            switch (_TipoFinalizacao)
            {
                case TipoFinalizacao.Comanda:
                    ListarLabelsComanda(itensListados > 0);
                    break;
                case TipoFinalizacao.Delivery:
                    ListarLabelsDelivery(itensListados > 0);
                    break;
            }

            ToggleTaxaLabel();
        }

        private void ListarLabelsComanda(bool temQuantidade)
        {
            Title = $"Finalização de Itens da Comanda {Pedido.CodigoPedido}";


            // When items exist, fee = (total − promotion) × rate / 100 from the tuple: (100 − 10)
            // × 10 / 100 = 9.00. The comanda is then saved.
            if ( temQuantidade ) {
                (decimal a, decimal b, decimal c) = PromocoesDAO.ObterValoresItens(Itens.Where(i => !i.IsExcluido && !Auxiliar.IsItemCouvert(i)).ToList());
                // Faz os calculos para o couvert
                Pedido.ValorCouvertArtistico = ValorCouvertArtistico = Itens.Where(i => !i.IsExcluido && Auxiliar.IsItemCouvert(i)).Sum(x => x.Preco * x.Quantidade); // atualiza aqui o valor do couvert do pedido se preciso.
                ValorTaxaGarcomEntrega = Pedido.ValorTaxaGarcom =  (a - b) * (TaxaGarcom / 100);
                AtualizarValores();

                PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, Pedido, true, false);
            }

            // The configured cover applies unless waived: a nonzero stored cover total wins,
            // otherwise the configured value. People are saved as at least 1.
            if (Configuracao.CouvertArtistico > 0 && CobrarCouvert) {
                // Itens do couvert a cobrar.
                ValorCouvertArtistico = PedidosDAO.ObterTotalCouvertArtistico (Pedido.CodigoPedido) == 0 ? Configuracao.CouvertArtistico : PedidosDAO.ObterTotalCouvertArtistico(Pedido.CodigoPedido);
                Pedido.ValorCouvertArtistico = ValorCouvertArtistico ;
                Pedido.QuantidadePessoasMesa = QuantidadePessoasNaMesa > 1 ? QuantidadePessoasNaMesa : 1;
                PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, Pedido, true, false);
            }
        }

        /// <summary>
        /// The delivery fee takes over the fee row with a new caption. The title shows the
        /// IsVellaVik code or the delivery code.
        /// </summary>
        private void ListarLabelsDelivery(bool temQuantidade)
        {
            if ( temQuantidade ) {
                ValorTaxaGarcomEntrega = Pedido.TaxaEntrega;
            }

            if (ValorTaxaGarcomEntrega > 0)
            {
                lblTaxaEntregaGarcomInfo.Visibility =
                    lblTaxaEntregaGarcom.Visibility = Visibility.Visible;

                lblTaxaEntregaGarcomInfo.Content = "Taxa Entrega";
                lblTaxaEntregaGarcom.Content = ValorTaxaGarcomEntrega.ToString("C2");
            }
            else
            {
                lblTaxaEntregaGarcomInfo.Visibility =
                   lblTaxaEntregaGarcom.Visibility = Visibility.Collapsed;
            }

            if (Pedido.IsVellaVik)
            {
                Title = $"Finalização de Itens do Pedido VellaVik {Pedido.RegistroPedidoZTR}";
            }
            else
            {
                Title = $"Finalização de Itens do Delivery {Pedido.CodigoPedido}";
            }

            AtualizarValores();

            // In partial delivery-abatement mode, identification is removed and finalize uses the
            // plain style.
            if (Parcial && IsAbatimentoDelivery && _TipoFinalizacao == TipoFinalizacao.Delivery)
            {
                btnIdentificarCliente.IsEnabled = false;

                if (spOpcoes.Children.Contains(btnIdentificarCliente))
                    spOpcoes.Children.Remove(btnIdentificarCliente);

                btnEmitirNFCe.Style = (Style)FindResource("BotaoFinalizarItens");
            }
        }

        /// <summary>
        /// The fee row is removed when there is no fee; the fee button and the cover row are
        /// removed outside comandas. Nothing in this window adds them back.
        /// </summary>
        private void ToggleTaxaLabel()
        {
            if (ValorTaxaGarcomEntrega <= 0)
            {
                if (spValores.Children.Contains(spTaxaEntregaGarcom))
                    spValores.Children.Remove(spTaxaEntregaGarcom);
            }

            if (_TipoFinalizacao != TipoFinalizacao.Comanda)
            {
                btnAlterarTaxaGarcom.IsEnabled = false;

                if (spOpcoes.Children.Contains(btnAlterarTaxaGarcom))
                    spOpcoes.Children.Remove(btnAlterarTaxaGarcom);

                if (spValores.Children.Contains(spCouvertArtistico))
                    spValores.Children.Remove(spCouvertArtistico);
            }
        }

        /// <summary>
        /// Refreshes each line's NF type from the method registry and marks card lines (03/04)
        /// editable when brand data is required. Lines whose method is not found are dropped from
        /// the list.
        /// </summary>
        private void ToggleBtnCondicaoPagamento() {
            List<FormaPagamento> listPag = new();

            // Loop cada forma de pagamento e verifica se o mesmo é todo igual
            foreach ( FormaPagamento pag in FormasPagamentoFinalizacao ) {
                FormaPagamento formaPagamento = FormasPagamentoDAO.Listar( true ).FirstOrDefault( x => x.CodigoFormaPagamento == pag.CodigoFormaPagamento );

                if ( formaPagamento != null ) {
                    pag.TipoFormaPagamentoNF = formaPagamento.TipoFormaPagamentoNF;
                    // Verifica se esta habilitado a atualizar a bandeira para a forma de pagamento setada
                    bool isEditar = (Configuracao.useNT2015_2 || Configuracao.isUtitlizarCredenciadora) && ( pag.TipoFormaPagamentoNF == "03" || pag.TipoFormaPagamentoNF == "04" );
                    pag.IsEditar = isEditar;
                    listPag.Add( pag );
                }
                FormasPagamentoFinalizacao = listPag; // atualiza a lista
            }
        }

        /// <summary>
        /// Warns within 5 days of expiry. At or past expiry it always offers to email the
        /// accountant; before that it asks only when ConfiguracoesDAO allows. Days are truncated,
        /// so 5.9 days left counts as 5.
        /// </summary>
        private void VerificarVencimentoCertificadoDigital() {
            int diasVencimento = (int)( Parametros.Configuracao.ValidadeCertificado - DateTime.Now ).TotalDays;

            // Exibir notificação só quando faltar 5 dias para vencer
            if ( diasVencimento > 5 ) {
                return;
            }

            string assunto = $"Notificação de vencimento do certificado digital - {Parametros.Configuracao.RazaoSocial}";
            string mensagem = Functions.Functions.HtmlVencimentoCertificado();

            if ( diasVencimento <= 0 ) {

                if ( Auxiliar.ExibirMensagem( $"Seu Certificado Digital está Vencido, Renove-o para continuar emitindo Notas Fiscais. Deseja Notificar o seu contador ?", "Certificado Vencido!", MessageBoxTipo.YesNo, MessageBoxImagem.Atencao ) ) {
                    Functions.Functions.EnviarEmail( Parametros.Configuracao.EmailContador, assunto, mensagem );
                }

            } else {
                bool liberaPorMenosUma = Repository.ConfiguracoesDAO.ValidarVencimentoCertificadoDigital();

                if ( liberaPorMenosUma ) {
                    if ( Auxiliar.ExibirMensagem( $"Seu Certificado Digital Vencerá em {diasVencimento} {Auxiliar.StrSingularPlural( diasVencimento, "dia", "dias" )}, Deseja notificar o seu contador ? ", "Seu Certificado Irá Vencer!!", MessageBoxTipo.YesNo, MessageBoxImagem.Atencao ) ) {
                        Functions.Functions.EnviarEmail( Parametros.Configuracao.EmailContador, assunto, mensagem );
                    }
                }
            }
        }
    }
}
