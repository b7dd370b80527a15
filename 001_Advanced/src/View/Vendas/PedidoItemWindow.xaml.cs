/*
 * Adds, edits or shows one order item. When the window loads it reads the merchandise's category,
 * complements, observations and eligible half-and-half partners, then lets the user change
 * quantity, price and those lists while the item is priced live. Every change to quantity,
 * complements or partner merchandise goes through AtualizarValores, which rebuilds
 * ListaComplementos, recomputes Item.Acrescimo and PrecoReal, and rewrites the price and subtotal
 * boxes. AdicionarItem copies the screen state into the shared Item and passes it to an open
 * PedidoWindow, first removing the old row when editing. An existing item opened without editing
 * is shown read-only through IsBloquearEdicao and can be reprinted.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;


namespace Advanced.View.Vendas
{
    using static global::Advanced.Domain.Entities.Parametros;
    /// <summary>
    /// Lógica interna para PedidoItemWindow.xaml
    /// </summary>
    public partial class PedidoItemWindow : MetroWindow
    {
        /// <summary>
        /// When true, an existing item stays editable, and AdicionarItem removes its old row from
        /// PedidoWindow's grid before adding it again.
        /// </summary>
        private bool IsEditarItemPedido { get; set; }
        /// <summary>
        /// Blocks adding or removing complements, observations and partner merchandise. The caller
        /// sets it, and CarregarInformacoes forces it to true for an existing item opened without
        /// editing.
        /// </summary>
        private bool IsBloquearEdicao { get; set; }
        /// <summary>
        /// Unit price that AtualizarValores works out from the merchandise and any half-and-half
        /// partners; it is written into txtPreco unless the merchandise allows a manual price.
        /// </summary>
        private decimal PrecoReal { get; set; }
        private Pedido Pedido { get; set; } = new();
        /// <summary>
        /// The item being built or shown; AdicionarItem fills it from the screen, and ImprimirItem
        /// may replace it with a fresh copy read from the repository.
        /// </summary>
        private Pedido.Item Item { get; set; } = new();
        private Mercadoria Mercadoria { get; set; } = new();
        /// <summary>
        /// Loaded from the repository in CarregarInformacoes; its maximum of partner merchandise
        /// may be overwritten in memory by the default size's own maximum.
        /// </summary>
        private Categoria Categoria { get; set; } = new();
        /// <summary>
        /// Catalog of merchandise that can be combined with this one; it stays empty unless the
        /// category is personalizable, and an empty list removes the add button and makes
        /// AdicionarMercadoriaAdicional return at once.
        /// </summary>
        private List<Mercadoria> MercadoriasAdicionais { get; set; } = new();
        /// <summary>
        /// Catalog of complements offered in the picker, separate from ListaComplementos, which
        /// holds the complements actually chosen for the item.
        /// </summary>
        private List<Complemento> Complementos { get; set; } = new();
        private List<Observacao> Observacoes { get; set; } = new();
        /// <summary>
        /// Chooses the storage table for printing and reloading: 1 uses the comandas table and any
        /// other value uses the deliveries table; a value of 2 also changes the
        /// ListarClientesPedido query.
        /// </summary>
        private int TipoPedido { get; set; } = 1; //1-COMANDA
        /// <summary>
        /// Working copy of the chosen complements, cleared and refilled from the grid on every
        /// AtualizarValores run; AdicionarItem reads it, so it reflects the last recalculation.
        /// </summary>
        private List<Complemento> ListaComplementos { get; set; } = new();

        /// <summary>
        /// Only stores the arguments; all loading waits for the Loaded handler, when the controls
        /// exist.
        /// </summary>
        public PedidoItemWindow(Pedido.Item item, Pedido pedido, Mercadoria mercadoria, bool isEditarItemPedido, int tipoPedido, bool isBloquearEdicao)
        {
            InitializeComponent();
            Item = item;
            Pedido = pedido;
            Mercadoria = mercadoria;
            IsEditarItemPedido = isEditarItemPedido;
            TipoPedido = tipoPedido;
            IsBloquearEdicao = isBloquearEdicao;
        }

        /// <summary>
        /// Shortcuts mirror the buttons. F3 and F6 check whether their buttons are visible, while
        /// F9, F10 and F11 check the catalog count and IsBloquearEdicao instead of the button.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (e.Key == Key.F3)
            {
                AdicionarItem();
            }
            else if (e.Key == Key.F6)
            {
                ImprimirItem();
            }
            else if (e.Key == Key.F9)
            {
                AdicionarMercadoriaAdicional();
            }
            else if (e.Key == Key.F10 || e.Key == Key.System)
            {
                AdicionarComplemento();
            }
            else if (e.Key == Key.F11)
            {
                AdicionarObservacao();
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CarregarInformacoes();
        }

        private void btnAdicionarItem_Click(object sender, RoutedEventArgs e)
        {
            AdicionarItem();
        }

        private void btnAumentarQuantidade_Click(object sender, RoutedEventArgs e)
        {
            AumentarQuantidade();
        }

        private void btnDiminiuirQuantidade_Click(object sender, RoutedEventArgs e)
        {
            DiminuirQuantidade();
        }

        /// <summary>
        /// Any change to the text triggers a full recalculation, including changes made in code by
        /// the quantity buttons, CarregarInformacoes or txtSubtotal_LostFocus.
        /// </summary>
        private void txtQuantidade_TextChanged(object sender, TextChangedEventArgs e)
        {
            AtualizarValores();
        }

        /// <summary>
        /// A quantity that reads as zero when focus leaves is reset to 1, which fires TextChanged
        /// again and recalculates.
        /// </summary>
        private void txtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtQuantidade.Text.IsDecimal() == 0)
            {
                txtQuantidade.Text = "1";
            }
        }

        /// <summary>
        /// The header of the clicked cell's column picks the action: X removes the complement,
        /// while + and - change its quantity only when the complement allows it.
        /// </summary>
        private void dgComplementos_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsBloquearEdicao)
            {
                Auxiliar.ExibirMensagem("Não é possível alterar o complemento pois o item já foi inserido.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            Complemento complemento = dgComplementos.SelectedItem as Complemento;
            if (complemento == null) return;

            DataGridColumn column = dgComplementos.CurrentColumn;
            if (column == null) return;

            string nomeColuna = column.Header.ToString();

            if (nomeColuna == "X")
            {
                // The grid is rebound to a new list rather than edited in place; AtualizarValores
                // then spreads the type surcharge over the complements that remain.
                List<Complemento> lstComplementos = dgComplementos.Items.Cast<Complemento>().ToList();
                lstComplementos.Remove(complemento);
                dgComplementos.ItemsSource = lstComplementos;
                dgComplementos.Items.Refresh();
                AtualizarValores();
            }
            else if (nomeColuna == "+")
            {
                if (!complemento.isAlterarQuantidade) return;
                complemento.Quantidade++;
                // Provisional subtotal; AtualizarValores overwrites it right away, adding any
                // share of the type's surcharge.
                complemento.Subtotal = complemento.ValorComplemento * complemento.Quantidade;
                AtualizarValores();
            }
            else if (nomeColuna == "-")
            {
                if (!complemento.isAlterarQuantidade) return;
                complemento.Quantidade--;
                // Quantity never goes below 1: decrementing from 1 gives 0, which is set back to
                // 1.
                if (complemento.Quantidade == 0) complemento.Quantidade = 1;
                complemento.Subtotal = complemento.ValorComplemento * complemento.Quantidade;
                AtualizarValores();
            }
        }

        /// <summary>
        /// Observations can only be removed, and removing one needs no recalculation because
        /// observations carry no price.
        /// </summary>
        private void dgObservacoes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsBloquearEdicao)
            {
                Auxiliar.ExibirMensagem("Não é possível excluir a observação pois o item já foi inserido.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            Observacao observacao = dgObservacoes.SelectedItem as Observacao;
            if (observacao == null) return;

            DataGridColumn column = dgObservacoes.CurrentColumn;
            if (column == null) return;

            string nomeColuna = column.Header.ToString();

            if (nomeColuna == "X")
            {
                List<Observacao> lstObservacoes = dgObservacoes.Items.Cast<Observacao>().ToList();
                lstObservacoes.Remove(observacao);
                dgObservacoes.ItemsSource = lstObservacoes;
                dgObservacoes.Items.Refresh();
            }
        }

        /// <summary>
        /// Unlike the other grids, the lock is checked only after the X column is confirmed, so
        /// clicks on other columns show no message.
        /// </summary>
        private void dgMercadoriasAdicionais_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Mercadoria mercadoria = dgMercadoriasAdicionais.SelectedItem as Mercadoria;
            if (mercadoria == null) return;

            DataGridColumn column = dgMercadoriasAdicionais.CurrentColumn;
            if (column == null) return;

            string nomeColuna = column.Header.ToString();

            if (nomeColuna == "X")
            {
                if (IsBloquearEdicao)
                {
                    Auxiliar.ExibirMensagem("Não é possível excluir a mercadoria pois o item já foi inserido.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }

                List<Mercadoria> lstMercadorias = dgMercadoriasAdicionais.Items.Cast<Mercadoria>().ToList();
                lstMercadorias.Remove(mercadoria);
                dgMercadoriasAdicionais.ItemsSource = lstMercadorias;
                dgMercadoriasAdicionais.Items.Refresh();
                // Removing a partner changes both the unit price (PrecoReal) and the fraction
                // shown in the title, so both are refreshed.
                AtualizarValores();
                AtualizarNomeItem();
            }
        }

        private void btnAdicionarMercadoria_Click(object sender, RoutedEventArgs e)
        {
            AdicionarMercadoriaAdicional();
        }

        private void btnAdicionarComplemento_Click(object sender, RoutedEventArgs e)
        {
            AdicionarComplemento();
        }

        private void btnAdicionarObservacao_Click(object sender, RoutedEventArgs e)
        {
            AdicionarObservacao();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Reformats the typed price with the current culture's N format, then recalculates the
        /// subtotal from it.
        /// </summary>
        private void txtPreco_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPreco.Text = txtPreco.Text.IsDecimal().ToString("N");
            AtualizarValores();
        }

        private void btnImprimirItem_Click(object sender, RoutedEventArgs e)
        {
            ImprimirItem();
        }

        /// <summary>
        /// Restores this window's own opacity when it becomes active; the parent windows dimmed in
        /// CarregarInformacoes are not restored here.
        /// </summary>
        private void MetroWindow_Activated(object sender, EventArgs e)
        {
            Opacity = 1;
        }

        /// <summary>
        /// Stops when the box holds exactly 999. For categories with stock forecast, the next
        /// quantity is checked against the forecast stock for this merchandise and size: with 2 in
        /// the box and a forecast of 2, the new value 3 exceeds it and the increment is refused.
        /// </summary>
        private void AumentarQuantidade()
        {
            if (txtQuantidade.Text.IsDecimal() == 999) return;
            if (Mercadoria.Categoria.isPrevisaoEstoque)
            {
                decimal qtd = txtQuantidade.Text.IsDecimal() + 1;
                decimal estoquePrevisao = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(Mercadoria.CodigoMercadoria, Mercadoria.TamanhoPadrao.CodigoTamanho);
                if (estoquePrevisao < qtd)
                {
                    Auxiliar.ExibirMensagem($"Esta mercadoria não possui estoque suficiente! Estoque atual: {estoquePrevisao}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Normal, false, true);
                    return;
                }
            }
            decimal quantidade = txtQuantidade.Text.IsDecimal() + 1;
            // Item.Quantidade is updated here too, though AdicionarItem reads the box again before
            // saving.
            Item.Quantidade = quantidade;
            txtQuantidade.Text = quantidade.ToString();
        }

        /// <summary>
        /// Stops only when the value is exactly 1, so a fractional quantity such as 1.5 can drop to
        /// 0.5; setting the text triggers the recalculation.
        /// </summary>
        private void DiminuirQuantidade()
        {
            if (txtQuantidade.Text.IsDecimal() == 1) return;
            txtQuantidade.Text = (txtQuantidade.Text.IsDecimal() - 1).ToString();
        }

        /// <summary>
        /// Shows the half-and-half makeup in the title. With main name CALABRESA and one partner
        /// MUSSARELA of size G, the count is 2 and the title becomes "1/2 CALABRESA 1/2 MUSSARELA
        /// (G)". Only partners get the size suffix, following the same rule as the grouping name in
        /// AdicionarItem.
        /// </summary>
        private void AtualizarNomeItem()
        {
            Title = Mercadoria.NomeMercadoria;
            if (dgMercadoriasAdicionais.Items.Count > 0)
            {
                int qtd = dgMercadoriasAdicionais.Items.Count + 1;
                string nome = $"1/{qtd} {Mercadoria.NomeMercadoria}";
                foreach (Mercadoria m in dgMercadoriasAdicionais.ItemsSource)
                {
                    nome += $" 1/{qtd} {m.NomeMercadoria}";
                    if (!string.IsNullOrWhiteSpace(m.TamanhoPadrao.CodigoTamanho))
                    {
                        nome += " (" + m.TamanhoPadrao.CodigoTamanho + ")";
                    }
                }
                Title = nome;
            }
        }

        /// <summary>
        /// Checks quantity and price, copies the screen state into Item, passes it to
        /// PedidoWindow.AdicionarItem and closes; with no PedidoWindow open, Item is still filled
        /// and the window still closes.
        /// </summary>
        private void AdicionarItem()
        {
            // F3 also reaches this method, so the add button hidden for read-only items blocks the
            // shortcut too.
            if (btnAdicionarItem.Visibility != Visibility.Visible) return;

            // A quantity or price of zero stops the add, focuses the box at fault and selects its
            // text.
            if (txtQuantidade.Text.IsDecimal() == 0)
            {
                txtQuantidade.Focus();
                txtQuantidade.SelectAll();
                Auxiliar.ExibirMensagem("Quantidade não informada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Normal, true, false);
                return;
            }

            if (txtPreco.Text.IsDecimal() == 0)
            {
                txtPreco.Focus();
                txtPreco.SelectAll();
                Auxiliar.ExibirMensagem("Preço não informado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Normal, true, false);
                return;
            }

            // When editing, the old instance is removed from the order grid first, so re-adding
            // the same Item object does not list it twice.
            if (IsEditarItemPedido)
            {
                if (Auxiliar.IsAbertoWindow<PedidoWindow>())
                {
                    PedidoWindow pedidoWindow = Functions.Functions.ObterWindow<PedidoWindow>();
                    pedidoWindow.dgItens.Items.Remove(Item);
                    pedidoWindow.dgItens.Items.Refresh();
                }
            }

            Item.Mercadoria = Mercadoria;
            Item.NomeMercadoriaAgrupamento = Mercadoria.NomeMercadoria;
            Item.Quantidade = txtQuantidade.Text.IsDecimal();
            Item.Preco = txtPreco.Text.IsDecimal();
            Item.NomeCliente = cboCliente.Text;
            Item.Observacao = txtObservacao.Text;
            // Relies on ListaComplementos from the last AtualizarValores run, which stamped each
            // complement's RegistroMercadoria with this merchandise code.
            Item.Complementos = ListaComplementos.Where(c => c.RegistroMercadoria == Mercadoria.CodigoMercadoria).ToList();
            Item.Observacoes = dgObservacoes.Items.Cast<Observacao>().ToList();
            Item.Mercadorias = dgMercadoriasAdicionais.Items.Cast<Mercadoria>().ToList();
            // Builds the grouping name with the same 1/n pattern as AtualizarNomeItem, starting
            // from the main merchandise name.
            if (Item.Mercadorias.Count > 0)
            {
                int qtd = Item.Mercadorias.Count + 1;
                Item.NomeMercadoriaAgrupamento = $"1/{qtd} {Item.NomeMercadoriaAgrupamento}";
                foreach (Mercadoria m in Item.Mercadorias)
                {
                    Item.NomeMercadoriaAgrupamento += $" 1/{qtd} {m.NomeMercadoria}";
                    if (!string.IsNullOrWhiteSpace(m.TamanhoPadrao.CodigoTamanho))
                    {
                        Item.NomeMercadoriaAgrupamento += " (" + m.TamanhoPadrao.CodigoTamanho + ")";
                    }
                }
            }
            if (Auxiliar.IsAbertoWindow<PedidoWindow>())
            {
                Functions.Functions.ObterWindow<PedidoWindow>().AdicionarItem(Item, true);
            }

            Close();
        }

        /// <summary>
        /// Recomputes the complement surcharge and unit price from the grids, then writes txtPreco
        /// and txtSubtotal; any exception is reported through Auxiliar.RecuperarErro instead of
        /// being passed on.
        /// </summary>
        private void AtualizarValores()
        {
            try
            {
                Item.Acrescimo = 0;
                // ListaComplementos is rebuilt from the grid on each run, so the grid decides
                // which complements are chosen.
                ListaComplementos.Clear();
                // Weighed merchandise is looked up on every run; for it the surcharge is not
                // multiplied by quantity further down.
                bool isPesavel = MercadoriasDAO.Recuperar(Mercadoria.CodigoMercadoria.ToString()).IsPesavel;
                List<Complemento> lstComplementos = dgComplementos.Items.Cast<Complemento>().ToList();
                foreach (Complemento comp in lstComplementos)
                {
                    comp.RegistroMercadoria = Mercadoria.CodigoMercadoria;
                    ListaComplementos.Add(comp);
                }
                // Groups the chosen complements by type, so each type's free allowance and extra
                // charge are applied once per type.
                List<TipoComplementoMin> lstTipoCompl = ListaComplementos.GroupBy(c => new { c.TipoComplemento.CodigoTipoComplemento, c.TipoComplemento.NomeTipoComplemento, c.TipoComplemento.QuantidadeMaximaComplementos, c.TipoComplemento.AcrescimoAposQuantidadeMaximaComplementos })
                                                                         .Select(t => new TipoComplementoMin()
                                                                         {
                                                                             CodigoTipoComplemento = t.Key.CodigoTipoComplemento,
                                                                             NomeTipoComplemento = t.Key.NomeTipoComplemento,
                                                                             AcrescimoAposQuantidadeMaximaComplementos = t.Key.AcrescimoAposQuantidadeMaximaComplementos,
                                                                             QuantidadeMaximaComplementos = t.Key.QuantidadeMaximaComplementos
                                                                         }).ToList();
                foreach (TipoComplementoMin tip in lstTipoCompl)
                {
                    decimal valorAplicar = 0;
                    List<Complemento> lstCompTipo = ListaComplementos.Where(t => t.TipoComplemento.CodigoTipoComplemento == tip.CodigoTipoComplemento).ToList();
                    // Counts units, not rows: a complement with quantity 2 counts twice toward the
                    // type's maximum.
                    int qtd = lstCompTipo.Sum(c => c.Quantidade);
                    // A maximum of zero means no limit and no extra charge. Example: with maximum
                    // 2 and an extra of 1.00 per unit beyond it, three complements of quantity 1
                    // give qtd 3 and valorAplicar (3-2)*1.00 = 1.00.
                    if (qtd > tip.QuantidadeMaximaComplementos && tip.QuantidadeMaximaComplementos > 0)
                    {
                        valorAplicar = (qtd - tip.QuantidadeMaximaComplementos) * tip.AcrescimoAposQuantidadeMaximaComplementos;
                    }

                    decimal valorAplicado = 0;
                    int cont = 1;
                    foreach (Complemento comp in lstCompTipo)
                    {
                        // Each run starts from the original price, so repeated recalculations do
                        // not stack the surcharge.
                        comp.ValorComplemento = comp.ValorComplementoOriginal;
                        comp.isCobrado = false;
                        decimal valorTotal = 0;
                        // The extra is split evenly, each share rounded to two places by
                        // formatting with N2 and parsing again. The last complement takes the
                        // remainder so the shares add up exactly: 1.00 over three complements
                        // gives 0.33, 0.33 and 1.00-0.66 = 0.34. A type with a single complement
                        // gets the whole amount through the else branch.
                        if (cont == lstCompTipo.Count && lstCompTipo.Count != 1)
                        {
                            valorTotal = Auxiliar.IsDecimal($"{valorAplicar - valorAplicado:N2}");
                        }
                        else
                        {
                            valorTotal = Auxiliar.IsDecimal($"{(valorAplicar / lstCompTipo.Count):N2}");
                        }
                        // The share is spread over the complement's units, so ValorComplemento
                        // becomes a per-unit price; Math.Max guards against a zero quantity.
                        comp.ValorComplemento += valorTotal / Math.Max(comp.Quantidade, 1);
                        comp.isCobrado = true;
                        // Subtotal is the original price times quantity plus the share, and
                        // Item.Acrescimo adds up every subtotal, so it holds the full complement
                        // value, not only the extra.
                        comp.Subtotal = comp.ValorComplementoOriginal * comp.Quantidade + valorTotal;
                        Item.Acrescimo += comp.Subtotal;
                        valorAplicado += valorTotal;
                        cont++;
                    }
                }
                // Rebinds the grid to the same objects so the recalculated values and subtotals
                // show.
                dgComplementos.ItemsSource = ListaComplementos.Where(c => c.RegistroMercadoria == Mercadoria.CodigoMercadoria).ToList();
                dgComplementos.Items.Refresh();

                // For countable merchandise the complements count per unit: an Acrescimo of 5.00
                // with quantity 2 becomes 10.00. Weighed merchandise keeps the amount once,
                // whatever the weight.
                if (!isPesavel)
                {
                    Item.Acrescimo *= txtQuantidade.Text.IsDecimal();
                }
                gpbComplementos.Header = "Complementos (+ " + Item.Acrescimo.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")) + ")";

                // Half-and-half pricing: a size with PrecoMercadoriaAdicional above zero fixes the
                // price; otherwise the main merchandise joins the partners and the category rule
                // applies. With prices 40 and 50, Maior gives 50, Menor 40, Media 45 and Soma 90;
                // any other rule leaves Mercadoria.Preco.
                PrecoReal = Mercadoria.Preco;
                List<Mercadoria> lstMercadoriasAdicionais = dgMercadoriasAdicionais.Items.Cast<Mercadoria>().ToList();
                if (lstMercadoriasAdicionais.Count > 0)
                {
                    decimal precoTamanho = 0;
                    if (!string.IsNullOrWhiteSpace(Mercadoria.TamanhoPadrao.CodigoTamanho))
                    {
                        Mercadoria.Tamanho tam = CategoriasDAO.ListarTamanhosPorCategoria(Categoria).Where(t => !t.IsExcluido && t.CodigoTamanho == Mercadoria.TamanhoPadrao.CodigoTamanho).FirstOrDefault();
                        if (tam is not null)
                        {
                            precoTamanho = tam.PrecoMercadoriaAdicional;
                        }
                    }
                    if (precoTamanho > 0)
                    {
                        PrecoReal = precoTamanho;
                    }
                    else
                    {
                        // The main merchandise is added only to this local list, not to the grid.
                        lstMercadoriasAdicionais.Add(Mercadoria);
                        if (Categoria.TipoCobrancaMercadoriasAdicionais == TipoCobrancaMercadoriasAdicionais.Maior)
                        {
                            PrecoReal = lstMercadoriasAdicionais.Max(x => x.Preco);
                        }
                        else if (Categoria.TipoCobrancaMercadoriasAdicionais == TipoCobrancaMercadoriasAdicionais.Menor)
                        {
                            PrecoReal = lstMercadoriasAdicionais.Min(x => x.Preco);
                        }
                        else if (Categoria.TipoCobrancaMercadoriasAdicionais == TipoCobrancaMercadoriasAdicionais.Media)
                        {
                            PrecoReal = lstMercadoriasAdicionais.Average(x => x.Preco);
                        }
                        else if (Categoria.TipoCobrancaMercadoriasAdicionais == TipoCobrancaMercadoriasAdicionais.Soma)
                        {
                            PrecoReal = lstMercadoriasAdicionais.Sum(x => x.Preco);
                        }
                    }
                }
                // Merchandise whose price may be changed by hand keeps the typed price instead of
                // PrecoReal.
                if (!Mercadoria.isAlterarPrecoManualmente)
                {
                    txtPreco.Text = PrecoReal.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                // Subtotal is quantity times price plus complements: quantity 2, price 45.00 and
                // Acrescimo 10.00 give 100.00.
                txtSubtotal.Text = (txtQuantidade.Text.IsDecimal() * txtPreco.Text.IsDecimal() + Item.Acrescimo).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, exibirMensagem: true);
            }
        }

        /// <summary>
        /// Reprints one item: clears its print confirmation in the comandas or deliveries table,
        /// then retries printing until it succeeds or the user declines.
        /// </summary>
        private void ImprimirItem()
        {
            if (btnImprimirItem.Visibility != Visibility.Visible) return;

            PedidosDAO.DesconfirmarImpressaoItem(TipoPedido == 1 ? PedidosDAO.NomeTabelaComandas : PedidosDAO.NomeTabelaDeliverys, Item);
            // An item that has an exclusion time is printed as an exclusion.
            bool isExclusao = Item.DataHoraExclusao != DateTime.MinValue;
            // Starts non-blank so the loop runs at least once; a blank result from the print
            // routine counts as success.
            string retorno = ".";
            Auxiliar.VerificarConsumirServidor();
            bool isTentarNovamente = true;
            while (!string.IsNullOrWhiteSpace(retorno) && isTentarNovamente)
            {
                retorno = Impressao.RealizarImpressoesPedidos(TipoPedido, 0, Item.CodigoItem, isExclusao);
                if (!string.IsNullOrWhiteSpace(retorno))
                {
                    isTentarNovamente = Auxiliar.ExibirMensagem("Aparentemente um erro aconteceu, deseja tentar imprimir o item novamente?\nDescrição do Erro: " + retorno, Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao);
                }
            }
            // After a successful print the item is read again from its order so the new print time
            // shows, and the whole screen is rebuilt through CarregarInformacoes.
            if (string.IsNullOrWhiteSpace(retorno))
            {
                Pedido.Item item = PedidosDAO.ListarItensPorPedido(TipoPedido == 1 ? PedidosDAO.NomeTabelaComandas : PedidosDAO.NomeTabelaDeliverys, Item.RegistroPedido).Where(i => i.CodigoItem == Item.CodigoItem).FirstOrDefault();
                if (item is not null)
                {
                    Item = item;
                    CarregarInformacoes();
                }
            }
        }

        /// <summary>
        /// Runs on Loaded and again after a reprint. It dims the open parent windows, loads the
        /// category, catalogs and clients, and decides which add buttons remain. It then fills the
        /// controls for a new item or from the existing Item, and finally focuses the subtotal for
        /// weighed goods or the quantity otherwise.
        /// </summary>
        private void CarregarInformacoes()
        {
            if (Auxiliar.IsAbertoWindow<PedidoWindow>())
            {
                Functions.Functions.ObterWindow<PedidoWindow>().Opacity = 0.5;
                // Only while a PedidoWindow is open does weighed merchandise get an editable
                // subtotal, which txtSubtotal_LostFocus uses to work out the quantity.
                bool isPesavel = MercadoriasDAO.Recuperar(Mercadoria.CodigoMercadoria.ToString()).IsPesavel;
                if (isPesavel) txtSubtotal.IsEnabled = true;
            }
            else if (Auxiliar.IsAbertoWindow<PedidoFinalizacaoWindow>())
            {
                Functions.Functions.ObterWindow<PedidoFinalizacaoWindow>().Opacity = 0.5;
            }
            if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
            {
                Functions.Functions.ObterWindow<FrenteCaixaWindow>().Opacity = 0.5;
            }

            cboCliente.ItemsSource = PedidosDAO.ListarClientesPedido(Pedido.CodigoPedido, TipoPedido == 2);

            Categoria = CategoriasDAO.Recuperar(Mercadoria.Categoria.CodigoCategoria);
            // Complements and observations come from the merchandise and its default size when it
            // is flagged to use its own; otherwise they come from the category.
            if (Mercadoria.ConsiderarComplementosMerc)
            {
                Complementos = ComplementosDAO.ListarPorMercadoria(Mercadoria.CodigoMercadoria, Mercadoria.TamanhoPadrao.CodigoTamanho);
                Observacoes = ObservacoesDAO.ListarPorMercadora(Mercadoria.CodigoMercadoria, Mercadoria.TamanhoPadrao.CodigoTamanho);
            }
            else
            {
                Complementos = ComplementosDAO.ListarPorCategoria(Categoria);
                Observacoes = ObservacoesDAO.ListarPorCategoria(Categoria);
            }
            ListarMercadoriasAdicionais();

            // Whether partners are allowed starts from the category and is overridden by the
            // default size when that size exists and is not excluded; a size maximum above zero
            // replaces the category's maximum in memory.
            bool isMercadoriaAdicional = Categoria.isPersonalizavel;
            Mercadoria.Tamanho tamanho = CategoriasDAO.ListarTamanhosPorCategoria(Categoria).Where(t => !t.IsExcluido && t.CodigoTamanho == Mercadoria.TamanhoPadrao.CodigoTamanho).FirstOrDefault();
            if (tamanho is not null)
            {
                isMercadoriaAdicional = tamanho.isMercadoriaAdicional;
                if (tamanho.QuantidadeMaximaMercadoriasAdicionais > 0)
                {
                    Categoria.QuantidadeMaximaMercadoriasAdicionais = tamanho.QuantidadeMaximaMercadoriasAdicionais;
                }
            }
            // The add-partner button is removed when there are no candidates or partners are not
            // allowed; otherwise a positive maximum is shown in the group header.
            if (MercadoriasAdicionais.Count == 0 || !isMercadoriaAdicional)
            {
                spMercadoriasAdicionais.Children.Remove(btnAdicionarMercadoria);
            }
            else if (Categoria.QuantidadeMaximaMercadoriasAdicionais > 0)
            {
                gpbMercadoriasAdicionais.Header = $"Mercadorias Meio a Meio (QTD. MÁXIMA: {Categoria.QuantidadeMaximaMercadoriasAdicionais})";
            }

            if (Complementos.Count == 0)
            {
                spComplementos.Children.Remove(btnAdicionarComplemento);
            }
            if (Observacoes.Count == 0)
            {
                spObservacoes.Children.Remove(btnAdicionarObservacao);
            }

            // A merchandise code of 0 in Item.Mercadoria marks a new item; any other code means an
            // existing item loaded for editing or viewing.
            if (Item.Mercadoria.CodigoMercadoria == 0)
            {
                Title = Mercadoria.NomeMercadoria;
                PrecoReal = Mercadoria.Preco;
                txtPreco.Text = PrecoReal.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                txtQuantidade.Text = "1";
                rowDefinition3.Height = new GridLength(107);
                if (Mercadoria.isAlterarPrecoManualmente) txtPreco.IsEnabled = true;
            }
            else
            {
                // For an existing item the add button stays hidden unless editing, and that hidden
                // button is what blocks AdicionarItem.
                btnAdicionarItem.Visibility = Visibility.Hidden;
                if (IsEditarItemPedido)
                {
                    if (Mercadoria.isAlterarPrecoManualmente) txtPreco.IsEnabled = true;
                    rowDefinition3.Height = new GridLength(107);
                    btnAdicionarItem.Visibility = Visibility.Visible;
                }
                else
                {
                    // View-only mode: locks all edits, removes the remaining add buttons, lets
                    // each grid grow 38.5 in MaxHeight, and disables the quantity and observation
                    // inputs.
                    IsBloquearEdicao = true;
                    if (spMercadoriasAdicionais.Children.Contains(btnAdicionarMercadoria))
                    {
                        spMercadoriasAdicionais.Children.Remove(btnAdicionarMercadoria);
                        dgMercadoriasAdicionais.MaxHeight += 38.5;
                    }
                    if (spComplementos.Children.Contains(btnAdicionarComplemento))
                    {
                        spComplementos.Children.Remove(btnAdicionarComplemento);
                        dgComplementos.MaxHeight += 38.5;
                    }
                    if (spObservacoes.Children.Contains(btnAdicionarObservacao))
                    {
                        spObservacoes.Children.Remove(btnAdicionarObservacao);
                        dgObservacoes.MaxHeight += 38.5;
                    }
                    txtQuantidade.IsEnabled = btnAumentarQuantidade.IsEnabled = btnDiminiuirQuantidade.IsEnabled = txtObservacao.IsEnabled = false;
                }
                // The grids start from the item's own lists; removals replace them with new lists,
                // while quantity changes alter the complement objects they share with the item.
                dgMercadoriasAdicionais.ItemsSource = Item.Mercadorias;
                dgObservacoes.ItemsSource = Item.Observacoes;
                gpbComplementos.Header = "Complementos (+ " + Item.Acrescimo.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")) + ")";
                dgComplementos.ItemsSource = Item.Complementos;
                // Merchandise with no price takes the item's price, so the PrecoReal fallback in
                // AtualizarValores is not zero.
                if (Mercadoria.Preco == 0) Mercadoria.Preco = Item.Preco;
                Title = Item.NomeMercadoriaAgrupamento;
                PrecoReal = Item.Preco;
                txtPreco.Text = PrecoReal.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                txtQuantidade.Text = Item.Quantidade.ToString();
                txtSubtotal.Text = Item.Subtotal.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                cboCliente.Text = Item.NomeCliente;
                txtObservacao.Text = Item.Observacao;
                // This placeholder client name is shown as an empty box.
                if (cboCliente.Text == "* CLIENTE NÃO DEFINIDO *")
                {
                    cboCliente.Text = string.Empty;
                }
                // Partner prices are refreshed from the default price table at the item's size, so
                // a later recalculation uses the table prices rather than stored ones.
                foreach (Mercadoria m in Item.Mercadorias)
                {
                    Mercadoria tabelaPrecoMerc = TabelasPrecoDAO.RecuperarMercadoria(Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, m.CodigoMercadoria, Item.Mercadoria.TamanhoPadrao.CodigoTamanho);
                    m.Preco = tabelaPrecoMerc.Preco;
                }
                // Builds an information line of sent, transferred, printed and deleted events,
                // each ending in " | "; the Substring drops the last two characters of the final
                // separator.
                string informacoes = string.Empty;
                if (Item.DataHoraItem != DateTime.MinValue && !string.IsNullOrWhiteSpace(Item.Usuario.NomeUsuario))
                {
                    informacoes += $"ENVIADO EM {Item.DataHoraItem} POR {Item.Usuario.NomeUsuario} | ";
                }
                if (Item.DataHoraTransferencia != DateTime.MinValue)
                {
                    informacoes += $"TRANSFERIDO EM {Item.DataHoraTransferencia} POR {Item.UsuarioTransferencia.NomeUsuario} (COMANDA {Item.ComandaTransferencia.CodigoPedido}) | ";
                }
                if (Item.DataHoraImpressao != DateTime.MinValue)
                {
                    informacoes += $"IMPRESSO EM {Item.DataHoraImpressao} | ";
                }
                if (Item.DataHoraExclusao != DateTime.MinValue)
                {
                    informacoes += $"REGISTRO EXCLUÍDO POR {Item.UsuarioExclusao.NomeUsuario} EM {Item.DataHoraExclusao} | ";
                    if (Item.DataHoraImpressaoExclusao != DateTime.MinValue)
                    {
                        informacoes += $"EXCLUSÃO IMPRESSA EM {Item.DataHoraImpressaoExclusao} | ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(informacoes))
                {
                    lblInformacoes.Text = informacoes.Substring(0, informacoes.Length - 2);
                }
                // Reprinting is offered only for items that already have a code.
                if (Item.CodigoItem > 0)
                {
                    btnImprimirItem.Visibility = Visibility.Visible;
                }
            }
            // Weighed merchandise gets focus on the subtotal, so the user types the amount and the
            // quantity follows from it.
            if (MercadoriasDAO.Recuperar(Mercadoria.CodigoMercadoria.ToString()).IsPesavel)
            {
                txtSubtotal.Focus();
                txtSubtotal.SelectAll();
            }
            else
            {
                txtQuantidade.Focus();
                txtQuantidade.SelectAll();
            }
        }

        /// <summary>
        /// Opens the picker with the eligible partners not yet chosen and appends the selection.
        /// The category maximum is checked both before opening and after choosing: with a maximum
        /// of 2, one partner chosen and two picked, 1 + 2 &gt; 2 rejects the whole selection.
        /// </summary>
        private void AdicionarMercadoriaAdicional()
        {
            if (MercadoriasAdicionais.Count == 0 || IsBloquearEdicao) return;

            List<Mercadoria> lstMercadorias = dgMercadoriasAdicionais.Items.Cast<Mercadoria>().ToList();
            if (Categoria.QuantidadeMaximaMercadoriasAdicionais > 0 && lstMercadorias.Count >= Categoria.QuantidadeMaximaMercadoriasAdicionais)
            {
                Auxiliar.ExibirMensagem($"A quantidade máxima de mercadorias adicionais da categoria foi atingida. ({Categoria.QuantidadeMaximaMercadoriasAdicionais})", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            // Leaves out partners already in the grid, matched by merchandise code.
            List<Mercadoria> lstMercadoriasAdicionaisTemp = MercadoriasAdicionais;
            foreach (Mercadoria merc in lstMercadorias)
            {
                lstMercadoriasAdicionaisTemp = lstMercadoriasAdicionaisTemp.Where(c => !c.CodigoMercadoria.Equals(merc.CodigoMercadoria)).ToList();
            }
            // Clears IsMarcado on the candidate objects so no earlier checkbox state shows in the
            // picker.
            lstMercadoriasAdicionaisTemp = lstMercadoriasAdicionaisTemp.Select(c =>
            {
                c.IsMarcado = false;
                return c;
            }).ToList();

            PesquisaWindow pesquisa = new(typeof(Mercadoria), "Mercadorias", lstMercadoriasAdicionaisTemp, true, false, false);
            pesquisa.ShowDialog();

            if (pesquisa.RegistrosSelecionados.Count > 0)
            {
                if (Categoria.QuantidadeMaximaMercadoriasAdicionais > 0 && lstMercadorias.Count + pesquisa.RegistrosSelecionados.Count > Categoria.QuantidadeMaximaMercadoriasAdicionais)
                {
                    Auxiliar.ExibirMensagem($"A quantidade máxima de mercadorias adicionais da categoria foi atingida. ({Categoria.QuantidadeMaximaMercadoriasAdicionais})", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                foreach (string item in pesquisa.RegistrosSelecionados)
                {
                    // Each selected entry is a "|"-separated string: field 0 is the merchandise
                    // code and field 2 the price used for it. The partner also takes the main
                    // merchandise's default size.
                    Mercadoria mercadoria = MercadoriasDAO.Recuperar(item.Split('|')[0]);
                    mercadoria.TamanhoPadrao.CodigoTamanho = Mercadoria.TamanhoPadrao.CodigoTamanho;
                    mercadoria.Preco = item.Split('|')[2].IsDecimal();
                    lstMercadorias.Add(mercadoria);
                }
                dgMercadoriasAdicionais.ItemsSource = lstMercadorias;
                dgMercadoriasAdicionais.Items.Refresh();
                AtualizarValores();
                AtualizarNomeItem();
            }
        }

        /// <summary>
        /// Same picker flow for complements, except that the chosen objects come from
        /// ObjetosSelecionados and the current grid list is passed in as ComplementosAtuais; each
        /// new complement starts at quantity 1.
        /// </summary>
        private void AdicionarComplemento()
        {
            if (Complementos.Count == 0 || IsBloquearEdicao) return;

            List<Complemento> lstComplementos = dgComplementos.Items.Cast<Complemento>().ToList();
            List<Complemento> lstComplementosTemp = Complementos;

            foreach (Complemento comp in lstComplementos)
            {
                lstComplementosTemp = lstComplementosTemp.Where(c => !c.CodigoComplemento.Equals(comp.CodigoComplemento)).ToList();
            }

            lstComplementosTemp = lstComplementosTemp.Select(c =>
            {
                c.IsMarcado = false;
                return c;
            }).ToList();

            PesquisaWindow pesquisa = new(typeof(Complemento), "Complementos", lstComplementosTemp, true, false, false)
            {
                ComplementosAtuais = lstComplementos
            };
            pesquisa.ShowDialog();

            if (pesquisa.RegistrosSelecionados.Count > 0)
            {
                foreach (Complemento comp in pesquisa.ObjetosSelecionados.Cast<Complemento>().ToList())
                {
                    comp.Quantidade = 1;
                    // Provisional subtotal; AtualizarValores recomputes it with the type
                    // surcharge.
                    comp.Subtotal = comp.ValorComplemento;
                    lstComplementos.Add(comp);
                }
                dgComplementos.ItemsSource = lstComplementos;
                dgComplementos.Items.Refresh();
                AtualizarValores();
            }
        }

        /// <summary>
        /// Observation picker: selected entries are parsed as integer codes and loaded again from
        /// the repository. There is no recalculation, because observations have no price.
        /// </summary>
        private void AdicionarObservacao()
        {
            if (Observacoes.Count == 0 || IsBloquearEdicao) return;

            List<Observacao> lstObservacoes = dgObservacoes.Items.Cast<Observacao>().ToList();
            List<Observacao> lstObservacoesTemp = Observacoes;

            foreach (Observacao obs in lstObservacoes)
            {
                lstObservacoesTemp = lstObservacoesTemp.Where(c => !c.CodigoObservacao.Equals(obs.CodigoObservacao)).ToList();
            }

            lstObservacoesTemp = lstObservacoesTemp.Select(c =>
            {
                c.IsMarcado = false;
                return c;
            }).ToList();

            PesquisaWindow pesquisa = new(typeof(Observacao), "Observações", lstObservacoesTemp, true, false, false);
            pesquisa.ShowDialog();

            if (pesquisa.RegistrosSelecionados.Count > 0)
            {
                foreach (string item in pesquisa.RegistrosSelecionados)
                {
                    Observacao observacao = ObservacoesDAO.Recuperar(item.IsInt());
                    lstObservacoes.Add(observacao);
                }
                dgObservacoes.ItemsSource = lstObservacoes;
                dgObservacoes.Items.Refresh();
            }
        }

        /// <summary>
        /// Fills the partner catalog only for personalizable categories: by category group when the
        /// configuration asks for it and the group code is positive, otherwise by the merchandise
        /// itself.
        /// </summary>
        private void ListarMercadoriasAdicionais()
        {
            if (!Categoria.isPersonalizavel) return;

            int grupo = CategoriasDAO.Recuperar(Mercadoria.Categoria.CodigoCategoria).RegistroGrupo;
            if (Configuracao.ConsiderarGrupoCategoria && grupo > 0)
            {
                MercadoriasAdicionais = MercadoriasDAO.ListarPorGrupoCategoria(grupo, Mercadoria.CodigoMercadoria, Mercadoria.TamanhoPadrao.CodigoTamanho);
            }
            else
            {
                MercadoriasAdicionais = MercadoriasDAO.ListarPorMercadoria(Mercadoria);
            }
        }

        /// <summary>
        /// Works out the quantity from a typed subtotal as (subtotal - Acrescimo) / price, rounded
        /// to 4 places: a subtotal of 25.00 with no complements and price 50.00 gives 0.5. A blank
        /// or non-positive subtotal, or a zero price, leaves the quantity unchanged. Setting the
        /// text triggers AtualizarValores, which rewrites the subtotal from the new quantity.
        /// </summary>
        private void txtSubtotal_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtSubtotal.Text) || txtSubtotal.Text.IsDecimal() <= 0) return;
            if (txtPreco.Text.IsDecimal() == 0) return;
            decimal qtd = Math.Round((txtSubtotal.Text.IsDecimal() - Item.Acrescimo) / txtPreco.Text.IsDecimal(), 4);
            txtQuantidade.Text = qtd.ToString();
        }
    }
}
