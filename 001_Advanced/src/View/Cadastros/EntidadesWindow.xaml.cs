/*
 * Lists entities and opens them in EntidadeWindow. The constructor stores the menu permission,
 * using an empty one when it is null, and enables New only with isAlterar. ListarRegistros binds
 * EntidadesDAO.Listar(0) to the grid and reapplies the search. AbrirRegistro closes any open
 * EntidadeWindow before opening another, and refuses a new entity when New is disabled.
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
    /// <summary>A lista de entidades (clientes, fornecedores, entregadores): pesquisa, abre a entidade com duplo clique e cria uma nova.</summary>
    public partial class EntidadesWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }

        public EntidadesWindow(PermissaoMenu permissao)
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
                AbrirRegistro(new Entidade());
            else if (e.Key == Key.F5)
                ListarRegistros();
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e) => AbrirRegistro(new Entidade());

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e) => PesquisarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgRegistros.SelectedItem is Entidade entidade)
                AbrirRegistro(entidade);
        }

        public void ListarRegistros()
        {
            // The filter lives on this source's default view, so it is reapplied after each
            // reload.
            dgRegistros.ItemsSource = EntidadesDAO.Listar(0);
            PesquisarRegistros();
        }

        private void PesquisarRegistros()
        {
            ICollectionView lista = CollectionViewSource.GetDefaultView(dgRegistros.ItemsSource);
            string pesquisa = txtPesquisa.Text.Trim().RemoverAcentos().ToLower();
            // The name and corporate name ignore accents and case. Code, CPF/CNPJ and mobile are
            // compared as plain substrings, so a CPF/CNPJ stored with punctuation is found only by
            // a search that includes it. A null mobile counts as empty.
            lista.Filter = pesquisa.Equals(string.Empty) ? null : o => o is Entidade en
                && (en.NomeEntidade.RemoverAcentos().ToLower().Contains(pesquisa) || en.RazaoSocial.RemoverAcentos().ToLower().Contains(pesquisa)
                    || en.CodigoEntidade.ToString().Contains(pesquisa) || en.CpfCnpj.Contains(pesquisa) || (en.Celular ?? string.Empty).Contains(pesquisa));
        }

        private void AbrirRegistro(Entidade entidade)
        {
            // Code 0 marks a new entity; existing ones open even without the change right.
            if (entidade.CodigoEntidade == 0 && !btnNovo.IsEnabled) return;
            Functions.Functions.ObterWindow<EntidadeWindow>()?.Close();
            new EntidadeWindow(Permissao, entidade).Show();
        }
    }
}
