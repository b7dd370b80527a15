/*
 * A MahApps window that edits one TipoComplemento record handed in by the caller, together with
 * its links to categories. On load it applies the user's PermissaoMenu, then shows the record if
 * it has a code or starts a blank one. Saving copies the form into the shared TipoComplemento
 * object, writes it through TiposComplementosDAO, takes the generated code for a new record and
 * then rewrites the checked categories. VerificarExclusaoLiberacao runs after every state change
 * to match buttons and field locks to whether the record is deleted. Esc, F2, F3 and F4 reach the
 * same methods as the buttons.
 */
using MahApps.Metro.Controls;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Collections.Generic;

using P = Advanced.Domain.Entities.Parametros;

using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;

using Advanced.Repository;
using Advanced.Repository.Cadastros;

using Advanced.Functions;

namespace Advanced.View.Cadastros
{
    /// <summary>
    /// Lógica interna para TipoComplementoWindow.xaml
    /// </summary>
    public partial class TipoComplementoWindow : MetroWindow
    {
        #region VARIÁVEIS/PROPRIEDADES

        /// <summary>
        /// Replaced by the constructor argument. isAlterar gates saving and isExcluir gates
        /// deleting.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();

        /// <summary>
        /// The record being edited. A CodigoTipoComplemento of 0 means it has not been saved yet.
        /// LimparCampos swaps in a new instance, so after F2 the caller's object is no longer the
        /// one being edited.
        /// </summary>
        private TipoComplemento TipoComplemento { get; set; } = new TipoComplemento();

        #endregion

        public TipoComplementoWindow(PermissaoMenu permissao, TipoComplemento tipoComplemento)
        {
            InitializeComponent();

            Permissao = permissao;
            TipoComplemento = tipoComplemento;

            // Oculta o campo quando a configuração não permite a utilização
            if (!P.Configuracao.IsPodeUtilizarVellaVik)
            {
                // Hidden keeps the layout space. The checkbox is still read on save, so its
                // current IsChecked value is stored.
                chkComercializavelCliente.Visibility = Visibility.Hidden;
            }

        }

        #region EVENTOS

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();

            // A nonzero code means an existing record to display. Zero means a new one.
            if (TipoComplemento.CodigoTipoComplemento != 0)
            {
                ExibirRegistro();
            }
            else
            {
                NovoRegistro();
            }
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

        /// <summary>
        /// The keys call the same methods as the buttons, so the IsEnabled checks inside
        /// GravarRegistro and ExcluirRegistro also guard the shortcuts. F2 drops unsaved edits
        /// without asking.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (e.Key == Key.F2)
            {
                NovoRegistro();
            }
            else if (e.Key == Key.F3)
            {
                GravarRegistro();
            }
            else if (e.Key == Key.F4)
            {
                ExcluirRegistro();
            }
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        private void txtAcrescimoAposQuantidadeMaximaComplementos_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reformats the value with the pt-BR "N" format, which gives group separators and two
            // decimals: 1234.5 becomes "1.234,50".
            txtAcrescimoAposQuantidadeMaximaComplementos.Text = Auxiliar.IsDecimal(txtAcrescimoAposQuantidadeMaximaComplementos.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        private void dgCategorias_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when the click lands outside a row, so nothing is toggled.
            var item = dgCategorias.SelectedItem as Categoria;

            if (item is null)
            {
                return;
            }

            item.IsMarcado = !item.IsMarcado;

            // Redraws the rows so the toggled IsMarcado shows in the grid.
            dgCategorias.Items.Refresh();
        }

        #endregion

        #region MÉTODOS

        /// <summary>
        /// Both buttons are enabled first and then narrowed by permission. Delete also stays off
        /// for an unsaved record (code 0). The deleted badge is removed here, and
        /// VerificarExclusaoLiberacao adds it back when needed.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            btnGravar.IsEnabled = true;
            btnExcluir.IsEnabled = true;

