/*
 * Lets the user reorder the display position of non-deleted categories or complement types in a
 * grid, then saves the new positions. The constructor uses the Type it receives to pick the entity
 * set, projects the rows into ModelExibicao and renumbers them 1..n. The up and down buttons swap
 * position numbers between neighbours and bind a re-sorted list. GravarRegistros renumbers from
 * grid order, writes each row through the matching DAO, reloads an open listing window and closes.
 * Any other Type leaves the grid empty and saves nothing.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Advanced.View.Cadastros;

namespace Advanced.View
{
    /// <summary>
    /// Lógica interna para OrdemExibicaoWindow.xam
    /// </summary>
    public partial class OrdemExibicaoWindow
    {
        /// <summary>
        /// Set once in the constructor; GravarRegistros checks it again to choose which DAO to call
        /// and which listing window to reload.
        /// </summary>
        private Type Tipo { get; set; }

        public OrdemExibicaoWindow(Type tipo)
        {
            InitializeComponent();

            Tipo = tipo;

            if (Tipo.Equals(typeof(Categoria)))
            {
                // Rows whose DataHoraExclusao differs from DateTime.MinValue are left out as
                // deleted, and rows with equal stored order are sorted by name.
                var categorias = CategoriasDAO.Listar()
                    .Where(c => c.DataHoraExclusao.Equals(DateTime.MinValue))
                    .OrderBy(c => c.OrdemExibicao).ThenBy(c => c.NomeCategoria)
                    .Select(c => new ModelExibicao
                    {
                        Codigo = c.CodigoCategoria,
                        Nome = c.NomeCategoria,
                        OrdemExibicao = c.OrdemExibicao
                    }).ToList();

                // Stored orders may have gaps or repeats, so positions are reassigned from list
                // order: stored 0, 0, 5 become 1, 2, 3. The swap buttons look for a neighbour
                // numbered exactly one above or below, so they need these consecutive numbers.
                categorias.ForEach(x => x.OrdemExibicao = categorias.IndexOf(x) + 1);

                dgRegistros.ItemsSource = categorias;
            }
            else if (Tipo.Equals(typeof(TipoComplemento)))
            {
                var tipos = TiposComplementosDAO.Listar()
                    .Where(c => c.DataHoraExclusao.Equals(DateTime.MinValue))
                    .OrderBy(c => c.OrdemExibicao).ThenBy(c => c.NomeTipoComplemento)
                    .Select(c => new ModelExibicao
                    {
                        Codigo = c.CodigoTipoComplemento,
                        Nome = c.NomeTipoComplemento,
                        OrdemExibicao = c.OrdemExibicao
                    }).ToList();

                // Same renumbering as for categories, so positions run 1..n.
                tipos.ForEach(x => x.OrdemExibicao = tipos.IndexOf(x) + 1);

                dgRegistros.ItemsSource = tipos;
            }
        }

        /// <summary>
        /// F3 does the same as the Gravar button, saving and closing; Escape closes without saving.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
            else if (e.Key.Equals(Key.F3))
            {
                GravarRegistros();
            }
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistros();
        }

        private void btnDescer_Click(object sender, RoutedEventArgs e)
        {
            // Moving down swaps the selected row's number with that of the row holding the next
            // number: a selection at 2 with a neighbour at 3 ends at 3, and the neighbour ends at
            // 2.
            if (dgRegistros.SelectedItem is not ModelExibicao selecao) return;

            var indexAntigo = selecao.OrdemExibicao;

            var itemParaSubir = dgRegistros.Items.Cast<ModelExibicao>().FirstOrDefault(c => c.OrdemExibicao.Equals(indexAntigo + 1));

            // When the selection is already last, no row holds the next number, so nothing
            // changes.
            if (itemParaSubir == null) return;

            itemParaSubir.OrdemExibicao = indexAntigo;
            selecao.OrdemExibicao = indexAntigo + 1;

            // Changing the numbers does not move the rows, so a new list sorted by number is bound
            // to show the grid in its new order.
            dgRegistros.ItemsSource = dgRegistros.Items.Cast<ModelExibicao>().OrderBy(c => c.OrdemExibicao).ThenBy(c => c.Nome).ToList();
        }

        private void btnSubir_Click(object sender, RoutedEventArgs e)
        {
            if (dgRegistros.SelectedItem is not ModelExibicao selecao) return;

            var indexAntigo = selecao.OrdemExibicao;

            // Mirrors btnDescer: the selection swaps with the row numbered one lower, and nothing
            // happens on the first row.
            var itemParaSubir = dgRegistros.Items.Cast<ModelExibicao>().FirstOrDefault(c => c.OrdemExibicao.Equals(indexAntigo - 1));

            if (itemParaSubir == null) return;

            itemParaSubir.OrdemExibicao = indexAntigo;
            selecao.OrdemExibicao = indexAntigo - 1;

            dgRegistros.ItemsSource = dgRegistros.Items.Cast<ModelExibicao>().OrderBy(c => c.OrdemExibicao).ThenBy(c => c.Nome).ToList();
        }

        private void GravarRegistros()
        {
            // Positions are taken again from the grid's current row order, so the saved values
            // match what the user sees.
            var registros = dgRegistros.Items.Cast<ModelExibicao>().ToList();
            registros.ForEach(x => x.OrdemExibicao = registros.IndexOf(x) + 1);

            if (Tipo.Equals(typeof(Categoria)))
            {
                foreach (var categoria in registros.OrderBy(c => c.OrdemExibicao).ThenBy(c => c.Nome).Select(c => new Categoria
                {
                    CodigoCategoria = c.Codigo,
                    NomeCategoria = c.Nome,
                    OrdemExibicao = c.OrdemExibicao
                }).ToList())
                {
                    // The entity passed to the DAO holds only code, name and order.
                    CategoriasDAO.GravarOrdemExibicao(categoria);
                }

                // An open categories window is reloaded so it shows the new order without
                // reopening.
                if (Auxiliar.IsAbertoWindow<CategoriasWindow>())
                {
                    Functions.Functions.ObterWindow<CategoriasWindow>().ListarRegistros();
                }
            }
            else if (Tipo.Equals(typeof(TipoComplemento)))
            {
                foreach (var tipo in registros.OrderBy(c => c.OrdemExibicao).ThenBy(c => c.Nome).Select(c => new TipoComplemento
                {
                    CodigoTipoComplemento = c.Codigo,
                    NomeTipoComplemento = c.Nome,
                    OrdemExibicao = c.OrdemExibicao
                }).ToList())
                {
                    TiposComplementosDAO.GravarOrdemExibicao(tipo);
                }

                if (Auxiliar.IsAbertoWindow<ComplementosObservacoesWindow>())
                {
                    // Same reload for the complements window when the saved rows are complement
                    // types.
                    Functions.Functions.ObterWindow<ComplementosObservacoesWindow>().ListarRegistros();
                }
            }

            Close();
        }
    }
}
