/*
 * Lists goods, supplies included, as MercadoriaMin rows and opens them in MercadoriaWindow. The
 * permission from the constructor, an empty one when null, enables New only with isAlterar, and
 * AbrirRegistro uses that button state to refuse new goods. Each open first closes any
 * MercadoriaWindow already open.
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
    /// <summary>A lista de mercadorias (insumos incluídos): pesquisa, abre a mercadoria com duplo clique e cria uma nova.</summary>
    public partial class MercadoriasWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }

        public MercadoriasWindow(PermissaoMenu permissao)
        {
            InitializeComponent();
            Permissao = permissao ?? new PermissaoMenu();
            btnNovo.IsEnabled = Permissao.isAlterar;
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
                AbrirRegistro(new Mercadoria());
            else if (e.Key == Key.F5)
                ListarRegistros();
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e) => AbrirRegistro(new Mercadoria());

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e) => PesquisarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The grid holds MercadoriaMin rows, so only the code is passed on, inside a new
            // Mercadoria whose other fields keep their defaults.
            if (dgRegistros.SelectedItem is MercadoriaMin mercadoria)
                AbrirRegistro(new Mercadoria { CodigoMercadoria = mercadoria.CodigoMercadoria });
        }

        public void ListarRegistros()
        {
            dgRegistros.ItemsSource = MercadoriasDAO.ListarMin(true, true, true);
            // Reapplies the search to the new source's default view; without this, a reload would
            // show every row.
            PesquisarRegistros();
        }

        private void PesquisarRegistros()
        {
            ICollectionView lista = CollectionViewSource.GetDefaultView(dgRegistros.ItemsSource);
            string pesquisa = txtPesquisa.Text.Trim().RemoverAcentos().ToLower();
            // The name ignores accents and case, and the code matches as a substring, so "5" finds
            // 5, 15 and 50.
            lista.Filter = pesquisa.Equals(string.Empty) ? null : o => o is MercadoriaMin m
                && (m.NomeMercadoria.RemoverAcentos().ToLower().Contains(pesquisa) || m.CodigoMercadoria.ToString().Contains(pesquisa));
        }

        /// <summary>Abre a mercadoria (MercadoriaWindow a recupera pelo código).</summary>
        private void AbrirRegistro(Mercadoria mercadoria)
        {
            // Code 0 means a new item. Existing goods open even without the change right, and the
            // permission is passed on to MercadoriaWindow.
            if (mercadoria.CodigoMercadoria == 0 && !btnNovo.IsEnabled) return;
            Functions.Functions.ObterWindow<MercadoriaWindow>()?.Close();
            new MercadoriaWindow(Permissao, mercadoria).Show();
        }
    }
}
