/*
 * Shows a list of records of one of several entity types in a grid, filters it as the user types,
 * and returns either the single highlighted record or the records the user ticked. The constructor
 * only stores the type, title, list and mode flags. The Loaded handler uses the type to rebind the
 * two fixed columns, add extra columns and set the grid's source. Each keystroke in the search box
 * reapplies a per-type filter on the grid's default collection view. Confirming in single mode
 * reads the highlighted row into RegistroSelecionado, sets IsConfirmou and closes, and the Closing
 * handler then gathers the ticked items into RegistrosSelecionados, so callers must read the
 * results after the window has closed.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using static Advanced.Domain.Entities.Vendas.Pedido;
using Advanced.Functions;
using MahApps.Metro.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Advanced.View
{
    using static global::Advanced.Domain.Entities.Parametros;
    /// <summary>
    /// Interação lógica para PesquisaWindow.xam
    /// </summary>
    public partial class PesquisaWindow : MetroWindow
    {
        /// <summary>
        /// Drives column layout, source handling, the selection toggles and which ticked-item
        /// extraction runs. It is compared with Equals on the exact Type, so a subtype of a handled
        /// class falls through to the default branches.
        /// </summary>
        private Type Tipo { get; set; }
        private string Titulo { get; set; } = string.Empty;
        /// <summary>
        /// Raw list given by the caller and cast to IEnumerable on load. For Complemento,
        /// MercadoriaTamanho and EntidadeMin its elements are cast to Complemento,
        /// Mercadoria.Tamanho and EntidadeMin respectively, so any other element type makes Cast
        /// throw.
        /// </summary>
        private object ListaGenerica { get; set; }
        /// <summary>
        /// Set only by Confirmar. The Closing handler reads it, so closing by Escape or the close
        /// button leaves RegistrosSelecionados as it was.
        /// </summary>
        private bool IsConfirmou { get; set; }
        private bool ExibirEstoque { get; set; }
        /// <summary>
        /// Filled only for Complemento, with the ticked Complemento objects themselves.
        /// </summary>
        public IEnumerable ObjetosSelecionados { get; set; }
        /// <summary>
        /// Filled on a confirmed close. Each entry is a code string whose shape depends on Tipo,
        /// for example "code|size|price" for Mercadoria.
        /// </summary>
        public List<string> RegistrosSelecionados { get; set; } = [];
        private bool IsOpcoesMarcar { get; set; }
        /// <summary>
        /// Set only when the highlighted row is an EntidadeMin.
        /// </summary>
        public object ItemSelecionado { get; set; }
        /// <summary>
        /// Single-mode result, and empty when no row is highlighted or its type has no branch in
        /// ObterItemSelecionado. NCMCESTUnidade yields "NCM|CEST|Unidade" joined by pipes.
        /// </summary>
        public string RegistroSelecionado { get; set; } = string.Empty;
        /// <summary>
        /// When false (single mode), column 0 is hidden, the first row is preselected, arrow keys
        /// move the selection and a double-click confirms. When true, results come only from ticked
        /// items.
        /// </summary>
        private bool IsPesquisarMultiRegistros { get; set; } = true;
        /// <summary>
        /// Complements already chosen before this window opened. Their Quantidade, summed per
        /// complement group, counts toward that group's maximum in dgPesquisa_MouseUp.
        /// </summary>
        public List<Complemento> ComplementosAtuais { get; set; } = [];

        /// <summary>
        /// Only stores the arguments. All grid setup waits for the Loaded event, when the XAML
        /// columns and controls exist.
        /// </summary>
        public PesquisaWindow(Type tipo, string titulo, object listaGenerica, bool isPesquisarMultiRegistros = true, bool isOpcoesMarcar = false, bool exibirEstoque = false)
        {
            InitializeComponent();
            Tipo = tipo;
            Titulo = titulo;
            ListaGenerica = listaGenerica;
            IsPesquisarMultiRegistros = isPesquisarMultiRegistros;
            IsOpcoesMarcar = isOpcoesMarcar;
            ExibirEstoque = exibirEstoque;
        }

        private void btnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            // In single mode the highlighted row becomes the result before closing. In multi mode
            // the Closing handler collects the ticked rows instead.
            if (!IsPesquisarMultiRegistros)
            {
                RegistroSelecionado = ObterItemSelecionado();
            }
            // Confirmar sets IsConfirmou and then closes, which triggers MetroWindow_Closing.
            Confirmar();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Appends the caller's title to whatever title the XAML already set.
            Title += Titulo;
            // Assumes the XAML declares at least three columns, with text columns at indexes 1
            // (code) and 2 (name). Any other column type makes these casts throw.
            DataGridTextColumn colunaCodigo = (DataGridTextColumn)dgPesquisa.Columns[1];
            DataGridTextColumn colunaNome = (DataGridTextColumn)dgPesquisa.Columns[2];

            if (!IsPesquisarMultiRegistros)
            {
                dgPesquisa.Columns[0].Visibility = Visibility.Hidden;
            }

            if (!IsOpcoesMarcar)
            {
                // Besides hiding the buttons, this also disables Ctrl+M and Ctrl+D, because
                // MarcarTodos and DesmarcarTodos return early unless their button is Visible.
                btnMarcarTodos.Visibility = btnDesmarcarTodos.Visibility = Visibility.Hidden;
            }

            // One centered-text style shared by most of the columns added below.
            Style styleTextAlignmentCenter = new();
            styleTextAlignmentCenter.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

            // Each branch rebinds columns 1 and 2 to that type's properties and may append columns
            // to the right. A type matching no branch keeps the bindings declared in XAML.
            if (Tipo.Equals(typeof(Complemento)))
            {
                colunaCodigo.Binding = new Binding("CodigoComplemento");
                colunaNome.Binding = new Binding("NomeComplemento");
                colunaNome.Header = "Nome do Complemento";

                // The "N" format with the pt-BR culture shows, for example, 1234.5 as "1.234,50",
                // whatever the machine's culture is.
                DataGridTextColumn colunaValor = new()
                {
                    Header = "Preço",
                    Binding = new Binding("ValorComplemento") { StringFormat = "N", ConverterCulture = CultureInfo.CreateSpecificCulture("pt-BR") },
                    Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                    ElementStyle = styleTextAlignmentCenter
                };
                dgPesquisa.Columns.Add(colunaValor);
            }
            else if (Tipo.Equals(typeof(Observacao)))
            {
                colunaCodigo.Binding = new Binding("CodigoObservacao");
                colunaNome.Binding = new Binding("NomeObservacao");
                colunaNome.Header = "Nome da Observação";

                DataGridTextColumn colunaValor = new()
                {
                    Header = "Desconto",
                    Binding = new Binding("ValorDesconto") { StringFormat = "N", ConverterCulture = CultureInfo.CreateSpecificCulture("pt-BR") },
                    Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                    ElementStyle = styleTextAlignmentCenter
                };
                dgPesquisa.Columns.Add(colunaValor);
            }
            else if (Tipo.Equals(typeof(Mercadoria)))
            {
                colunaCodigo.Binding = new Binding("CodigoMercadoria");
                // When the configuration asks for it, the code column shows CodigoPesquisa instead
                // of CodigoMercadoria. The filter still matches both codes.
                if (Configuracao.isUtilizarCodigoPesquisa)
                {
                    colunaCodigo.Binding = new Binding("CodigoPesquisa");
                }
                colunaNome.Binding = new Binding("NomeMercadoria");
                colunaNome.Header = "Nome da Mercadoria";

                DataGridTextColumn colunaPreco = new()
                {
                    Header = "Preço",
                    Binding = new Binding("Preco") { StringFormat = "N", ConverterCulture = CultureInfo.CreateSpecificCulture("pt-BR") },
                    Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                    ElementStyle = styleTextAlignmentCenter
                };
                dgPesquisa.Columns.Add(colunaPreco);

                // The stock column is added only when the caller passes exibirEstoque.
                if (ExibirEstoque)
                {
                    DataGridTextColumn colunaEstoque = new()
                    {
                        Header = "Estoque",
                        Binding = new Binding("Estoque"),
                        Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                        ElementStyle = styleTextAlignmentCenter
                    };
                    dgPesquisa.Columns.Add(colunaEstoque);
                }
            }
            else if (Tipo.Equals(typeof(Item)))
            {
                // Item rows show NomeMercadoriaAgrupamento as their name, and FiltrarRegistros
                // searches that same property.
                colunaCodigo.Binding = new Binding("CodigoItem");
                colunaNome.Binding = new Binding("NomeMercadoriaAgrupamento");
                colunaNome.Header = "Nome da Mercadoria";

                DataGridTextColumn colunaPreco = new()
                {
                    Header = "Preço",
                    Binding = new Binding("Preco") { StringFormat = "N", ConverterCulture = CultureInfo.CreateSpecificCulture("pt-BR") },
                    Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                    ElementStyle = styleTextAlignmentCenter
                };
                dgPesquisa.Columns.Add(colunaPreco);
            }
            else if (Tipo.Equals(typeof(NCMCESTUnidade)))
            {
                // The code and name columns are reused for NCM and CEST. SizeToHeader makes their
                // width follow the padded header text rather than the cell contents.
                colunaCodigo.Binding = new Binding("CodigoNCM");
                colunaCodigo.Header = "        NCM     ";
                colunaCodigo.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);

                colunaNome.Binding = new Binding("CodigoCEST");
                colunaNome.Header = "   CEST    ";
                colunaNome.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);

                DataGridTextColumn colunaUnidade = new()
                {
                    Header = "Unidade",
                    Binding = new Binding("CodigoUnidade"),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                    ElementStyle = styleTextAlignmentCenter
                };
                dgPesquisa.Columns.Add(colunaUnidade);

                // Wrapping with vertical centering lets a long description grow the row's height
                // instead of widening the grid.
                Style styleDescricao = new();
                styleDescricao.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                styleDescricao.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
                styleDescricao.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                DataGridTextColumn colunaDescricao = new()
                {
                    Header = "Descrição",
                    Binding = new Binding("Descricao"),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                    ElementStyle = styleDescricao
                };
                dgPesquisa.Columns.Add(colunaDescricao);
            }
            else if (Tipo.Equals(typeof(MercadoriaMin)))
            {
                colunaCodigo.Binding = new Binding("CodigoMercadoria");
                colunaNome.Binding = new Binding("NomeMercadoria");
                colunaNome.Header = "Nome da Mercadoria";
            }
            else if (Tipo.Equals(typeof(MercadoriaTamanho)))
            {
                // Sizes show only their code. The name column is hidden because there is no name
                // to bind.
                colunaCodigo.Binding = new Binding("CodigoTamanho");
                colunaCodigo.Header = "Tamanho";
                colunaNome.Visibility = Visibility.Hidden;
            }
            else if (Tipo.Equals(typeof(Unidade)))
            {
                colunaCodigo.Binding = new Binding("CodigoUnidade");
                colunaNome.Binding = new Binding("NomeUnidade");
                colunaNome.Header = "Nome da Unidade";
            }
            else if (Tipo.Equals(typeof(EntidadeMin)))
            {
                colunaCodigo.Binding = new Binding("CodigoEntidade");
                colunaNome.Binding = new Binding("NomeEntidade");

                // Client names are left-aligned with a 25-unit left margin, unlike the centered
                // columns around them.
                Style styleNomeCliente = new();
                styleNomeCliente.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                styleNomeCliente.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(25, 0, 0, 0)));

                colunaNome.ElementStyle = styleNomeCliente;
                colunaNome.Header = "Nome Cliente";

                // Star width on both added columns splits the remaining grid width equally between
                // phone and neighborhood.
                DataGridTextColumn colunaNumero = new()
                {
                    Header = "Celular",
                    Binding = new Binding("Celular"),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                    ElementStyle = styleTextAlignmentCenter
                };
                dgPesquisa.Columns.Add(colunaNumero);

                DataGridTextColumn colunaBairroPrincipal = new()
                {
                    Header = "Bairro",
                    Binding = new Binding("BairroPrincipal"),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                    ElementStyle = styleTextAlignmentCenter
                };
                dgPesquisa.Columns.Add(colunaBairroPrincipal);
            }

            // The source is chosen by Tipo. Complements are ordered by OrdemExibicao and then by
            // NomeTipoComplemento, so a group with OrdemExibicao 1 is listed before one with 2,
            // and equal orders fall back to alphabetical group name.
            if (Tipo.Equals(typeof(Complemento)))
            {
                // The view wraps a new sorted list, so ListaGenerica's own order is left as it
                // was.
                ListCollectionView collectionView = new(((IEnumerable)ListaGenerica).Cast<Complemento>()
                                                                      .OrderBy(m => m.TipoComplemento.OrdemExibicao)
                                                                      .ThenBy(m => m.TipoComplemento.NomeTipoComplemento)
                                                                      .ToList());
                // Grouping uses a nested property path, so rows appear under one group per
                // complement type name, in the sorted order above.
                collectionView.GroupDescriptions.Add(new PropertyGroupDescription("TipoComplemento.NomeTipoComplemento"));
                dgPesquisa.ItemsSource = collectionView;
            }
            else if (Tipo.Equals(typeof(MercadoriaTamanho)))
            {
                List<Mercadoria.Tamanho> tamanhos = ((IEnumerable)ListaGenerica).Cast<Mercadoria.Tamanho>().ToList();
                dgPesquisa.ItemsSource = tamanhos;
            }
            else if (Tipo.Equals(typeof(EntidadeMin)))
            {
                List<EntidadeMin> entidades = ((IEnumerable)ListaGenerica).Cast<EntidadeMin>().ToList();
                dgPesquisa.ItemsSource = entidades;
            }
            else
            {
                // Other types are bound as given. FiltrarRegistros later filters this source
                // through its default collection view.
                dgPesquisa.ItemsSource = (IEnumerable)ListaGenerica;
            }

            // Preselecting the first row in single mode lets Enter confirm at once without the
            // user clicking a row.
            if (dgPesquisa.Items.Count > 0 && !IsPesquisarMultiRegistros)
            {
                dgPesquisa.SelectedIndex = 0;
            }

            // With an empty search box this clears any filter and, in that case, leaves the
            // selection alone. Focus then moves to the search box so typing filters right away.
            FiltrarRegistros();
            txtPesquisa.Focus();
        }

        private void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e)
        {
            FiltrarRegistros();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes without setting IsConfirmou, so no selection is collected.
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
            else if (e.Key.Equals(Key.Return) || e.Key.Equals(Key.F3))
            {
                // Enter and F3 behave exactly like the confirm button.
                if (!IsPesquisarMultiRegistros)
                {
                    RegistroSelecionado = ObterItemSelecionado();
                }
                Confirmar();
            }
            else if (e.Key.Equals(Key.M) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // Only the left Ctrl key is checked, through Keyboard.IsKeyDown, so Ctrl+M with
                // right Ctrl does nothing here.
                MarcarTodos();
            }
            else if (e.Key.Equals(Key.D) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                DesmarcarTodos();
            }
        }

        private void dgPesquisa_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click toggles the tick of whichever row is selected after the mouse is released.
            // Only Complemento rows get the extra group-limit check.
            if (dgPesquisa.SelectedItem is Complemento comp)
            {
                comp.IsMarcado = !comp.IsMarcado;

                // dgPesquisa.Items reflects the current filter, so only visible rows of the
                // clicked complement's group are counted here.
                List<Complemento> complementosSelecionados = [.. dgPesquisa.Items.Cast<Complemento>().Where(c => c.TipoComplemento.CodigoTipoComplemento.Equals(comp.TipoComplemento.CodigoTipoComplemento))];

                // Adds the quantity already taken by complements of the same group that were
                // chosen before this window opened.
                int quantidadeComplementos = ComplementosAtuais.Where(co => co.TipoComplemento.CodigoTipoComplemento.Equals(comp.TipoComplemento.CodigoTipoComplemento))
                          .Sum(co => co.Quantidade);

                // A maximum of zero or less means the group has no limit.
                if (comp.TipoComplemento.QuantidadeMaximaComplementos > 0)
                {
                    int novoQuantidadeComplementos = complementosSelecionados.Where(c => c.IsMarcado).ToList().Count;

                    // Example: with a maximum of 3, a previous quantity of 2 and two rows now
                    // ticked, 2 + 2 = 4 > 3. The just-clicked row is then unticked only when the
                    // group has no surcharge past the maximum; with a surcharge, going over the
                    // limit is allowed.
                    if ((quantidadeComplementos + novoQuantidadeComplementos) > comp.TipoComplemento.QuantidadeMaximaComplementos)
                    {
                        if (comp.TipoComplemento.AcrescimoAposQuantidadeMaximaComplementos.Equals(decimal.Zero))
                        {
                            comp.IsMarcado = false;
                            Auxiliar.ExibirMensagem(@"Quantidade máxima de complementos atingida. Não é possível adicionar mais complementos.", Title);
                        }
                    }
                }
            }
            else if (dgPesquisa.SelectedItem is Observacao obs)
            {
                obs.IsMarcado = !obs.IsMarcado;
            }

            else if (dgPesquisa.SelectedItem is Mercadoria merc)
            {
                merc.IsMarcado = !merc.IsMarcado;
            }

            else if (dgPesquisa.SelectedItem is MercadoriaMin mercMin)
            {
                mercMin.IsMarcado = !mercMin.IsMarcado;
            }

            else if (dgPesquisa.SelectedItem is Item itemMercPedido)
            {
                itemMercPedido.IsMarcado = !itemMercPedido.IsMarcado;
            }

            ((CollectionView)dgPesquisa.Items).Refresh();
        }

        /// <summary>
        /// Runs on every close path, but builds RegistrosSelecionados only after a confirmation. It
        /// reads from ItemsSource rather than from dgPesquisa.Items.
        /// </summary>
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            if (IsConfirmou)
            {
                RegistrosSelecionados = ObterItensSelecionados(dgPesquisa.ItemsSource);
            }
        }

        private void dgPesquisa_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click confirms only in single mode. In multi mode clicks are handled by the
            // tick toggling in dgPesquisa_MouseUp.
            if (!IsPesquisarMultiRegistros)
            {
                RegistroSelecionado = ObterItemSelecionado();
                Confirmar();
            }
        }

        /// <summary>
        /// Handled in the tunneling preview event so the arrow keys move the grid selection even
        /// while focus stays in the search box.
        /// </summary>
        private void MetroWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (dgPesquisa.Items.Count > 0 && !IsPesquisarMultiRegistros)
                {
                    if (e.Key.Equals(Key.Up))
                    {
                        // Stops at the first row instead of wrapping around.
                        if (!dgPesquisa.SelectedIndex.Equals(0))
                        {
                            dgPesquisa.SelectedIndex--;
                        }
                    }
                    else if (e.Key.Equals(Key.Down))
                    {
                        // Stops at the last row.
                        if (dgPesquisa.SelectedIndex < dgPesquisa.Items.Count - 1)
                        {
                            dgPesquisa.SelectedIndex++;
                        }
                    }
                    // This runs for every key in single mode, not only the arrows. It forces a
                    // layout pass so ScrollIntoView works against the current rows, and any
                    // exception goes to Auxiliar.RecuperarErro.
                    dgPesquisa.UpdateLayout();
                    if (dgPesquisa.Items.Count > 0)
                    {
                        dgPesquisa.ScrollIntoView(dgPesquisa.Items[dgPesquisa.SelectedIndex]);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void btnMarcarTodos_Click(object sender, RoutedEventArgs e)
        {
            MarcarTodos();
        }

        private void btnDesmarcarTodos_Click(object sender, RoutedEventArgs e)
        {
            DesmarcarTodos();
        }

        /// <summary>
        /// IsConfirmou must be set before Close, because the Closing handler reads it
        /// synchronously.
        /// </summary>
        private void Confirmar()
        {
            IsConfirmou = true;
            Close();
        }

        private void FiltrarRegistros()
        {
            try
            {
                // The typed text goes through ToLower and Auxiliar.RemoverAcentos, and every name
                // compared below gets the same treatment, so matching ignores case on both sides.
                string pesquisa = Auxiliar.RemoverAcentos(txtPesquisa.Text.ToLower());
                // When ItemsSource is already a collection view, as it is for Complemento,
                // GetDefaultView returns that same view, so the filter and the grouping act
                // together.
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(dgPesquisa.ItemsSource);

                // Only a truly empty box clears the filter. Whitespace alone is still used as a
                // search term.
                if (txtPesquisa.Text.Equals(string.Empty))
                {
                    collectionView.Filter = null;
                }
                else
                {
                    // The filter is chosen by the element type of the source collection, not by
                    // Tipo. For MercadoriaTamanho the source is a List of Mercadoria.Tamanho, so
                    // the Mercadoria.Tamanho branch applies. Numeric codes match as substrings of
                    // their text, so "12" matches 12, 120 and 312.
                    if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(Complemento)))
                    {
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as Complemento).NomeComplemento.ToLower()).Contains(pesquisa) ||
                                                     (o as Complemento).CodigoComplemento.ToString().Contains(pesquisa);
                    }
                    else if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(Observacao)))
                    {
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as Observacao).NomeObservacao.ToLower()).Contains(pesquisa) ||
                                                     (o as Observacao).CodigoObservacao.ToString().Contains(pesquisa);
                    }
                    else if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(Item)))
                    {
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as Item).NomeMercadoriaAgrupamento.ToLower()).Contains(pesquisa) ||
                                                     (o as Item).CodigoItem.ToString().Contains(pesquisa);
                    }
                    else if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(Mercadoria)))
                    {
                        // Both code fields are searched, whichever one the code column currently
                        // shows.
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as Mercadoria).NomeMercadoria.ToLower()).Contains(pesquisa) ||
                                                     (o as Mercadoria).CodigoMercadoria.ToString().Contains(pesquisa) ||
                                                     (o as Mercadoria).CodigoPesquisa.ToString().Contains(pesquisa);
                    }
                    else if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(NCMCESTUnidade)))
                    {
                        // Only Descricao has accents removed. The NCM, CEST and unit codes are
                        // just lowercased.
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as NCMCESTUnidade).Descricao.ToLower()).Contains(pesquisa) ||
                                                     (o as NCMCESTUnidade).CodigoCEST.ToLower().Contains(pesquisa) ||
                                                     (o as NCMCESTUnidade).CodigoNCM.ToLower().Contains(pesquisa) ||
                                                     (o as NCMCESTUnidade).CodigoUnidade.ToLower().Contains(pesquisa);
                    }
                    else if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(MercadoriaMin)))
                    {
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as MercadoriaMin).NomeMercadoria.ToLower()).Contains(pesquisa) ||
                                                     (o as MercadoriaMin).CodigoMercadoria.ToString().Contains(pesquisa);
                    }
                    else if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(Mercadoria.Tamanho)))
                    {
                        // Sizes match on their code's text alone.
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as Mercadoria.Tamanho).CodigoTamanho.ToString().ToLower()).Contains(pesquisa);
                    }
                    else if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(Unidade)))
                    {
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as Unidade).CodigoUnidade.ToLower()).Contains(pesquisa) ||
                                                     Auxiliar.RemoverAcentos((o as Unidade).NomeUnidade.ToLower()).Contains(pesquisa);
                    }
                    else if (collectionView.SourceCollection.AsQueryable().ElementType.Equals(typeof(EntidadeMin)))
                    {
                        // The client code must equal the whole search text, so "12" matches code
                        // 12 but not 120. Names match as substrings, and phone numbers go through
                        // FiltrarCelular.
                        collectionView.Filter = o => Auxiliar.RemoverAcentos((o as EntidadeMin).CodigoEntidade.ToString()).Equals(pesquisa) ||
                                                     Auxiliar.RemoverAcentos((o as EntidadeMin).NomeEntidade.ToLower()).Contains(pesquisa) ||
                                                     FiltrarCelular(pesquisa, o as EntidadeMin);
                    }

                    // After each new filter in single mode, the first visible row is selected so
                    // Enter picks the top match.
                    if (dgPesquisa.Items.Count > 0 && !IsPesquisarMultiRegistros)
                    {
                        dgPesquisa.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Turns the highlighted row into a code string according to its runtime type, checked in
        /// the order of the branches below. It returns empty when nothing is selected.
        /// </summary>
        private string ObterItemSelecionado()
        {
            string registroSelecionado = string.Empty;

            if (dgPesquisa.SelectedItem is Complemento complemento)
            {
                registroSelecionado = complemento.CodigoComplemento.ToString();
            }
            else if (dgPesquisa.SelectedItem is Observacao observacao)
            {
                registroSelecionado = observacao.CodigoObservacao.ToString();
            }
            else if (dgPesquisa.SelectedItem is Item item)
            {
                registroSelecionado = item.CodigoItem.ToString();
            }
            else if (dgPesquisa.SelectedItem is NCMCESTUnidade ncmcestUnidade)
            {
                registroSelecionado = $"{ncmcestUnidade.CodigoNCM}|{ncmcestUnidade.CodigoCEST}|{ncmcestUnidade.CodigoUnidade}";
            }
            else if (dgPesquisa.SelectedItem is MercadoriaMin mercMin)
            {
                registroSelecionado = mercMin.CodigoMercadoria.ToString();
            }
            else if (dgPesquisa.SelectedItem is Mercadoria merc)
            {
                registroSelecionado = merc.CodigoMercadoria.ToString();
            }
            else if (dgPesquisa.SelectedItem is Mercadoria.Tamanho tam)
            {
                registroSelecionado = tam.CodigoTamanho.ToString();
            }
            else if (dgPesquisa.SelectedItem is Unidade un)
            {
                registroSelecionado = un.CodigoUnidade.ToString();
            }
            else if (dgPesquisa.SelectedItem is EntidadeMin ent)
            {
                // For clients the whole object is also returned. Setting DialogResult on a window
                // opened with ShowDialog closes it and makes ShowDialog return true, and setting
                // it on a window not shown as a dialog throws InvalidOperationException.
                registroSelecionado = ent.CodigoEntidade.ToString();
                ItemSelecionado = ent;
                DialogResult = true;
            }
            return registroSelecionado;
        }

        /// <summary>
        /// Collects the codes of ticked items for Complemento, Observacao, Item, Mercadoria and
        /// MercadoriaMin. For any other Tipo it returns an empty list.
        /// </summary>
        private List<string> ObterItensSelecionados(IEnumerable its)
        {
            List<string> registrosSelecionados = [];

            if (Tipo.Equals(typeof(Complemento)))
            {
                registrosSelecionados.AddRange([.. its.Cast<Complemento>().Where(c => c.IsMarcado).Select(i => i.CodigoComplemento.ToString())]);
                ObjetosSelecionados = its.Cast<Complemento>().Where(c => c.IsMarcado).ToList();
            }
            else if (Tipo.Equals(typeof(Observacao)))
            {
                registrosSelecionados.AddRange([.. its.Cast<Observacao>().Where(c => c.IsMarcado).Select(i => i.CodigoObservacao.ToString())]);
            }
            else if (Tipo.Equals(typeof(Item)))
            {
                registrosSelecionados.AddRange([.. its.Cast<Item>().Where(c => c.IsMarcado).Select(i => i.CodigoItem.ToString())]);
            }
            else if (Tipo.Equals(typeof(Mercadoria)))
            {
                // Each Mercadoria entry is "code|default size code|price". The price uses the
                // current culture's ToString, so its decimal separator follows the thread culture.
                registrosSelecionados.AddRange([.. its.Cast<Mercadoria>().Where(c => c.IsMarcado).Select(i => $"{i.CodigoMercadoria.ToString()}|{i.TamanhoPadrao.CodigoTamanho}|{i.Preco}")]);
            }
            else if (Tipo.Equals(typeof(MercadoriaMin)))
            {
                registrosSelecionados.AddRange([.. its.Cast<MercadoriaMin>().Where(c => c.IsMarcado).Select(i => i.CodigoMercadoria.ToString())]);
            }
            return registrosSelecionados;
        }

        private void MarcarTodos()
        {
            // Mirrors the button visibility set in Loaded, so the keyboard shortcut is ignored
            // whenever the button is hidden.
            if (!btnMarcarTodos.Visibility.Equals(Visibility.Visible))
            {
                return;
            }
            // Only MercadoriaMin rows are ticked, and only those that pass the current filter. The
            // list is copied before the loop, and for other types this method only refreshes the
            // grid.
            if (Tipo.Equals(typeof(MercadoriaMin)))
            {
                foreach (MercadoriaMin registro in dgPesquisa.Items.Cast<MercadoriaMin>().ToList())
                {
                    registro.IsMarcado = true;
                }
            }
            // Refreshing re-reads the rows so the new IsMarcado values show in the grid.
            dgPesquisa.Items.Refresh();
        }

        private void DesmarcarTodos()
        {
            // The same visibility guard as MarcarTodos.
            if (!btnDesmarcarTodos.Visibility.Equals(Visibility.Visible))
            {
                return;
            }
            // Unticks only visible MercadoriaMin rows. Rows hidden by the filter keep their ticks
            // and are still collected on confirm.
            if (Tipo.Equals(typeof(MercadoriaMin)))
            {
                foreach (MercadoriaMin registro in dgPesquisa.Items.Cast<MercadoriaMin>().ToList())
                {
                    registro.IsMarcado = false;
                }
            }
            dgPesquisa.Items.Refresh();
        }

        /// <summary>
        /// Receives the already normalized search text. It returns false when either the search
        /// text or the client's phone is null or empty.
        /// </summary>
        private bool FiltrarCelular(string celular, EntidadeMin entidade)
        {
            // Verifica se os celulares são nulos ou vazios
            if (string.IsNullOrEmpty(celular) || string.IsNullOrEmpty(entidade.Celular))
            {
                return false;
            }

            // Text that Auxiliar.IsValidoCelular rejects, such as a few digits, is matched as a
            // trimmed substring of the stored phone as it is.
            if (!Auxiliar.IsValidoCelular(celular))
            {
                return entidade.Celular.Contains(celular.Trim());
            }

            // A valid phone must equal the stored one after both pass through
            // Auxiliar.FormatarCelular, so the whole number has to match.
            string celularFiltar = Auxiliar.FormatarCelular(celular);

            // Retorna true se os celulares correspondem
            return Auxiliar.FormatarCelular(entidade.Celular).Equals(celularFiltar);
        }
    }
}
