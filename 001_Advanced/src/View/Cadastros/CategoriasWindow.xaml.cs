/*
 * Lists categories and opens them for editing. The constructor stores the menu permission, using
 * an empty one when it is null, and ties the New and display-order buttons to its isAlterar flag.
 * AbrirRegistro reads btnNovo.IsEnabled to refuse new categories without that right. Double-click,
 * F2 and the New button each open a category, and each open first closes any category window
 * already open, so only one stays open.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Advanced.View.Cadastros
{
    /// <summary>A lista de categorias: pesquisa, abre a categoria com duplo clique, cria uma nova e ordena a exibição.</summary>
    public partial class CategoriasWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }

        public CategoriasWindow(PermissaoMenu permissao)
        {
            InitializeComponent();
            Permissao = permissao ?? new PermissaoMenu();
            // btnNovo's state set here is what AbrirRegistro checks later.
            btnNovo.IsEnabled = btnOrdemExibicao.IsEnabled = Permissao.isAlterar;
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ListarRegistros();
            txtPesquisa.Focus();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F2)
                AbrirRegistro(new Categoria());
            else if (e.Key == Key.F5)
                ListarRegistros();
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e) => AbrirRegistro(new Categoria());

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void btnOrdemExibicao_Click(object sender, RoutedEventArgs e)
        {
            // Closes an open display-order window before showing a new one for Categoria.
            Functions.Functions.ObterWindow<OrdemExibicaoWindow>()?.Close();
            new OrdemExibicaoWindow(typeof(Categoria)).Show();
        }

        private void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e) => PesquisarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgRegistros.SelectedItem is Categoria categoria)
                AbrirRegistro(categoria);
        }

        public void ListarRegistros()
        {
            // A new source gets its own default view, so the search filter is applied again right
            // after.
            dgRegistros.ItemsSource = CategoriasDAO.Listar();
            PesquisarRegistros();
        }

        private void PesquisarRegistros()
        {
            ICollectionView lista = CollectionViewSource.GetDefaultView(dgRegistros.ItemsSource);
            string pesquisa = txtPesquisa.Text.Trim().RemoverAcentos().ToLower();
            // Matches the name without accents or case, or the code as text; a search for "12"
            // finds codes 12 and 112.
            lista.Filter = pesquisa.Equals(string.Empty) ? null : o => o is Categoria c
                && (c.NomeCategoria.RemoverAcentos().ToLower().Contains(pesquisa) || c.CodigoCategoria.ToString().Contains(pesquisa));
        }

        private void AbrirRegistro(Categoria categoria)
        {
            // Code 0 marks a new category; an existing one opens even without the change right.
            if (categoria.CodigoCategoria == 0 && !btnNovo.IsEnabled) return;
            Functions.Functions.ObterWindow<CategoriaWindow>()?.Close();
            new CategoriaWindow(Permissao, categoria).Show();
        }
    }
}
