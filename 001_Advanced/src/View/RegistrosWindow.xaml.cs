/*
 * Lists the records of one registry type in a grid, filters them as the user types, opens a record
 * on double click, and creates a new one with F2 or the Novo button. The static Cadastros table
 * tells, for each entity type, how to list it, which properties fill the code and name columns,
 * and which edit window to open. Registro looks up the entry for Tipo on every use.
 * ListarRegistros loads the grid and then reapplies the current search. AbrirRegistro closes any
 * other window of the same class before showing the one it built.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Advanced.View.Cadastros;
using Advanced.View.Financeiro;
using Advanced.View.Fiscal;
using MahApps.Metro.Controls;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Advanced.View
{
    /// <summary>A lista de registros de um cadastro (Tipo): pesquisa, abre o registro com duplo clique e cria um novo.</summary>
    public partial class RegistrosWindow : MetroWindow
    {
        /// <summary>Como listar, mostrar e abrir os registros de cada tipo.</summary>
        private record Cadastro(Func<IEnumerable> Listar, string Codigo, string Nome, Func<PermissaoMenu, object, Window> Abrir);

        /// <summary>
        /// Keyed by the Type given to the constructor. The Operacao factory fetches the full record
        /// by code when the grid row is an OperacaoMin but not an Operacao; every other factory
        /// just casts the row to its type.
        /// </summary>
        private static readonly Dictionary<Type, Cadastro> Cadastros = new()
        {
            [typeof(Usuario)] = new(UsuariosDAO.Listar, "CodigoUsuario", "NomeUsuario", (p, r) => new UsuarioWindow(p, (Usuario)r)),
            [typeof(Promocao)] = new(PromocoesDAO.Listar, "CodigoPromocao", "Descricao", (p, r) => new PromocaoWindow(p, (Promocao)r)),
            [typeof(Caixa)] = new(CaixasDAO.Listar, "CodigoCaixa", "NomeCaixa", (p, r) => new CaixaWindow(p, (Caixa)r)),
            [typeof(FormaPagamento)] = new(() => FormasPagamentoDAO.Listar(), "CodigoFormaPagamento", "NomeFormaPagamento", (p, r) => new FormaPagamentoWindow(p, (FormaPagamento)r)),
            [typeof(Operadora)] = new(OperadorasDAO.Listar, "CodigoOperadora", "NomeOperadora", (p, r) => new OperadoraWindow(p, (Operadora)r)),
            [typeof(TabelaPreco)] = new(TabelasPrecoDAO.Listar, "CodigoTabelaPreco", "NomeTabelaPreco", (p, r) => new TabelaPrecoWindow(p, (TabelaPreco)r)),
            [typeof(Operacao)] = new(OperacoesDAO.Listar, "CodigoOperacao", "NomeOperacao",
                (p, r) => new OperacaoWindow(p, r is OperacaoMin min && r is not Operacao ? OperacoesDAO.Recuperar(min.CodigoOperacao.ToString()) : (Operacao)r)),
            [typeof(Unidade)] = new(UnidadesDAO.Listar, "CodigoUnidade", "NomeUnidade", (p, r) => new UnidadeWindow(p, (Unidade)r)),
        };

        public Type Tipo { get; }
        private PermissaoMenu Permissao { get; }
        /// <summary>
        /// Dictionary indexer: a Tipo absent from Cadastros throws KeyNotFoundException, first hit
        /// in the constructor's column bindings.
        /// </summary>
        private Cadastro Registro => Cadastros[Tipo];

        public RegistrosWindow(PermissaoMenu permissao, Type tipo)
        {
            InitializeComponent();
            // A null permission becomes a default PermissaoMenu, so the NomeMenu and
            // isNovoRegistro reads below do not throw on null; a blank NomeMenu leaves the title
            // unchanged.
            Permissao = permissao ?? new PermissaoMenu();
            Tipo = tipo;
            if (!string.IsNullOrWhiteSpace(Permissao.NomeMenu))
                Title = Permissao.NomeMenu;
            // The columns bind by the property names from the table, e.g. CodigoUsuario and
            // NomeUsuario when Tipo is Usuario.
            colCodigo.Binding = new Binding(Registro.Codigo);
            colNome.Binding = new Binding(Registro.Nome);
            // NovoRegistro checks this same IsEnabled, so the permission also blocks F2.
            btnNovo.IsEnabled = Permissao.isNovoRegistro;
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
                NovoRegistro();
            else if (e.Key == Key.F5)
                ListarRegistros();
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e) => NovoRegistro();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void txtPesquisa_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) => PesquisarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgRegistros.SelectedItem is not null)
                AbrirRegistro(dgRegistros.SelectedItem);
        }

        /// <summary>Relista os registros do tipo (chamado também pelas janelas do registro depois de gravar, excluir ou liberar).</summary>
        public void ListarRegistros()
        {
            try
            {
                // A new ItemsSource gets a new default view with no filter, so PesquisarRegistros
                // must run after each reload to keep the typed search applied.
                dgRegistros.ItemsSource = Registro.Listar().Cast<object>().ToList();
                PesquisarRegistros();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        private void PesquisarRegistros()
        {
            // TextChanged can fire before the first load; with no items there is no view to
            // filter.
            if (dgRegistros.ItemsSource is null) return;
            ICollectionView lista = CollectionViewSource.GetDefaultView(dgRegistros.ItemsSource);
            string pesquisa = txtPesquisa.Text.Trim().RemoverAcentos().ToLower();
            // An empty or all-blank search removes the filter and shows every record.
            if (pesquisa.Equals(string.Empty))
            {
                lista.Filter = null;
                return;
            }
            // The code is matched lowercased but not accent-stripped, while the name is also
            // accent-stripped. Typing "joao" matches "João"; typing "1" matches codes 1, 10 and
            // 21, as a substring match.
            lista.Filter = o => Valor(o, Registro.Codigo).Contains(pesquisa) || Valor(o, Registro.Nome).RemoverAcentos().ToLower().Contains(pesquisa);
        }

        /// <summary>
        /// Reads the property by name via reflection; a missing property or null value gives an
        /// empty string, which never contains a non-empty search.
        /// </summary>
        private static string Valor(object registro, string propriedade) =>
            registro.GetType().GetProperty(propriedade)?.GetValue(registro)?.ToString()?.ToLower() ?? string.Empty;

        private void NovoRegistro()
        {
            if (!btnNovo.IsEnabled) return;
            // Activator.CreateInstance needs a public parameterless constructor on Tipo; the blank
            // object goes to the same factory used to open existing rows.
            AbrirRegistro(Activator.CreateInstance(Tipo));
        }

        private void AbrirRegistro(object registro)
        {
            Window janela = Registro.Abrir(Permissao, registro);
            // The window list is copied with ToList before closing, since Close changes
            // Application.Current.Windows during the loop; the new window is excluded so it is not
            // closed with the rest.
            foreach (Window aberta in Application.Current.Windows.OfType<Window>().Where(w => w != janela && w.GetType() == janela.GetType()).ToList())
                aberta.Close();
            janela.Show();
        }
    }
}
