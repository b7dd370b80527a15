/*
 * Creates one category group in a dialog opened with ShowDialog. GravarRegistro checks the name,
 * fills Grupo from the fields and saves it through CategoriasDAO.GravarGrupo. It then reads the
 * new code from Connection.RecuperarAutoIncrement and sets DialogResult to true, which closes the
 * window and lets the caller read Grupo.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Cadastros
{
    /// <summary>Cria um grupo de categorias; com DialogResult true, Grupo é o grupo gravado.</summary>
    public partial class GrupoWindow : MetroWindow
    {
        public CategoriaGrupo Grupo { get; private set; } = new();

        public GrupoWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => txtNomeGrupo.Focus();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F3)
                GravarRegistro();
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e) => GravarRegistro();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void GravarRegistro()
        {
            if (string.IsNullOrWhiteSpace(txtNomeGrupo.Text))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:\n• Nome do Grupo", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            Grupo.NomeGrupo = txtNomeGrupo.Text.Trim();
            // The enum value is the combo index plus one: the first item gives 1. The combo items
            // therefore have to follow the enum's order.
            Grupo.TipoCobranca = (TipoCobrancaMercadoriasAdicionais)(cboTipoCobranca.SelectedIndex + 1);
            Grupo.QuantidadeMaximaAdicional = Auxiliar.IsInt(txtQuantidadeMaximaAdicional.Text);
            if (!CategoriasDAO.GravarGrupo(Grupo))
                return;
            // Read right after the insert so it gets that insert's value; when the save fails, the
            // method returns first and the window stays open.
            Grupo.CodigoGrupo = Connection.RecuperarAutoIncrement();
            DialogResult = true;
        }
    }
}
