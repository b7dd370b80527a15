/*
 * Builds the item list of an order for either a comanda (when Comanda.CodigoPedido is not zero) or
 * a delivery, then saves it. On load, CarregarInformacoes fills the category grid and reuses the
 * category click handler to list products. Items are then added to dgItens through AdicionarItem
 * (F2 or the add button), which merges plain repeats into one line, while the item dialog opens
 * from a product click. The dgItens.Items collection itself is the working list that the marking,
 * deleting, totalling and saving methods all read. Sending (button or F3) goes through
 * EnviarPedido to GravarComanda or GravarDelivery, and IsGravarPedido records whether anything was
 * saved so the window can close with a true result and skip the unsent-items prompt.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using MahApps.Metro.Controls;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Vendas
{
    using static global::Advanced.Domain.Entities.Parametros;
    /// <summary>
    /// Lógica interna para PedidoWindow.xaml
    /// </summary>
    public partial class PedidoWindow : MetroWindow
    {
        #region Propriedades

        /// <summary>
        /// Set to true only once items have been written to the database. The send handlers read it
        /// to set DialogResult, and MetroWindow_Closing reads it to decide whether to ask before
        /// closing.
        /// </summary>
        private bool IsGravarPedido { get; set; }
        /// <summary>
        /// GravarComanda compares the comanda number against this value when deciding whether the
        /// client name is mandatory.
        /// </summary>
        private int MaiorComandaCadastrada { get; set; }
        /// <summary>
        /// A non-zero CodigoPedido selects comanda mode across the whole window. A zero selects
        /// delivery mode, which then uses Delivery.
        /// </summary>
        private Pedido Comanda { get; set; } = new Pedido();
        public Pedido Delivery { get; set; } = new Pedido();
        private List<Mercadoria> Mercadorias { get; set; } = new List<Mercadoria>();
        private List<CategoriaMin> Categorias { get; set; } = new List<CategoriaMin>();

        #endregion Propriedades

        #region WindowState

        public PedidoWindow(Pedido comanda, Pedido delivery, int maiorComandaCadastrada, List<Mercadoria> mercadorias, List<CategoriaMin> categorias)
        {
            InitializeComponent();
            Comanda = comanda;
            Delivery = delivery;
            MaiorComandaCadastrada = maiorComandaCadastrada;
            Mercadorias = mercadorias;
            // Code 0 is removed here. Code -1 is handled as the favourites entry in
            // dgCategorias_MouseUp.
            Categorias = categorias.Where(c => c.CodigoCategoria != 0).ToList(); // Para a lista não mostrar a opção de 'Sem Categoria'
        }
        private void MetroWindow_Activated(object sender, EventArgs e)
        {
            Opacity = 1;
        }

        #endregion WindowState

        #region MetroWindow Events

        /// <summary>
        /// EnviarPedido can return without saving (empty list, cancelled name prompt, cancelled
        /// delivery dialog), and in that case the window stays open.
        /// </summary>
        private void btnEnviarPedido_Click(object sender, RoutedEventArgs e)
        {
            EnviarPedido();

            if (IsGravarPedido)
                DialogResult = true;
        }
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void btnMarcarTodosItens_Click(object sender, RoutedEventArgs e)
        {
            MarcarTodosItens();
        }
        private void btnDesmarcarTodosItens_Click(object sender, RoutedEventArgs e)
        {
            DesmarcarTodosItens();
        }
        private void btnExcluirItens_Click(object sender, RoutedEventArgs e)
        {
            ExcluirItens();
        }
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Closing still runs MetroWindow_Closing, so an unsaved list triggers a confirmation
            // that can cancel the close.
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.M)
            {
                MarcarTodosItens();
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.D)
            {
                DesmarcarTodosItens();
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.E)
            {
                ExcluirItens();

                // Only Ctrl+E is marked handled; the other shortcuts let the key event continue.
                e.Handled = true;
            }
            else if (e.Key == Key.F3)
            {
                EnviarPedido();

                // Unlike the send button, this assigns DialogResult even when nothing was saved,
                // so a false result also closes the dialog, subject to the Closing confirmation.
                DialogResult = IsGravarPedido;
            }
            else if (e.Key == Key.F2)
            {
                // Adds the highlighted product with quantity 1 at its current Preco. Passing false
                // skips the stock check only when a new line is created; merging into an existing
                // line checks stock anyway.
                if (dgMercadorias.SelectedItem is not Mercadoria mercadoria) return;

                AdicionarItem(new Pedido.Item
                {
                    Mercadoria = mercadoria,
                    NomeMercadoriaAgrupamento = mercadoria.NomeMercadoria,
                    Quantidade = 1,
                    Preco = mercadoria.Preco
                }, false);
            }
        }
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CarregarInformacoes();
        }
        private void dgCategorias_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Other methods call this with null arguments, so it depends only on the current
                // category selection and never on the event data.
                if (dgCategorias.SelectedItem is not CategoriaMin cat) return;

                var mercadorias = new List<Mercadoria>();

                // Favourites are drawn from every category; any other entry filters by an exact
                // category code match.
                if (cat.CodigoCategoria.Equals(-1)) //-1 = Favoritos
                {
                    mercadorias = Mercadorias.Where(m => m.Favorita)
                        .OrderBy(m => m.CodigoMercadoria)
                        .ThenBy(m => m.TamanhoPadrao.Indice).ToList();
                }
                else
                {
                    mercadorias = Mercadorias.Where(m => m.Categoria.CodigoCategoria.Equals(cat.CodigoCategoria))
                        .OrderBy(m => m.CodigoMercadoria)
                        .ThenBy(m => m.TamanhoPadrao.Indice).ToList();
                }

                // This re-sort replaces the code ordering. Because LINQ ordering is stable, the
                // earlier order only remains among products tied on both keys.
                if (Configuracao.isUtilizarCodigoPesquisa)
                {
                    mercadorias = mercadorias.OrderBy(m => m.CodigoPesquisaInt).ThenBy(m => m.TamanhoPadrao.Indice).ToList();
                }

                //Ajusta o preço para o acrescimo automatico caso a mercadoria seja de uma categoria que acresce para entregas
                mercadorias.ForEach(m => m.Preco = Comanda.CodigoPedido.Equals(0) == true ? m.PrecoOriginal + m.Categoria.AcrescimoAutomaticoDelivery :
                                                                                         m.PrecoOriginal);

                // The price step above changes the shared Mercadoria objects, so the adjusted
                // Preco stays in effect for later adds. For example, PrecoOriginal 20 with
                // AcrescimoAutomaticoDelivery 2 gives Preco 22 in delivery mode and 20 in comanda
                // mode.
                dgMercadorias.ItemsSource = mercadorias;
                // If the box held text, clearing it raises TextChanged, which on an empty query
                // calls this handler once more. The nested call finds the box already empty, so
                // the chain stops there.
                txtPesquisa.Text = string.Empty;

                txtPesquisa.Focus();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        private void dgItens_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Toggles the mark that ExcluirItens uses. Refresh redraws the rows so the new
                // IsMarcado value appears.
                if (dgItens.SelectedItem is not Pedido.Item pedidoItem) return;

                pedidoItem.IsMarcado = !pedidoItem.IsMarcado;

                dgItens.Items.Refresh();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        private void dgMercadorias_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (dgMercadorias.SelectedItem is not Mercadoria mercadoria) return;

                // Only categories flagged for stock forecast are checked; a forecast of zero or
                // less blocks opening the item dialog.
                if (mercadoria.Categoria.isPrevisaoEstoque == true)
                {
                    var quantidadeDisponivelMercadoria = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(mercadoria.CodigoMercadoria, mercadoria.TamanhoPadrao.CodigoTamanho);
                    if (quantidadeDisponivelMercadoria <= 0)
                    {
                        Auxiliar.ExibirMensagem(@$"Esta mercadoria não possui estoque suficiente! Estoque atual: {quantidadeDisponivelMercadoria}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, default, false, true);
                        return;
                    }
                }

                txtPesquisa.Text = string.Empty;

                // Any open item dialog is closed first, so only one edits at a time.
                if (Auxiliar.IsAbertoWindow<PedidoItemWindow>()) Functions.Functions.ObterWindow<PedidoItemWindow>().Close();

                // The dialog receives a blank item and Comanda. The last-but-one argument is 1 in
                // comanda mode and 2 in delivery mode.
                new PedidoItemWindow(new Pedido.Item(), Comanda, mercadoria, false, Comanda.CodigoPedido > 0 ? 1 : 2, false).ShowDialog();

                txtPesquisa.Focus();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        private void btnAdicionarItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgMercadorias.SelectedItem is not Mercadoria mercadoria) return;

                if (mercadoria.Categoria.isPrevisaoEstoque == true)
                {
                    var quantidadeDisponivelMercadoria = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(mercadoria.CodigoMercadoria, mercadoria.TamanhoPadrao.CodigoTamanho);
                    if (quantidadeDisponivelMercadoria <= 0)
                    {
                        Auxiliar.ExibirMensagem(@$"Esta mercadoria não possui estoque suficiente! Estoque atual: {quantidadeDisponivelMercadoria}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, default, false, true);
                        return;
                    }
                }

                // Stock was already checked above, so false is passed to avoid asking the database
                // a second time when the item forms a new line.
                AdicionarItem(new Pedido.Item
                {
                    Mercadoria = mercadoria,
                    NomeMercadoriaAgrupamento = mercadoria.NomeMercadoria,
                    Quantidade = 1,
                    Preco = mercadoria.Preco
                }, false);

                txtPesquisa.Focus();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        private void btnInformacoesItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Pedido.Item item)
                    return;

                //Caso a a janela esteja aberta, realiza o fechamento para reabri-la
                if (Auxiliar.IsAbertoWindow<PedidoItemWindow>()) Functions.Functions.ObterWindow<PedidoItemWindow>().Close();

                // The catalogue entry is matched on both product code and size. If no catalogue
                // entry matches, the method returns without opening anything.
                var mercadoria = Mercadorias.FirstOrDefault(m => m.CodigoMercadoria.Equals(item.Mercadoria.CodigoMercadoria) &&
                                                         m.TamanhoPadrao.CodigoTamanho.Equals(item.Mercadoria.TamanhoPadrao.CodigoTamanho));

                if (mercadoria is null) return;

                // The true argument opens the dialog on the existing item, paired with the Comanda
                // or the Delivery according to the current mode.
                new PedidoItemWindow(item, Comanda.CodigoPedido > 0 ? Comanda : Delivery, mercadoria, true, Comanda.CodigoPedido > 0 ? 1 : 2, false).ShowDialog();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        private void txtPesquisa_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The query is trimmed, has accents removed and is lowercased before matching; for
            // example, " Suco " becomes "suco".
            var pesquisa = Auxiliar.RemoverAcentos(txtPesquisa.Text.Trim()).ToLower();

            if (string.IsNullOrWhiteSpace(pesquisa))
            {
                // An empty query restores the listing of the selected category instead of showing
                // every product.
                dgCategorias_MouseUp(null, null);

                return;
            }

            var mercadorias = new List<Mercadoria>();

            // Names are compared after the same normalisation as the query, but CodigoPesquisa is
            // compared as stored, without normalisation.
            if (Configuracao.isUtilizarCodigoPesquisa)
            {
                mercadorias = Mercadorias.Where(m => Auxiliar.RemoverAcentos(m.NomeMercadoria).ToLower().Contains(pesquisa) == true ||
                                                     m.CodigoPesquisa.Contains(pesquisa) == true).ToList();
            }
            else
            {
                // This matches any product whose numeric code contains the typed digits; for
                // example, "12" finds 12, 112 and 120.
                mercadorias = Mercadorias.Where(m => Auxiliar.RemoverAcentos(m.NomeMercadoria).ToLower().Contains(pesquisa) == true ||
                                                     m.CodigoMercadoria.ToString().Contains(pesquisa) == true).ToList();
            }

            mercadorias = mercadorias.OrderBy(m => m.CodigoMercadoria)
                                     .ThenBy(m => m.TamanhoPadrao.Indice).ToList(); //Ordenar por Grau

            if (Configuracao.isUtilizarCodigoPesquisa)
            {
                mercadorias = mercadorias.OrderBy(m => m.CodigoPesquisaInt).ThenBy(m => m.TamanhoPadrao.Indice).ToList();
            }

            dgMercadorias.ItemsSource = mercadorias;
            dgMercadorias.Items.Refresh();

            // Pre-selecting the first result gives F2, the add button and the arrow keys a target
            // straight after typing.
            if (dgMercadorias.Items.Count > 0) dgMercadorias.SelectedIndex = 0; //Caso a pesquisa retorne ao menos uma mercadoria, seleciona a 1ª
        }
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // The prompt appears only when items remain and nothing was saved; answering no
            // cancels the close. Both save paths that empty the grid or set IsGravarPedido skip
            // it.
            if (!dgItens.Items.Count.Equals(0) &&
                !IsGravarPedido &&
                !Auxiliar.ExibirMensagem("Há itens não enviados para o pedido. Confirma fechar a tela?",
                Title,
                MessageBoxTipo.YesNo,
                MessageBoxImagem.Interrogacao))
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// As a preview handler this runs before the focused control, so the arrow keys move
        /// through the product grid even while the search box has focus.
        /// </summary>
        private void MetroWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (dgMercadorias.Items.Count > 0)
                {
                    if (e.Key == Key.Up)
                    {
                        // Pressing Up on the first row returns focus to the search box instead of
                        // moving the selection.
                        if (dgMercadorias.SelectedIndex > 0) dgMercadorias.SelectedIndex--;
                        else txtPesquisa.Focus();
                    }
                    if (e.Key == Key.Down)
                    {
                        dgMercadorias.SelectedIndex++;
                    }

                    // A layout pass runs before ScrollIntoView, and the check below skips
                    // scrolling when no row is selected.
                    dgMercadorias.UpdateLayout();
                    if (dgMercadorias.Items.Count > 0 && dgMercadorias.SelectedIndex >= 0)
                        dgMercadorias.ScrollIntoView(dgMercadorias.Items[dgMercadorias.SelectedIndex]);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        #endregion MetroWindow Events

        #region Métodos

        /// <summary>
        /// Runs once on Loaded. When the front-cashier window is open, it is dimmed to 0.5 opacity
        /// while this window is used.
        /// </summary>
        private void CarregarInformacoes()
        {
            try
            {
                if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>()) Functions.Functions.ObterWindow<FrenteCaixaWindow>().Opacity = 0.5;

                if (Configuracao.isUtilizarCodigoPesquisa)
                {
                    // When search codes are enabled, the first product column is rebound from the
                    // default code to CodigoPesquisa, matching what the search filters on.
                    DataGridTextColumn codigoColumn = (DataGridTextColumn)dgMercadorias.Columns[0];
                    codigoColumn.Binding = new System.Windows.Data.Binding("CodigoPesquisa");
                    dgMercadorias.Columns[0] = codigoColumn;
                }

                if (Comanda.CodigoPedido != 0)
                {
                    // The label gains a mode suffix, such as " (Comanda 15)", and the whole label
                    // is upper-cased afterwards.
                    lblDescricaoItensPedido.Content += $" (Comanda {Comanda.CodigoPedido})";
                }
                else if (Delivery.CodigoPedido == 0)
                {
                    lblDescricaoItensPedido.Content += " (Novo Delivery)";
                }
                else
                {
                    lblDescricaoItensPedido.Content += $" (Delivery {Delivery.CodigoPedido})";
                }

                lblDescricaoItensPedido.Content = lblDescricaoItensPedido.Content.ToString().ToUpper();

                dgCategorias.ItemsSource = Categorias;

                if (Categorias.Count > 0)
                {
                    dgCategorias.SelectedIndex = 0;
                    // Setting SelectedIndex raises no MouseUp, so the handler is called directly
                    // to fill the product grid for the first category.
                    dgCategorias_MouseUp(null, null);
                }

                txtPesquisa.Focus();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        /// <summary>
        /// The mode is decided by Comanda.CodigoPedido alone; a zero always means delivery, whether
        /// that delivery is new or existing.
        /// </summary>
        private void EnviarPedido()
        {
            if (Comanda.CodigoPedido != 0)
            {
                GravarComanda();
            }
            else
            {
                GravarDelivery();
            }
        }

        #region Métodos - Ações

        private void MarcarTodosItens()
        {
            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem("O pedido não possui itens para serem marcados.", Title,
                                        MessageBoxTipo.OK, MessageBoxImagem.Atencao, tempo: 0);
                return;
            }

            //Para conseguir alterar os itens dentro da datagrid é preciso criar uma nova lista a partir dos seus itens
            //Caso contrário, dará um erro de Collection was modified; enumeration operation may not execute.
            var itens = dgItens.Items.Cast<Pedido.Item>().ToList();
            // The loop runs over the copied list, and the items it changes are the same objects
            // held by the grid.
            foreach (var item in itens) item.IsMarcado = true;

            dgItens.Items.Refresh();

            txtPesquisa.Focus();
        }
        private void DesmarcarTodosItens()
        {
            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem("O pedido não possui itens para serem desmarcados.", Title,
                                        MessageBoxTipo.OK, MessageBoxImagem.Atencao, tempo: 0);
                return;
            }

            var itens = dgItens.Items.Cast<Pedido.Item>().ToList();
            foreach (var item in itens) item.IsMarcado = false;

            dgItens.Items.Refresh();

            txtPesquisa.Focus();
        }
        /// <summary>
        /// Checks run in order: the list is not empty, at least one item is marked, and the
        /// operator confirms. Any failed check leaves the list unchanged.
        /// </summary>
        private void ExcluirItens()
        {
            if (dgItens.Items.Count.Equals(0))
            {
                Auxiliar.ExibirMensagem("O pedido não possui itens para serem excluídos.", Title,
                                        MessageBoxTipo.OK, MessageBoxImagem.Atencao, tempo: 0);
                return;
            }

            var itensMarcados = dgItens.Items.Cast<Pedido.Item>().Where(i => i.IsMarcado).ToList();
            if (itensMarcados.Count.Equals(0))
            {
                Auxiliar.ExibirMensagem("O pedido não possui itens marcados para serem excluídos.", Title,
                                        MessageBoxTipo.OK, MessageBoxImagem.Atencao, tempo: 0);
                return;
            }

            if (!Auxiliar.ExibirMensagem("Confirma excluir os itens marcados do pedido?", Title,
                                         MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
            {
                return;
            }

            //Remove da lista os itens que estão marcados
            var itens = dgItens.Items.Cast<Pedido.Item>().Where(i => i.IsMarcado.Equals(false)).ToList();
            // The grid is rebuilt from the unmarked items, so the survivors keep their relative
            // order.
            dgItens.Items.Clear();

            //Realiza a inserção dos itens restantes na datagrid
            foreach (var i in itens) dgItens.Items.Add(i);

            // Totals are recomputed because the removed lines no longer count.
            AtualizarValores();

            txtPesquisa.Focus();
        }

        #endregion Métodos - Ações

        #region Métodos - Inserção Item

        /// <summary>
        /// A comanda counts as new when the database has no record for its number, or when the
        /// record has no items. That same test is passed to GravarItensComanda as its new-comanda
        /// flag.
        /// </summary>
        private void GravarComanda()
        {
            //Verifica se alguma mercadoria foi selecionada
            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem("Nenhuma mercadoria foi adicionada para inserção na comanda.",
                                        Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            //Caso a comanda seja vazia, solicito o nome do cliente
            var comanda = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, Comanda.CodigoPedido);
            var itensComanda = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, Comanda.CodigoPedido);

            if (comanda.CodigoPedido == 0 || itensComanda.Count == 0)
            {
                // Example: with the counter setting on, the new-comandas setting off,
                // MaiorComandaCadastrada 50 and comanda 51, the name is mandatory; comanda 40
                // falls to the optional prompt instead.
                if (Configuracao.isUtilizarBalcao &&
                    Comanda.CodigoPedido > MaiorComandaCadastrada &&
                    !Configuracao.isUtilizarNovasComandas)
                {
                    // The loop repeats only while a confirmed answer is exactly empty. A
                    // whitespace answer ends it untrimmed, and cancelling aborts the whole save.
                    string nomeCliente = string.Empty;

                    //Exibe uma mensagem para digitar o nome do cliente e apenas finaliza a função caso a mensagem solicite e o operador decida atualizar os itens do pedido
                    while (nomeCliente.Equals(string.Empty))
                    {
                        (bool houveConfirmacao, string mensagem) = Functions.Functions.ExibirInput("Digite o nome do cliente responsável pela comanda: (obrigatório)", Title);

                        if (houveConfirmacao)
                        {
                            nomeCliente = mensagem;
                        }
                        else
                        {
                            return; //Operador cancelou a operação
                        }
                    }

                    Comanda.NomeCliente = nomeCliente;
                }
                else if (Configuracao.isSolicitarNomeClienteComanda)
                {
                    (bool houveConfirmacao, string mensagem) = Functions.Functions.ExibirInput("Digite o nome do cliente responsável pela comanda: (opcional)", Title);

                    // In the optional prompt, a cancel leaves NomeCliente unchanged and the save
                    // continues.
                    if (houveConfirmacao) Comanda.NomeCliente = mensagem.Trim();
                }

                // The timestamp and user are set only for a new comanda; an existing comanda keeps
                // its stored values.
                Comanda.DataHoraPedido = DateTime.Now;
                Comanda.Usuario.CodigoUsuario = Usuario.CodigoUsuario;
            }

            // Select is deferred, so the stamping runs while GravarItensComanda enumerates the
            // sequence. Items that already carry a DataHoraItem keep it.
            var itens = dgItens.Items.Cast<Pedido.Item>().Select(i =>
            {
                if (i.DataHoraItem == DateTime.MinValue) i.DataHoraItem = DateTime.Now;
                i.Usuario.CodigoUsuario = Usuario.CodigoUsuario;
                i.Usuario.NomeUsuario = Usuario.NomeUsuario;
                return i;
            });

            PedidosDAO.GravarItensComanda(Comanda, itens, (comanda.CodigoPedido == 0 || itensComanda.Count == 0), Usuario.CodigoUsuario);
            // Emptying the grid keeps the Closing prompt from firing, and IsGravarPedido lets the
            // send handlers close with true.
            dgItens.Items.Clear();

            IsGravarPedido = true;
        }

        private void GravarDelivery()
        {
            //Verifica se alguma mercadoria foi selecionada
            if (dgItens.Items.Count == 0)
            {
                Auxiliar.ExibirMensagem("Nenhuma mercadoria foi adicionada para inserção no delivery.",
                                        Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            //Realiza a Inserção
            if (Delivery.CodigoPedido > 0)
            {
                ConcluirGravarDelivery();

                Log.Information("Delivery Atualizado \n {@Delivery}", Delivery);
            }
            else
            {
                // The dialog receives a fresh Pedido and the sum of the line subtotals. The
                // branches below then read the Delivery property, and the save stops unless the
                // dialog returned true.
                var deliveryWindow = new DeliveryWindow(new Pedido(), dgItens.Items.Cast<Pedido.Item>().ToList().Sum(i => i.Subtotal));
                deliveryWindow.ShowDialog();
                if (deliveryWindow.DialogResult is not true) return;

                // A pickup order without the delivery-discount setting is written item by item
                // through GravarComandaItem under the delivery's code. It returns early, so change
                // recalculation and printing do not run.
                if (Delivery.isRetiradaEstabelecimento && !Configuracao.isUtilizarAbatimentoDelivery)
                {
                    Log.Information("Transformando Delivery em Comanda...");

                    foreach (Pedido.Item i in dgItens.Items)
                    {
                        i.RegistroPedido = Delivery.CodigoPedido;
                        i.Usuario.CodigoUsuario = Usuario.CodigoUsuario;

                        PedidosDAO.GravarComandaItem(i);
                        Log.Information("Comanda item inserido: {@it}", i);
                    }

                    // The grid is not cleared on this path, but IsGravarPedido still prevents the
                    // unsent-items prompt.
                    IsGravarPedido = true;

                    return;
                }

                if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                {
                    // The front-cashier window receives and displays the delivery before its items
                    // are saved.
                    Functions.Functions.ObterWindow<FrenteCaixaWindow>().Delivery = Delivery;
                    Functions.Functions.ObterWindow<FrenteCaixaWindow>().ExibirDelivery(Delivery);
                }

                ConcluirGravarDelivery();

                Log.Information("Delivery inserido: {@Delivery}", Delivery);
            }
        }

        /// <summary>
        /// Shared by new and existing deliveries. Each item is stamped with the delivery code, user
        /// and current time, and only items not yet in the database are written.
        /// </summary>
        private void ConcluirGravarDelivery()
        {
            decimal subTotalItens = 0;
            foreach (Pedido.Item i in dgItens.Items)
            {
                i.RegistroPedido = Delivery.CodigoPedido;
                i.Usuario.CodigoUsuario = Usuario.CodigoUsuario;
                i.DataHoraItem = DateTime.Now;

                //O pedido pode ser enviado novamente e os itens já inseridos não podem ser duplicados
                if (PedidosDAO.IsDeliveryItemInserido(i))
                {
                    Log.Information("Delivery Item {@it} já inserido, pulando...", i);

                    continue;
                }

                PedidosDAO.GravarDeliveryItem(i);

                // Only newly written items are added, so sending the same list again does not add
                // the same amounts to ValorTotal twice.
                subTotalItens += i.Subtotal;

                Log.Information("Delivery Item gravado: \n {@it}", i);
            }

            // Only payment code 1 goes through change recalculation; every other code sets both
            // change fields to zero.
            if (Delivery.FormaPagamento.CodigoFormaPagamento == 1)
                RecalcularTroco(subTotalItens);
            else
            {
                Delivery.Troco = 0;
                Delivery.ValorTroco = 0;
            }

            // Persists the two change fields whichever branch ran; RecalcularTroco may already
            // have written ValorTroco once.
            PedidosDAO.AtualizarTroco(Delivery.CodigoPedido, Delivery.ValorTroco, Delivery.Troco);

            //Impressão conferência de delivery
            if (Configuracao.ImprimirConferenciaDeliveryAutomaticamente)
            {
                // IsImpressaoVellaVik is set to true only when the delivery has no discount.
                ParametrosImpressaoConferencia paramImp = new()
                {
                    Tipo = "DELIVERY",
                    CodigoPedido = Delivery.CodigoPedido,
                    ValorDesconto = Delivery.ValorDesconto,
                    NomeUsuario = Usuario.NomeUsuario,
                    IsImpressaoVellaVik = !(Delivery.ValorDesconto > 0)
                };

                // Starting with a non-blank value makes the loop print at least once. The call
                // sets operacao to error text, or to blank on success, and the loop ends on
                // success or when the operator declines a retry.
                var operacao = ".";
                var exibirMsgErro = true;

                while (!string.IsNullOrWhiteSpace(operacao) & exibirMsgErro)
                {
                    Impressao.GerarImpressaoConferencia(paramImp, out operacao);

                    if (!string.IsNullOrWhiteSpace(operacao))
                        exibirMsgErro = Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência novamente?" +
                                                                $"\nDescrição do Erro: {operacao}", "Impressão de Conferência", MessageBoxTipo.YesNo,
                                                                MessageBoxImagem.Interrogacao);
                }

                // Runs after the conference loop whether or not that printing succeeded, but only
                // when automatic conference printing is enabled.
                Impressao.RealizarImpressoesPedidos(2, Delivery.CodigoPedido);
            }

            IsGravarPedido = true;
        }

        /// <summary>
        /// Public entry point for adding a line. Example: adding plain soda 600ml twice yields one
        /// line of quantity 2, while a line with an observation, complement or sub-product always
        /// gets its own row.
        /// </summary>
        public void AdicionarItem(Pedido.Item item, bool isVerificarEstoque = true)
        {
            var itemAgrupado = dgItens.Items.Cast<Pedido.Item>()
                                  .ToList()
                                  .FirstOrDefault(i => i.Observacoes.Count.Equals(0) &&
                                                       i.Complementos.Count.Equals(0) &&
                                                       i.Mercadorias.Count.Equals(0) &&
                                                       string.IsNullOrWhiteSpace(i.Observacao) &&
                                                       i.Mercadoria.CodigoMercadoria.Equals(item.Mercadoria.CodigoMercadoria) &&
                                                       i.Mercadoria.TamanhoPadrao.CodigoTamanho.Equals(item.Mercadoria.TamanhoPadrao.CodigoTamanho) &&

                                                       item.Observacoes.Count.Equals(0) &&
                                                       item.Complementos.Count.Equals(0) &&
                                                       item.Mercadorias.Count.Equals(0) &&
                                                       string.IsNullOrWhiteSpace(item.Observacao));

            // When nothing qualifies, itemAgrupado is null and IndexOf returns -1, which selects
            // the new-line branch.
            int indexItemAgrupado = dgItens.Items.IndexOf(itemAgrupado);

            if (indexItemAgrupado == -1)
            {
                // The isVerificarEstoque flag only applies here, to new lines.
                if (item.Mercadoria.Categoria.isPrevisaoEstoque == true & isVerificarEstoque == true)
                {
                    var quantidadeMercadoria = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(item.Mercadoria.CodigoMercadoria, item.Mercadoria.TamanhoPadrao.CodigoTamanho);
                    if (quantidadeMercadoria <= 0)
                    {
                        Auxiliar.ExibirMensagem(@$"Esta mercadoria não possui estoque suficiente! Estoque atual: {quantidadeMercadoria}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, default, false, true);
                        return;
                    }
                }
                dgItens.Items.Add(item);
            }
            else //Caso já exista, apenas adiciona mais quantidade a mercadoria no pedido
            {
                // A merge is checked against the combined quantity: an existing 2 plus 1 gives 3,
                // which is rejected if the forecast stock is 2.
                var quantidade = (dgItens.Items[indexItemAgrupado] as Pedido.Item).Quantidade + item.Quantidade;
                if (item.Mercadoria.Categoria.isPrevisaoEstoque == true)
                {
                    var quantidadeMercadoria = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(item.Mercadoria.CodigoMercadoria, item.Mercadoria.TamanhoPadrao.CodigoTamanho);
                    if (quantidadeMercadoria <= 0 || quantidadeMercadoria < quantidade)
                    {
                        Auxiliar.ExibirMensagem(@$"Esta mercadoria não possui estoque suficiente! Estoque atual: {quantidadeMercadoria}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, default, false, true);
                        return;
                    }
                }

                (dgItens.Items[indexItemAgrupado] as Pedido.Item).Quantidade += item.Quantidade;
                // Refresh is needed because the quantity is changed on an object already in the
                // grid.
                dgItens.Items.Refresh();
            }

            AtualizarValores();
        }

        /// <summary>
        /// The item count sums quantities rather than lines, so lines of 2 and 3 show "Itens: 5".
        /// The total is the sum of subtotals formatted as Brazilian currency, for example "R$
        /// 12,50".
        /// </summary>
        private void AtualizarValores()
        {
            var itens = dgItens.Items.Cast<Pedido.Item>().ToList();

            lblItensPedido.Content = $"Itens: {itens.Sum(i => i.Quantidade)}";
            lblValorTotalPedido.Content = "Total: " +
                                          itens.Sum(i => i.Subtotal).ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        /// <summary>
        /// Troco is the amount tendered and ValorTroco the change. Example: Troco 100 with
        /// ValorTotal 60 plus 20 gives 80; a stored ValorTroco of 40 differs from 20, so it becomes
        /// 20. Nothing is recalculated when Troco is zero or the change already matches.
        /// </summary>
        private void RecalcularTroco(decimal subTotalItens)
        {
            try
            {
                Delivery.ValorTotal += subTotalItens;

                //só recalcula troco caso dê diferença entre o antigo e o atual.
                if (Delivery.ValorTroco != (Delivery.Troco - Delivery.ValorTotal) &&
                    Delivery.Troco != 0)
                {
                    //o valor do troco com o novo total é maior do que o troco antigo
                    if (Delivery.Troco >= Delivery.ValorTotal)
                    {
                        Delivery.ValorTroco = Delivery.Troco - Delivery.ValorTotal;

                        PedidosDAO.AtualizarTroco(Delivery.CodigoPedido, Delivery.ValorTroco);
                    }
                    //o valor do troco com o novo total é menor do que o troco antigo
                    else
                    {
                        // The DeliveryWindow is built only to call CalcularTroco with the new
                        // total; it is not shown here.
                        var dw = new DeliveryWindow(Delivery, Delivery.ValorTotal);
                        string mensagem = "Favor informar o valor do troco ser calculado: ";
                        var novoTroco = dw.CalcularTroco(Delivery.ValorTotal, mensagem);
                        // The operator gets the first prompt plus up to five retries while the
                        // entered amount is zero or negative.
                        for (int i = 1; novoTroco <= 0 && i <= 5; i++)
                        {
                            mensagem = "Valor insuficiente, favor informar um novo valor: ";
                            novoTroco = dw.CalcularTroco(Delivery.ValorTotal, mensagem);
                        }
                        // This exception is caught by the handler below and reported through
                        // RecuperarErro. The caller then continues, with ValorTotal already
                        // increased.
                        if (novoTroco <= 0 && novoTroco < Delivery.ValorTotal)
                        {
                            throw new Exception("Erro ao incluir Item. Tente novamente");
                        }

                        Delivery.Troco = novoTroco;
                        // The new tendered amount replaces Troco, and the change is recomputed
                        // against the updated total.
                        Delivery.ValorTroco = Delivery.Troco - Delivery.ValorTotal;
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        #endregion Métodos - Inserção Item

        #endregion Métodos
    }
}
