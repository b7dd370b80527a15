/*
 * Adds products picked in the ticket product list to the order item grid, and summarizes grouped
 * items for display. GroupsToTotalConverter turns a group's items into one text line with the
 * quantity and subtotal of items not marked as deleted. ExibirProdutoPesquisadoTicketAsync either
 * appends a new Item or raises the quantity of a matching one, checks predicted stock first where
 * the category requires it, then refreshes the grid and clears the selection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using static Advanced.Domain.Entities.Parametros;
using MahApps.Metro.Controls;
using System.Linq;
using Advanced.Functions;
using System;
using static Advanced.Domain.Entities.Financeiro.Caixa;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities;
using Advanced.Repository.Cadastros;
using System.Collections;
using System.Windows.Input;
using System.Windows.Controls;
using Key = System.Windows.Input.Key;
using Advanced.Repository;
using static Advanced.Domain.Entities.Vendas.Pedido;
using Parameters = Advanced.Domain.Entities.Parametros;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using System.Runtime.Versioning;
using Advanced.Repository.Financeiro;
using Microsoft.Extensions.DependencyInjection;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Formata os dados para exibir na lista do modal de Divergência de Caixa
    /// </summary>
    public class GroupsToTotalConverter : IValueConverter
    {
        /// <summary>
        /// Only a ReadOnlyObservableCollection&lt;object&gt;, such as a grouped view supplies for
        /// its items, is handled, and every element must be an Item or Cast throws; any other value
        /// yields an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ReadOnlyObservableCollection<object> collection)
            {
                IEnumerable<Item> itenAtivos = collection.Cast<Item>().ToList().Where(i => !i.IsExcluido);
                decimal quantidade = itenAtivos.Sum(i => i.Quantidade);
                // Both sums skip items with IsExcluido set. The subtotal uses "C" under the
                // current thread culture, not the culture argument: quantities 2 and 1 with
                // subtotals 10 and 5 give "Itens: 3" and a subtotal of 15.
                decimal soma = itenAtivos.Sum(i => i.Subtotal);
                return $"Itens: {quantidade} Subtotal: {soma.ToString("C")}";
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

    }
    public partial class FrenteCaixaWindow : Window
    {

        private async Task ExibirProdutoPesquisadoTicketAsync()
        {
            try
            {
                // Only the first selected entry is used; an empty selection, which also follows
                // from clearing the selection below, ends the method.
                if (lvwMercadoriasTicket.SelectedItems.Count == 0) { return; }
                Model.MercadoriaImagem? mercadoriaImagem = lvwMercadoriasTicket.SelectedItems[0] as Model.MercadoriaImagem;

                if (mercadoriaImagem == null) { return; }

                //// AQUI VAMOS MONTAR O ITEM PARA COLOCAR NA GRID DE ITENS
                Domain.Entities.Cadastros.Mercadoria mercadoria = new Domain.Entities.Cadastros.Mercadoria()
                {
                    CodigoMercadoria = mercadoriaImagem.CodigoMercadoria,
                    Preco = mercadoriaImagem.Preco,
                    NomeMercadoria = mercadoriaImagem.NomeMercadoria,
                    TamanhoPadrao = mercadoriaImagem.TamanhoPadrao,
                    Categoria = mercadoriaImagem.Categoria
                };

                // Works on a copy of the grid items; in the new-item branch this list becomes the
                // new ItemsSource.
                List<Item> itensTicket = dgItens.Items.Cast<Item>().ToList();

                // Verificar se a mercadoria já está na lista de itens
                Item? itemExistente = itensTicket.FirstOrDefault(i => i.Mercadoria.CodigoMercadoria == mercadoria.CodigoMercadoria && i.Mercadoria.TamanhoPadrao.CodigoTamanho == mercadoria.TamanhoPadrao.CodigoTamanho);
                // A match needs the same product code and the same default size code; with no
                // match itemExistente is null and IndexOf gives -1.
                int indexItem = dgItens.Items.IndexOf(itemExistente);

                // Mercadoria ainda não está na lista de itens
                if (indexItem == -1)
                {
                    // Definir a quantidade inicial do item selecionado (1)
                    Item item = new()
                    {
                        CodigoItem = itensTicket.Select(i => i.CodigoItem).DefaultIfEmpty(9).Max() + 1,
                        NomeMercadoriaAgrupamento = mercadoria.NomeMercadoria,
                        Mercadoria = mercadoria,
                        Quantidade = 1,
                        Preco = mercadoria.Preco,
                        Usuario = Parameters.Usuario
                    };

                    // The new CodigoItem is the highest existing code plus one, with 9 as the base
                    // for an empty grid, so the first item gets 10 and items 10 and 11 lead to 12.
                    // Where the category has isPrevisaoEstoque set, a predicted stock of zero or
                    // less rejects the product before anything is added.
                    if (mercadoria.Categoria.isPrevisaoEstoque)
                    {
                        decimal estoquePrevisao = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(mercadoria.CodigoMercadoria, mercadoria.TamanhoPadrao.CodigoTamanho);
                        if (estoquePrevisao <= 0)
                        {
                            lvwMercadoriasTicket.SelectedIndex = -1;
                            Auxiliar.ExibirMensagem($"Esta mercadoria não possui estoque suficiente! Estoque atual: {estoquePrevisao}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Pequeno, false, true);

                            return;
                        }
                    }

                    itensTicket.Add(item);
                    // Assigning the grown list replaces the grid's source so the new row appears.
                    dgItens.ItemsSource = itensTicket;
                }
                // Mercadoria já está na lista de itens
                else
                {
                    decimal quantidadeAtual = ((Item)dgItens.Items[indexItem]).Quantidade;
                    decimal quantidadeNova = 1;
                    // The check uses the quantity after adding one: with 2 already in the ticket
                    // and predicted stock 2, the sum is 3, so the product is rejected and the
                    // quantity stays at 2.
                    decimal? soma = quantidadeAtual + quantidadeNova;

                    if (mercadoria.Categoria.isPrevisaoEstoque)
                    {
                        decimal estoquePrevisao = MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(mercadoria.CodigoMercadoria, mercadoria.TamanhoPadrao.CodigoTamanho);
                        if (estoquePrevisao <= 0 || estoquePrevisao < soma)
                        {
                            lvwMercadoriasTicket.SelectedIndex = -1;
                            Auxiliar.ExibirMensagem($"Esta mercadoria não possui estoque suficiente! Estoque atual: {estoquePrevisao}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Pequeno, false, true);
                            return;
                        }

                    }

                    ((Item)dgItens.Items[indexItem]).Quantidade++; // AQUI ESTÁ A SOMA DA QUANTIDADE DO ITEM SE ELE JA EXISTIR
                }

                // Refresh makes the grid re-read its items so an incremented quantity shows;
                // clearing the selection afterwards lets the same product be picked again.
                dgItens.Items.Refresh();
                ExibirItensTickets();
                lvwMercadoriasTicket.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
                // The error handler runs on the UI dispatcher and reports the failure under the
                // selection-changed handler's name, with the product list as the related control.
                await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await _errorHandler!.HandleErrorAsync(ex, nameof(lvwMercadoriasTicket_SelectionChanged), lvwMercadoriasTicket);
                }).Task;
            }
        }
    }
}
