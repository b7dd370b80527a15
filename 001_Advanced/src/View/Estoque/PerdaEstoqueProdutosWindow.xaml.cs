/*
 * Records a stock loss as a saída: the window loads one choice per row of
 * ListarMercadoriasTamanhos into the combo box, the user builds an in-memory Itens list, and
 * GravarRegistro writes a Saida header plus one Saida.Item per entry. Saida and Itens are the
 * shared state. NovoRegistro replaces both and resets the form, and it runs on load, so the window
 * opens blank. A nonzero Saida.CodigoSaida marks a saved loss: it locks adding and removing items,
 * enables deletion, and ExcluirRegistro deletes that saída and starts over.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Estoque
{
    /// <summary>
    /// Lógica interna para PerdaEstoqueProdutosWindow.xaml
    /// </summary>
    public partial class PerdaEstoqueProdutosWindow
    {
        /// <summary>Uma mercadoria (no seu tamanho) da lista e da grade; a perda grava uma saída com estes itens.</summary>
        public class ItemPerda
        {
            public int CodigoMercadoria { get; set; }
            public string NomeMercadoria { get; set; } = string.Empty;
            public string Tamanho { get; set; } = string.Empty;
            public decimal Quantidade { get; set; }
            /// <summary>
            /// Gives the display text for an entry, e.g. NomeMercadoria "Camisa" with Tamanho "M"
            /// gives "Camisa (M)", and an empty Tamanho gives the name alone.
            /// </summary>
            public override string ToString() => string.IsNullOrEmpty(Tamanho) ? NomeMercadoria : $"{NomeMercadoria} ({Tamanho})";
        }

        /// <summary>
        /// CodigoSaida stays 0 until GravarRegistro stores the header, and the remove and delete
        /// handlers test it to tell an unsaved loss from a saved one.
        /// </summary>
        private Saida Saida { get; set; } = new Saida();
        /// <summary>
        /// After each change the grid is given a new copy made with ToList, so it sees a different
        /// list instance.
        /// </summary>
        private List<ItemPerda> Itens { get; set; } = new List<ItemPerda>();

        public PerdaEstoqueProdutosWindow()
        {
            InitializeComponent();
        }

        private void btnAddMercadoria_Click(object sender, RoutedEventArgs e)
        {
            // Rejects a missing selection or a quantity that IsDecimal reads as zero or less.
            if (cboMercadoria.SelectedItem is not ItemPerda mercadoria || Auxiliar.IsDecimal(txtQuantidade.Text) <= 0)
            {
                Auxiliar.ExibirMensagem("Informe a mercadoria e a quantidade.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            // Adds a copy rather than the combo entry so each line keeps its own Quantidade; there
            // is no duplicate check, so the same mercadoria can appear on several lines.
            Itens.Add(new ItemPerda { CodigoMercadoria = mercadoria.CodigoMercadoria, NomeMercadoria = mercadoria.NomeMercadoria, Tamanho = mercadoria.Tamanho, Quantidade = Auxiliar.IsDecimal(txtQuantidade.Text) });
            dgMercadorias.ItemsSource = Itens.ToList();
            cboMercadoria.SelectedIndex = -1;
            cboMercadoria.Text = txtQuantidade.Text = string.Empty;
            cboMercadoria.Focus();
        }
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistro();
        }

        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRegistro();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reformats a typed quantity to three decimals when the box loses focus, and leaves an
            // empty box empty.
            txtQuantidade.Text = txtQuantidade.Text.Equals(string.Empty) ? string.Empty : Auxiliar.IsDecimal(txtQuantidade.Text).ToString("N3");
        }

        private void cboMercadoria_LostFocus(object sender, RoutedEventArgs e)
        {
            // Lets the user type a code: a nonzero integer selects the first entry with that
            // CodigoMercadoria, which is the first tamanho listed for it, or sets the selection to
            // null if none matches.
            var codigo = Auxiliar.IsInt(cboMercadoria.Text);
            if (!codigo.Equals(0))
                cboMercadoria.SelectedItem = cboMercadoria.Items.Cast<ItemPerda>().FirstOrDefault(m => m.CodigoMercadoria.Equals(codigo));

            // Text that does not end in a selection is discarded, so only listed entries can be
            // added.
            if (cboMercadoria.SelectedIndex.Equals(-1))
                cboMercadoria.Text = string.Empty;
        }

        private void cboMercadoria_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the selection to -1 also raises this event, and the type check ignores it.
            if (cboMercadoria.SelectedItem is ItemPerda)
                txtQuantidade.Focus();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                Close();
            else if (e.Key.Equals(Key.F2))
                NovoRegistro();
            else if (e.Key.Equals(Key.F3))
                GravarRegistro();
            else if (e.Key.Equals(Key.F4))
                ExcluirRegistro();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Each returned row becomes one entry, with its CodigoTamanho kept as Tamanho and
            // Quantidade left at 0.
            cboMercadoria.ItemsSource = MercadoriasDAO.ListarMercadoriasTamanhos()
                .Select(m => new ItemPerda { CodigoMercadoria = m.CodigoMercadoria, NomeMercadoria = m.NomeMercadoria, Tamanho = m.CodigoTamanho }).ToList();
            NovoRegistro();
        }

        private void btnExcluirMercadoria_Click(object sender, RoutedEventArgs e)
        {
            // Removal is allowed only before saving, and the entry is taken from the clicked
            // button's DataContext, which is its grid row.
            if (Saida.CodigoSaida != 0 || (sender as Button)?.DataContext is not ItemPerda item)
                return;

            // The grid's copy holds the same ItemPerda objects as Itens, so Remove finds the row
            // by reference.
            Itens.Remove(item);
            dgMercadorias.ItemsSource = Itens.ToList();
        }

        private void NovoRegistro()
        {
            Title = "Perda de Estoque de Produtos";
            Saida = new Saida();
            Itens = new List<ItemPerda>();
            txtCodigoPromocao.Text = txtCodigoPromocao_Copy.Text = txtDescricao.Text = txtQuantidade.Text = cboMercadoria.Text = string.Empty;
            cboMercadoria.SelectedIndex = -1;
            dtpDataVencimento.SelectedDate = null;
            dgMercadorias.ItemsSource = null;
            btnGravar.IsEnabled = btnAddMercadoria.IsEnabled = true;
            btnExcluir.IsEnabled = false;
            txtDescricao.Focus();
        }

        /// <summary>Grava a perda como uma saída (como o ajuste de estoque da mercadoria) com um item por mercadoria.</summary>
        private void GravarRegistro()
        {
            // The disabled button also blocks F3, so a saved loss is not written a second time.
            if (!btnGravar.IsEnabled)
                return;

            if (txtDescricao.Text.Trim().Equals(string.Empty) || Itens.Count.Equals(0))
            {
                Auxiliar.ExibirMensagem("Informe a descrição e as mercadorias da perda.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            // The Observacao for description "Avaria" with no date is "Perda de Estoque. Avaria";
            // a chosen date adds " Vencimento: " in dd/MM/yyyy form.
            Saida = new Saida
            {
                DataHoraSaida = DateTime.Now,
                Observacao = $"Perda de Estoque. {txtDescricao.Text.Trim()}" + (dtpDataVencimento.SelectedDate.HasValue ? $" Vencimento: {dtpDataVencimento.SelectedDate.Value:dd/MM/yyyy}" : string.Empty)
            };
            // If the header is not written, no items are written either.
            if (!SaidasDAO.Gravar(Saida, true))
                return;

            // The code is read from the connection right after the header insert and must be set
            // before the items, which refer to this Saida.
            Saida.CodigoSaida = Connection.RecuperarAutoIncrement();
            foreach (var item in Itens)
            {
                // Preco and PrecoCusto come from the default price table for this mercadoria and
                // tamanho at the time of saving.
                var preco = TabelasPrecoDAO.RecuperarMercadoria(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, item.CodigoMercadoria, item.Tamanho);
                SaidasDAO.GravarItem(new Saida.Item
                {
                    Saida = Saida,
                    Mercadoria = new Mercadoria { CodigoMercadoria = item.CodigoMercadoria },
                    RegistroTamanho = item.Tamanho,
                    Quantidade = item.Quantidade,
                    Preco = preco.Preco,
                    PrecoCusto = preco.PrecoCusto,
                    Usuario = Parametros.Usuario
                }, true);
            }

            Title = $"Perda de Estoque #{Saida.CodigoSaida}";
            txtCodigoPromocao.Text = Saida.CodigoSaida.ToString();
            txtCodigoPromocao_Copy.Text = Saida.DataHoraSaida.ToString();
            // Locks editing after saving, leaving only deletion available.
            btnGravar.IsEnabled = btnAddMercadoria.IsEnabled = false;
            btnExcluir.IsEnabled = true;
            Auxiliar.ExibirMensagem($"Saída no estoque gerada com sucesso!\nCódigo da Saída: {Saida.CodigoSaida}", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso);
        }

        private void ExcluirRegistro()
        {
            // Needs a saved loss; F4 reaches here even when the button is disabled, so both checks
            // are needed.
            if (!btnExcluir.IsEnabled || Saida.CodigoSaida.Equals(0))
                return;

            if (!Auxiliar.ExibirMensagem($"Confirma excluir a perda {Saida.CodigoSaida}?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                return;

            SaidasDAO.Excluir(Saida);
            NovoRegistro();
        }
    }
}
