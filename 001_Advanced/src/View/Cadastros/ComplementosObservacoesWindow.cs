/*
 * Shows three lists (complement types, complements and observations) in grids that can be
 * searched, with an editor window for each kind of record. On load, the window checks the menu
 * permission found in the constructor and then fills all three grids. Every grid has a filter on
 * its default collection view, which is rebuilt from its search box on each keystroke and again
 * after every reload. New records and double-clicked rows open a separate editor that receives the
 * same shared permission object. Before opening an editor, the code closes one already open of
 * that kind.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Advanced.View.Cadastros
{
    public partial class ComplementosObservacoesWindow : MetroWindow
    {
        /// <summary>
        /// Holds the menu permission entry for this screen, which supplies the favourite flag and
        /// the edit right. The editors opened from here also receive it.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new();
        public ComplementosObservacoesWindow()
        {
                        InitializeComponent();
            // Finds the entry by matching its menu name to the window Title, so this must run
            // after InitializeComponent has set the title. Changing the title in XAML changes
            // which entry is found.
            Permissao = Parametros.PermissoesMenu.FirstOrDefault(w => w.NomeMenu.Equals(Title));
        }

        #region Eventos

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Permissions are applied before the lists load, so the favourite icon and the
            // disabled buttons already reflect the entry when the grids appear.
            VerificarPermissoesUsuario();
            ListarRegistros();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
                return;
            }
            if (e.Key.Equals(Key.F5))
            {
                ListarRegistros();
                return;
            }
            if (e.Key.Equals(Key.F9))
            {
                AdicionarTipoComplemento();
                return;
            }
            // WPF reports Key.System for system keys, such as F10 and Alt chords, so any of them
            // opens a new complement here.
            if (e.Key.Equals(Key.System))
            {
                AdicionarComplemento();
                return;
            }
            if (e.Key.Equals(Key.F11))
            {
                AdicionarObservacao();
                return;
            }
        }

        private void btnNovoTipo_Click(object sender, RoutedEventArgs e)
        {
            AdicionarTipoComplemento();
        }

        private void btnNovoComplemento_Click(object sender, RoutedEventArgs e)
        {
            AdicionarComplemento();
        }

        private void btnNovaObservacao_Click(object sender, RoutedEventArgs e)
        {
            AdicionarObservacao();
        }

        private void dgTiposComplementos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgTiposComplementos.SelectedItem is not TipoComplemento registro)
            {
                return;
            }
            // Closes the first editor of this type that is already open, then opens one for the
            // selected row. This keeps a single complement-type editor from piling up.
            if (Auxiliar.IsAbertoWindow<TipoComplementoWindow>())
            {
                Application.Current.Windows.OfType<TipoComplementoWindow>().FirstOrDefault().Close();
            }
            new TipoComplementoWindow(Permissao, registro).Show();
        }

        private void dgComplementos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgComplementos.SelectedItem is not Complemento registro)
            {
                return;
            }
            if (Auxiliar.IsAbertoWindow<ComplementoWindow>())
            {
                Application.Current.Windows.OfType<ComplementoWindow>().FirstOrDefault().Close();
            }
            new ComplementoWindow(Permissao, registro).Show();
        }

        private void dgObservacoes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgObservacoes.SelectedItem is not Observacao registro)
            {
                return;
            }
            if (Auxiliar.IsAbertoWindow<ObservacaoWindow>())
            {
                Application.Current.Windows.OfType<ObservacaoWindow>().FirstOrDefault().Close();
            }
            new ObservacaoWindow(Permissao, registro).Show();
        }

        private void btnFavoritar_Click(object sender, RoutedEventArgs e)
        {
            // Reads the current state from the icon colour itself: the white brush means the
            // screen is not a favourite yet.
            if (iconFavoritar.Foreground.ToString().Equals("#FFFFFFFF"))
            {
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFF00");
            }
            else
            {
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFFFF");
            }
            // The flag is flipped after the colour so both change together, and the new value is
            // saved before the main menu is reloaded to show it.
            Permissao.isFavorito = !Permissao.isFavorito;
            PermissoesMenuDAO.GravarFavorito(Permissao);
            if (Auxiliar.IsAbertoWindow<MainWindow>())
            {
                Functions.Functions.ObterWindow<MainWindow>().CarregarMenu();
            }
        }

        private void btnOrdemExibicao_Click(object sender, RoutedEventArgs e)
        {
            if (Auxiliar.IsAbertoWindow<OrdemExibicaoWindow>())
            {
                Application.Current.Windows.OfType<OrdemExibicaoWindow>().FirstOrDefault().Close();
            }
            // Passes the complement-type entity so the order window edits its display order. That
            // order is the first sort key for the types grid in ListarRegistros.
            new OrdemExibicaoWindow(typeof(TipoComplemento)).Show();
        }

        #endregion

        #region Métodos

        private void VerificarPermissoesUsuario()
        {
            if (Permissao.isFavorito)
            {
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFF00");
            }
            if (!Permissao.isAlterar)
            {
                // Without the edit right, all three "new" buttons are disabled at once.
                btnNovoTipo.IsEnabled = btnNovoComplemento.IsEnabled = btnNovaObservacao.IsEnabled = false;
            }
        }

        public void ListarRegistros()
        {
            // Types are sorted by display order first and then by name, and the result is copied
            // into a list. For example, orders 1, 1, 2 with names "B", "A", "C" display as A, B,
            // C.
            dgTiposComplementos.ItemsSource = TiposComplementosDAO.Listar().OrderBy(t => t.OrdemExibicao).ThenBy(t => t.NomeTipoComplemento).ToList();
            dgComplementos.ItemsSource = ComplementosDAO.Listar();
            dgObservacoes.ItemsSource = ObservacoesDAO.Listar();
            // Assigning a new ItemsSource gives a new default view with no filter, so each search
            // is applied again to keep the current text in force after a reload.
            PesquisarRegistrosComplementos();
            PesquisarRegistrosObservacoes();
            PesquisarRegistrosTiposComplementos();
        }

        private void PesquisarRegistrosTiposComplementos()
        {
            ICollectionView listaRegistros = CollectionViewSource.GetDefaultView(dgTiposComplementos.ItemsSource);
            // The search text is trimmed, stripped of accents and lowercased. Text made only of
            // spaces becomes empty, which removes the filter.
            var pesquisa = txtPesquisaTiposComplementos.Text.Trim().RemoverAcentos().ToLower();
            if (pesquisa.Equals(string.Empty))
            {
                listaRegistros.Filter = null;
                return;
            }
            listaRegistros.Filter = o =>
            {
                var registro = o as TipoComplemento;
                // The name is lowercased and stripped of accents the same way, so typing "sao"
                // finds "São". The code is matched as text, so typing "12" also finds codes 112
                // and 120.
                return registro.NomeTipoComplemento.ToLower().RemoverAcentos().Contains(pesquisa)
                || registro.CodigoTipoComplemento.ToString().Contains(pesquisa);
            };
        }

        private void PesquisarRegistrosComplementos()
        {
            ICollectionView listaRegistros = CollectionViewSource.GetDefaultView(dgComplementos.ItemsSource);
            var pesquisa = txtPesquisaComplementos.Text.Trim().RemoverAcentos().ToLower();
            if (pesquisa.Equals(string.Empty))
            {
                listaRegistros.Filter = null;
                return;
            }
            listaRegistros.Filter = o =>
            {
                var registro = o as Complemento;
                // A complement also matches by the name of its type, so searching a type name
                // lists every complement of that type. This line reads TipoComplemento on each
                // record.
                return registro.NomeComplemento.ToLower().RemoverAcentos().Contains(pesquisa)
                || registro.TipoComplemento.NomeTipoComplemento.ToLower().RemoverAcentos().Contains(pesquisa)
                || registro.CodigoComplemento.ToString().Contains(pesquisa);
            };
        }

        private void PesquisarRegistrosObservacoes()
        {
            ICollectionView listaRegistros = CollectionViewSource.GetDefaultView(dgObservacoes.ItemsSource);
            // Uses the same rules as the other searches. An empty query clears the filter instead
            // of matching everything.
            var pesquisa = txtPesquisaObervacoes.Text.Trim().RemoverAcentos().ToLower();
            if (pesquisa.Equals(string.Empty))
            {
                listaRegistros.Filter = null;
                return;
            }
            listaRegistros.Filter = o =>
            {
                var registro = o as Observacao;
                // An observation matches by its name (lowercased, accents removed) or by any run
                // of digits inside its code.
                return registro.NomeObservacao.ToLower().RemoverAcentos().Contains(pesquisa)
                || registro.CodigoObservacao.ToString().Contains(pesquisa);
            };
        }

        private void txtPesquisaTiposComplementos_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, replacing the filter on the current view.
            PesquisarRegistrosTiposComplementos();
        }

        private void txtPesquisaComplementos_TextChanged(object sender, TextChangedEventArgs e)
        {
            PesquisarRegistrosComplementos();
        }

        private void txtPesquisaObervacoes_TextChanged(object sender, TextChangedEventArgs e)
        {
            PesquisarRegistrosObservacoes();
        }

        private void AdicionarTipoComplemento()
        {
            if (Auxiliar.IsAbertoWindow<TipoComplementoWindow>())
            {
                Application.Current.Windows.OfType<TipoComplementoWindow>().FirstOrDefault().Close();
            }
            // A new, empty entity is passed so the editor opens in create mode with the same
            // permission entry. The main list is not refreshed here, and F5 reloads it.
            new TipoComplementoWindow(Permissao, new TipoComplemento()).Show();
        }

        private void AdicionarComplemento()
        {
            if (Auxiliar.IsAbertoWindow<ComplementoWindow>())
            {
                Application.Current.Windows.OfType<ComplementoWindow>().FirstOrDefault().Close();
            }
            // Follows the same pattern for complements: any open complement editor is closed
            // before a blank one opens.
            new ComplementoWindow(Permissao, new Complemento()).Show();
        }

        private void AdicionarObservacao()
        {
            if (Auxiliar.IsAbertoWindow<ObservacaoWindow>())
            {
                Application.Current.Windows.OfType<ObservacaoWindow>().FirstOrDefault().Close();
            }
            // Follows the same pattern for observations: any open observation editor is closed
            // before a blank one opens.
            new ObservacaoWindow(Permissao, new Observacao()).Show();
        }

        #endregion
    }
}
