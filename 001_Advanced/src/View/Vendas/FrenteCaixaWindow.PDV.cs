/*
 * Runs the point-of-sale mode of the checkout window. A typed or scanned code is resolved to a
 * product and priced from the selected price table. The product is then checked against forecast
 * stock and added to the item grid, or only displayed when price-check mode is on. The current
 * product (MercadoriaPDV), the grid's item list, the quantity text box and the visibility of
 * lblPesquisaPreco are shared by every step. Each action ends by updating the status label and,
 * where items change, the totals. Finalizing checks permission, opens the finalization dialog and
 * clears the sale only when that dialog is accepted.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Diagnostics;
using System.Windows.Media;
using static Advanced.Domain.Entities.Enums.Vendas.TipoFinalizacao;
using static Advanced.Domain.Entities.Vendas.Pedido;

namespace Advanced.View.Vendas
{
    public partial class FrenteCaixaWindow : Window
    {
        /// <summary>
        /// Resolves the code in txtPDVCodigoMercadoria to a product and either appends it to the
        /// grid or shows its price. Every rejection writes an error status and clears the code
        /// field.
        /// </summary>
        private void GravarMercadoriaPDV()
        {
            // Apostrophes are stripped only for this emptiness test, so a field holding nothing
            // but quotes is cleared; the lookups below still receive the raw text.
            if(string.IsNullOrWhiteSpace(txtPDVCodigoMercadoria.Text.Replace("'", string.Empty)))
            {
                txtPDVCodigoMercadoria.Text = string.Empty;
                return;
            }

            // A CodigoMercadoria of 0 is how "not found" is detected. The search-code lookup is
            // tried only after the main lookup fails and only when the configuration enables it.
            MercadoriaPDV = MercadoriasDAO.RecuperarPDV(txtPDVCodigoMercadoria.Text);
            if (MercadoriaPDV.CodigoMercadoria == 0 && Parametros.Configuracao.isUtilizarCodigoPesquisa)
            {
                MercadoriaPDV = MercadoriasDAO.RecuperarPDVCodigoPesquisa(txtPDVCodigoMercadoria.Text);
            }

            if(MercadoriaPDV.CodigoMercadoria == 0)
            {
                AtualizarStatusPDV(new Item(), true, "MERCADORIA INVÁLIDA");
                txtPDVCodigoMercadoria.Text = string.Empty;
                return;
            }

            // The price table is found by the combo's displayed name. The promotion lookup's price
            // replaces the product's own price, so a zero from it rejects the product.
            var precoPromocionalPDV = TabelasPrecoDAO.RecuperarMercadoriaComPromocao
                                    (TabelasPrecoDAO.RecuperarMin(cboTabelaPreco.SelectedItem.ToString()).CodigoTabelaPreco,
                                    MercadoriaPDV.CodigoMercadoria, string.Empty);
            MercadoriaPDV.Preco = precoPromocionalPDV.Preco;

            if (MercadoriaPDV.Preco == 0)
            {
                AtualizarStatusPDV(new Item(), true, "PREÇO DA MERCADORIA INVÁLIDO");
                txtPDVCodigoMercadoria.Text = string.Empty;
                return;
            }

            // A hidden lblPesquisaPreco means normal sale mode; a visible one means price-check
            // mode, where nothing is added to the grid.
            if(lblPesquisaPreco.Visibility == Visibility.Hidden)
            {
                // This first check compares forecast stock with the typed quantity alone.
                if(MercadoriaPDV.Categoria.isPrevisaoEstoque)
                {
                    decimal estoquePrevisao = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(MercadoriaPDV.CodigoMercadoria);
                    if (estoquePrevisao <= 0 || estoquePrevisao < Auxiliar.IsDecimal(txtPDVQuantidade.Text))
                    {
                        AtualizarStatusPDV(new Item(), true, $"ESTOQUE INSUFICIENTE ({estoquePrevisao})");
                        txtPDVCodigoMercadoria.Text = string.Empty;
                        return;
                    }
                }

                // This second check also counts units of the same product already in the grid. For
                // example, 3 in the grid plus 2 typed needs a forecast of at least 5.
                decimal qtdSomar = dgPDVItens.Items.Cast<Item>().ToList().Where(i => i.Mercadoria.CodigoMercadoria == MercadoriaPDV.CodigoMercadoria)
                    .Sum(i => i.Quantidade) + Auxiliar.IsDecimal(txtPDVQuantidade.Text);

                if (MercadoriaPDV.Categoria.isPrevisaoEstoque)
                {
                    decimal estoquePrevisao = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(MercadoriaPDV.CodigoMercadoria);
                    if (estoquePrevisao <= 0 || estoquePrevisao < qtdSomar)
                    {
                        AtualizarStatusPDV(new Item(), true, $"ESTOQUE INSUFICIENTE ({estoquePrevisao})");
                        txtPDVCodigoMercadoria.Text = string.Empty;
                        return;
                    }
                }

                var lst = dgPDVItens.Items.Cast<Item>().ToList();

                // The item number is one above the highest in the grid, so the first item of an
                // empty grid gets 1.
                Item itemLista = new Item
                {
                    CodigoItem = lst.Select(i => i.CodigoItem).DefaultIfEmpty(0).Max() + 1,
                    Mercadoria = MercadoriaPDV,
                    NomeMercadoriaAgrupamento = MercadoriaPDV.NomeMercadoria,
                    Quantidade = Auxiliar.IsDecimal(txtPDVQuantidade.Text),
                    Preco = MercadoriaPDV.Preco,
                    Usuario = Parametros.Usuario,
                };

                lst.Add(itemLista);

                // A new list sorted with the newest item first replaces the grid source.
                dgPDVItens.ItemsSource = lst.OrderByDescending(i => i.CodigoItem).ToList();
                dgPDVItens.Items.Refresh();

                // The status must be written before LimparValoresPDV resets the quantity to "1",
                // because the status text reads the quantity box.
                AtualizarStatusPDV(itemLista, false);
                LimparValoresPDV();
                AtualizarTotalPDV();
            }
            else
            {
                // Price-check mode shows the name and the pt-BR formatted price without adding
                // anything. The mode stays on until it is toggled again.
                AtualizarStatusPDV(new Item(), false, $"{MercadoriaPDV.NomeMercadoria.ToUpper()} - {MercadoriaPDV.Preco.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"))}");
                LimparValoresPDV();
            }
        }

        /// <summary>
        /// Writes the status line and colours it: red with a message box for errors, yellow
        /// otherwise.
        /// </summary>
        private void AtualizarStatusPDV(Item item, bool isErro, string mensagem = "")
        {
            // An explicit message wins; without one, the item is described, or idle text is shown
            // for an item whose product code is 0.
            if (!string.IsNullOrWhiteSpace(mensagem))
            {
                lblPDVStatus.Content = mensagem;
            }
            else
            {
                if (item.Mercadoria.CodigoMercadoria == 0)
                {
                    lblPDVStatus.Content = "AGUARDANDO PRÓXIMA VENDA";
                }
                else
                {
                    // The quantity comes from the text box, not from item.Quantidade. For example,
                    // a text of 2 and a price of 3.50 gives "... 2 X R$ 3,50 = R$ 7,00".
                    lblPDVStatus.Content = $"{item.Mercadoria.CodigoMercadoria.ToString()} - {item.NomeMercadoriaAgrupamento.ToUpper()} - {txtPDVQuantidade.Text} X " +
                    $"{item.Preco.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"))} = {(item.Preco * Auxiliar.IsDecimal(txtPDVQuantidade.Text)).ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"))}";
                }
            }

            if (isErro)
            {
                lblPDVStatus.Foreground = (SolidColorBrush)this.FindResource("CorVermelha");
                Auxiliar.ExibirMensagem(mensagem, Title);
            }
            else
            {
                lblPDVStatus.Foreground = Functions.Functions.DefinirHexColor("#FFD103");
            }
        }

        /// <summary>
        /// Prepares for the next entry: drops the current product, sets the quantity to 1 and
        /// returns focus to the code field.
        /// </summary>
        private void LimparValoresPDV()
        {
            MercadoriaPDV = new Mercadoria();
            txtPDVCodigoMercadoria.Text = string.Empty;
            txtPDVQuantidade.Text = "1";
            txtPDVCodigoMercadoria.Focus();
        }

        private void AtualizarTotalPDV()
        {
            var lst = dgPDVItens.Items.Cast<Item>().ToList();

            // The monetary total is the first value returned by PromocoesDAO.ObterValoresItens
            // over all items, not a plain sum of the item prices.
            var valores = PromocoesDAO.ObterValoresItens(lst);
            lblPDVQtdTotalItens.Content = lst.Sum(q => q.Quantidade).ToString("N3");
            lblPDVTotal.Content = valores.Item1.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR")) ?? string.Empty;
        }

        /// <summary>
        /// Lets the operator pick an item in a search dialog and removes it from the grid. An empty
        /// grid only produces an error status.
        /// </summary>
        private void CancelarItemPDV()
        {
            var lst = dgPDVItens.Items.Cast<Item>().ToList();
            if (lst.Count > 0)
            {
                var wndPesquisa = new PesquisaWindow(typeof(Item), "Itens", lst, false, false, false);
                wndPesquisa.ShowDialog();
                if (!(string.IsNullOrWhiteSpace(wndPesquisa.RegistroSelecionado)))
                {
                    Item item = new Item();
                    foreach (Item i in lst)
                    {
                        // The selected record is parsed as an int and matched against CodigoItem.
                        // If nothing matches, a fresh Item is passed to Remove.
                        if (i.CodigoItem == Auxiliar.IsInt(wndPesquisa.RegistroSelecionado))
                        {
                            item = i;
                        }
                    }
                    lst.Remove(item);

                    // The remaining list keeps its newest-first order, so it is reassigned without
                    // sorting again.
                    dgPDVItens.ItemsSource = lst;
                    dgPDVItens.Items.Refresh();

                    AtualizarTotalPDV();
                    txtPDVCodigoMercadoria.Focus();
                }
                else
                {
                    return;
                }
            }
            else
            {
                AtualizarStatusPDV(new Item(), true, "NENHUM ITEM ADICIONADO");
            }
        }

        /// <summary>
        /// Clears the code, the quantity, the grid and the totals after a finalized sale, and shows
        /// the idle status.
        /// </summary>
        private void LimparVendaFinalizacaoPDV()
        {
            LimparValoresPDV();

            dgPDVItens.ItemsSource = null;
            dgPDVItens.Items.Refresh();

            AtualizarTotalPDV();
            AtualizarStatusPDV(new Item(), false);
        }

        private void FinalizarVendaPDV()
        {
            if(dgPDVItens.Items.Count == 0)
            {
                AtualizarStatusPDV(new Item(), true, "ADICIONE ITENS PARA FINALIZAR A VENDA");
                return;
            }
            else
            {
                // A missing permission entry is replaced by a new PermissaoMenu, so the check
                // below never dereferences null.
                var permissaoFinalizarVendaFrenteCaixa = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Finalizar Vendas no Frente de Caixa") ?? new PermissaoMenu();
                if (!permissaoFinalizarVendaFrenteCaixa.isVisualizar)
                {
                    string mensagemPermissao = "Você não possui permissão para finalizar vendas.";
                    var usuarios = UsuariosDAO.ListarComPermissao("NomeMenu = 'Finalizar Vendas no Frente de Caixa' AND NomeModulo='Especiais' AND isVisualizar = 1");
                    // Another user who holds the permission can authorize by logging in. A result
                    // of 0 means nobody was chosen, and the sale is not finalized.
                    if (Functions.Functions.ExibirPermissaoLogin(mensagemPermissao, [.. usuarios]) == 0)
                    {
                        Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title);
                        return;
                    }
                }
            }

            // Any finalization window already open is closed first, so only one exists at a time.
            if (Auxiliar.IsAbertoWindow<PedidoFinalizacaoWindow>())
            {
                Functions.Functions.ObterWindow<PedidoFinalizacaoWindow>().Close();
            }

            // The dialog receives the current grid items and RecebimentoPDV. The grid and the
            // totals are refreshed after it closes whatever the outcome, but only an accepted
            // dialog clears the sale.
            Window Finalizar = new PedidoFinalizacaoWindow(_client, new Pedido(), dgPDVItens.Items.Cast<Item>().ToList(), RecebimentoPDV, false);

            Finalizar.ShowDialog();
            dgPDVItens.Items.Refresh();
            AtualizarTotalPDV();

            if (Finalizar.DialogResult == true)
            {
                LimparVendaFinalizacaoPDV();
            }
        }

        /// <summary>
        /// Asks for a new quantity. A cancelled dialog changes nothing, and a value of zero or less
        /// is rejected with an error status.
        /// </summary>
        private void SelecionarQuantidadePDV()
        {
            var formEntrada = Functions.Functions.ExibirInput("Digite a quantidade:", "Selecionar Quantidade", false, txtPDVQuantidade.Text);

            if (!formEntrada.Item1)
            {
                return;
            }
            else
            {
                if (Auxiliar.IsDecimal(formEntrada.Item2) <= 0)
                {
                    AtualizarStatusPDV(new Item(), true, "QUANTIDADE INVÁLIDA");
                    return;
                }
            }

            // The box is written back with the parsed decimal, not with the raw text that was
            // typed.
            txtPDVQuantidade.Text = Auxiliar.IsDecimal(formEntrada.Item2).ToString();
            txtPDVCodigoMercadoria.Focus();
        }

        /// <summary>
        /// Lists the products of the selected price table that have a positive price. A pick only
        /// fills the code field; adding the item is left to GravarMercadoriaPDV.
        /// </summary>
        private void PesquisarMercadoriasPDV()
        {
            var tabela = TabelasPrecoDAO.RecuperarMin(cboTabelaPreco.SelectedItem.ToString()).CodigoTabelaPreco;
            var mercadorias = MercadoriasDAO.ListarPorTabelaPreco(tabela, false).Where(m => m.Preco > 0);
            var wndPesquisa = new PesquisaWindow(typeof(Mercadoria), "Mercadorias por Preço", mercadorias, false, false, true);
            wndPesquisa.ShowDialog();
            if (!(string.IsNullOrWhiteSpace(wndPesquisa.RegistroSelecionado)))
            {
                txtPDVCodigoMercadoria.Text = wndPesquisa.RegistroSelecionado;
            }
            txtPDVCodigoMercadoria.Focus();
        }

        /// <summary>
        /// Toggles price-check mode and resets the status line to the idle text.
        /// </summary>
        private void PesquisarPrecoMercadoriaPDV()
        {
            AtualizarStatusPDV(new Item(), false);
            lblPesquisaPreco.Visibility = lblPesquisaPreco.Visibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
        }

        private void AumentarQuantidadePDV()
        {
            // The increment is skipped when the quantity is exactly 999.
            if (Auxiliar.IsDecimal(txtPDVQuantidade.Text) == 999) return;

            decimal qtd = Auxiliar.IsDecimal(txtPDVQuantidade.Text);
            qtd++;
            txtPDVQuantidade.Text = qtd.ToString();
            txtPDVCodigoMercadoria.Focus();
        }

        private void DiminuirQuantidadePDV()
        {
            // The decrement is skipped at 1 or below, so the buttons never take the quantity under
            // 1.
            if (Auxiliar.IsDecimal(txtPDVQuantidade.Text) <= 1) return;

            decimal qtd = Auxiliar.IsDecimal(txtPDVQuantidade.Text);
            qtd--;
            txtPDVQuantidade.Text = qtd.ToString();
            txtPDVCodigoMercadoria.Focus();
        }

        private void SelecionarTabelaPrecoPDV()
        {
            // Moves to the next price table and wraps to the first after the last. For example,
            // with 3 tables, index 2 goes to 0.
            int index = cboTabelaPreco.SelectedIndex + 1;

            if (index == TabelasPrecoDAO.ListarMin().Count) index = 0;

            cboTabelaPreco.SelectedIndex = index;
        }
    }
}