            if (leftCommands.Items.Contains(btnRegistroExcluido))
            {
                leftCommands.Items.Remove(btnRegistroExcluido);
            }

            if (!Permissao.isAlterar)
            {
                btnGravar.IsEnabled = false;
            }

            if (!Permissao.isExcluir || TipoComplemento.CodigoTipoComplemento == 0)
            {
                btnExcluir.IsEnabled = false;
            }
        }

        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // The button state is the single gate, so F3 respects permissions and deleted records
            // too.
            if (!btnGravar.IsEnabled)
            {
                return;
            }

            if (!ValidarCampos())
            {
                return;
            }

            TipoComplemento.NomeTipoComplemento = txtNomeTipoComplemento.Text;
            TipoComplemento.QuantidadeMaximaComplementos = txtQuantidadeMaximaComplementos.Text.IsInt();
            // IsChecked is a nullable bool. Its ToString gives "True", "False", or an empty string
            // for null, which IsBool then converts.
            TipoComplemento.isComercializavelCliente = chkComercializavelCliente.IsChecked.ToString().IsBool();
            TipoComplemento.AcrescimoAposQuantidadeMaximaComplementos = txtAcrescimoAposQuantidadeMaximaComplementos.Text.IsDecimal();

            if (TiposComplementosDAO.Gravar(TipoComplemento))
            {
                // A new record gets its generated code right after Gravar succeeds. This way the
                // category links below are written against that code instead of 0.
                if (TipoComplemento.CodigoTipoComplemento == 0)
                {
                    TipoComplemento.CodigoTipoComplemento = Connection.RecuperarAutoIncrement();

                    txtCodigoTipoComplemento.Text = TipoComplemento.CodigoTipoComplemento.ToString();
                    Title = $"Tipo de Complemento #{TipoComplemento.CodigoTipoComplemento}";
                }

                // relacionamento com Categorias
                CategoriasDAO.GravarCategoriasTiposComplementos(dgCategorias.Items.Cast<Categoria>().ToList().Where(d => d.IsMarcado).ToList(), TipoComplemento.CodigoTipoComplemento);

                // Keeps an open ComplementosObservacoesWindow list in step with the change.
                if (Auxiliar.IsAbertoWindow<ComplementosObservacoesWindow>())
                {
                    Functions.Functions.ObterWindow<ComplementosObservacoesWindow>().ListarRegistros();
                }

                // Now that the code is nonzero, this re-enables delete if permitted.
                VerificarExclusaoLiberacao();

                if (isExibirMensagem)
                {
                    // Every call in this window uses the default, so the success message always
                    // shows.
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2);
                }
            }

        }

        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled)
            {
                return;
            }

            if (TipoComplemento.CodigoTipoComplemento == 0)
            {
                return;
            }

            // The button's Tag names the action. Its lowercased text goes into the prompt, and it
            // selects between Excluir and Liberar below.
            var acao = btnExcluir.Tag.ToString()!;

            if (!Auxiliar.ExibirMensagem("Confirma " + acao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo))
            {
                return;
            }

            if (acao == P.ACAO_INATIVAR)
            {
                TiposComplementosDAO.Excluir(TipoComplemento);
            }
            else
            {
                TiposComplementosDAO.Liberar(TipoComplemento);
            }

            // Rechecks DataHoraExclusao to swap the delete/release style, the badge and the field
            // locks.
            VerificarExclusaoLiberacao();

            if (Auxiliar.IsAbertoWindow<ComplementosObservacoesWindow>())
            {
                Functions.Functions.ObterWindow<ComplementosObservacoesWindow>().ListarRegistros();
            }
        }

        /// <summary>
        /// Carregar os dados no form a partir do objeto TipoComplemento
        /// </summary>
        private void ExibirRegistro()
        {
            Title = $"Tipo de Complemento #{TipoComplemento.CodigoTipoComplemento}";
            txtCodigoTipoComplemento.Text = TipoComplemento.CodigoTipoComplemento.ToString();
            txtNomeTipoComplemento.Text = TipoComplemento.NomeTipoComplemento;
            txtQuantidadeMaximaComplementos.Text = TipoComplemento.QuantidadeMaximaComplementos.ToString();
            chkComercializavelCliente.IsChecked = TipoComplemento.isComercializavelCliente;
            // Uses the same pt-BR "N" format as the LostFocus handler, so displayed values match
            // typed ones.
            txtAcrescimoAposQuantidadeMaximaComplementos.Text = TipoComplemento.AcrescimoAposQuantidadeMaximaComplementos.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
           
            // Loads the categories for this record's code into the grid.
            ListarCategorias();

            VerificarExclusaoLiberacao();
        }

        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();

            // DateTime.MinValue marks a record that is not deleted.
            if (TipoComplemento.DataHoraExclusao == DateTime.MinValue)
            {
                AlterarBloqueioCampos(true);

                if (leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Remove(btnRegistroExcluido);
                }

                btnExcluir.Style = (Style)FindResource("BotaoExcluir");

                if (Permissao.isAlterar)
                {
                    btnGravar.IsEnabled = true;
                }

            }
            else
            {
                AlterarBloqueioCampos(false);
                // A deleted record is read-only. The delete button turns into a release button.
                btnGravar.IsEnabled = false;

                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Add(btnRegistroExcluido);
                }

                // The badge tooltip shows who deleted the record and when.
                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + TipoComplemento.UsuarioExclusao.NomeUsuario + " EM " + TipoComplemento.DataHoraExclusao.ToString();
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        private void AlterarBloqueioCampos(bool isLiberado)
        {
            // The chained assignment sets all five editable controls to the same value.
            txtNomeTipoComplemento.IsEnabled = txtQuantidadeMaximaComplementos.IsEnabled = chkComercializavelCliente.IsEnabled = txtAcrescimoAposQuantidadeMaximaComplementos.IsEnabled = dgCategorias.IsEnabled = isLiberado;
        }

        private bool ValidarCampos()
        {
            var campos = string.Empty;
            var isValidado = true;

            // Only the name is required. Each missing field adds a bullet line to campos, and a
            // non-empty list blocks saving.
            if (string.IsNullOrWhiteSpace(txtNomeTipoComplemento.Text))
                campos += "\n• Nome do Tipo de Complemento";

            if (!string.IsNullOrWhiteSpace(campos))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + campos, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                isValidado = false;
            }

            return isValidado;
        }

        /// <summary>
        /// Preparar os campos para receber um novo registro 
        /// </summary>
        private void LimparCampos()
        {
            Title = "Novo Tipo do Complemento";
            // The chained assignment clears all four text boxes.
            txtCodigoTipoComplemento.Text = txtNomeTipoComplemento.Text = txtQuantidadeMaximaComplementos.Text = txtAcrescimoAposQuantidadeMaximaComplementos.Text = string.Empty;
            chkComercializavelCliente.IsChecked = false;

            // Code 0 means no existing record, and the list is sorted by OrdemExibicao.
            // ListarCategorias does not sort.
            dgCategorias.ItemsSource = CategoriasDAO.ListarCategoriasTiposComplementos(0).OrderBy(c => c.OrdemExibicao).ToList();


            // A fresh object is created before VerificarExclusaoLiberacao runs, so that check sees
            // code 0 and keeps delete disabled.
            TipoComplemento = new TipoComplemento();

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Preparar os campos e objeto para um novo registro
        /// </summary>
        private void NovoRegistro()
        {
            LimparCampos();
            txtNomeTipoComplemento.Focus();
        }

        private void ListarCategorias()
        {
            // Used for existing records. GravarRegistro later saves only the rows marked
            // IsMarcado.
            dgCategorias.ItemsSource = CategoriasDAO.ListarCategoriasTiposComplementos(TipoComplemento.CodigoTipoComplemento);
        }

        #endregion

    }

}
