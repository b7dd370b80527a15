/*
 * Edits delivery districts in a grid and adds new ones. ListarRegistros reloads Bairros from
 * BairrosDAO, binds the grid to that same list and reapplies the search. Because the grid is bound
 * to Bairros, cell edits change its objects, and GravarRegistros saves each one and then reloads.
 * New districts always go into the default city from the settings.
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
    /// <summary>Os bairros de entrega com sua taxa: altera a taxa e a habilitação, e adiciona bairros na cidade padrão.</summary>
    public partial class BairrosWindow : MetroWindow
    {
        /// <summary>
        /// Source of the grid; GravarRegistros saves every item here, including the ones hidden by
        /// the search.
        /// </summary>
        private List<Bairro> Bairros { get; set; } = new();

        public BairrosWindow()
        {
            InitializeComponent();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e) => ListarRegistros();

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F3)
                GravarRegistros();
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e) => GravarRegistros();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e) => PesquisarRegistros();

        private void btnAdicionar_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtNomeBairro.Text)) return;
            // A code of 0 means no default city is set, so adding stops with a warning.
            if (Parametros.Configuracao.CidadePadrao.CodigoCidade == 0)
            {
                Auxiliar.ExibirMensagem("Defina a cidade padrão em Configurações antes de adicionar bairros.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            var bairro = new Bairro(txtNomeBairro.Text.Trim(), Auxiliar.IsDecimal(txtValorTaxaEntregaDelivery.Text), true, Parametros.Configuracao.CidadePadrao);
            if (BairrosDAO.Gravar(bairro))
            {
                // The fields are cleared and the list reloaded only after a successful save, so a
                // failed save keeps what was typed.
                txtNomeBairro.Text = txtValorTaxaEntregaDelivery.Text = string.Empty;
                ListarRegistros();
            }
        }

        public void ListarRegistros()
        {
            Bairros = BairrosDAO.Listar();
            dgRegistros.ItemsSource = Bairros;
            PesquisarRegistros();
        }

        private void PesquisarRegistros()
        {
            // Filters the default view of the grid's source, so only the shown rows change and
            // Bairros keeps every item.
            ICollectionView lista = CollectionViewSource.GetDefaultView(dgRegistros.ItemsSource);
            string pesquisa = txtPesquisa.Text.Trim().RemoverAcentos().ToLower();
            // Accents and case are ignored on both sides; an empty search removes the filter.
            lista.Filter = pesquisa.Equals(string.Empty) ? null : o => o is Bairro b && b.NomeBairro.RemoverAcentos().ToLower().Contains(pesquisa);
        }

        private void GravarRegistros()
        {
            // Commits a row still being edited, so its values reach Bairros before the loop saves
            // them.
            dgRegistros.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (Bairro bairro in Bairros)
                BairrosDAO.Gravar(bairro);
            Auxiliar.ExibirMensagem("Registros gravados com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);
            ListarRegistros();
        }
    }
}
