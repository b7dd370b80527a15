/*
 * A WPF window for creating, editing, deactivating and reactivating a single Unidade record. On
 * load it applies the caller's PermissaoMenu. It then either shows the passed record or clears the
 * form, depending on whether CodigoUnidade is empty. The buttons and the Escape, F2, F3 and F4
 * keys route to the same Close, NovoRegistro, GravarRegistro and ExcluirRegistro methods. After a
 * save or delete through UnidadesDAO, VerificarExclusaoLiberacao recomputes button, field and
 * badge state from the record's deletion data, and any open RegistrosWindow listing Unidade
 * records is told to reload.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    /// <summary>
    /// Interaction logic for UnidadeWindow.xaml
    /// </summary>
    public partial class UnidadeWindow : MetroWindow
    {
        #region Propriedades

        /// <summary>
        /// The record being shown and edited; LimparCampos replaces it and GravarRegistro fills it
        /// from the text boxes, so every method reads this shared instance.
        /// </summary>
        private Unidade Unidade { get; set; } = new Unidade();
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();

        #endregion

        #region Construtores

        public UnidadeWindow(PermissaoMenu permissao, Unidade unidade)
        {
            // Both values are stored before InitializeComponent, so they are already set when the
            // Loaded handler runs.
            this.Unidade = unidade;
            this.Permissao = permissao;
            InitializeComponent();
        }

        #endregion

        #region Eventos

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();
            // An empty CodigoUnidade marks a record that has not been saved yet, so the form
            // starts blank instead of displaying it.
            if (!this.Unidade.CodigoUnidade.Equals(string.Empty))
            {
                ExibirRegistro();
            }
            else
            {
                NovoRegistro();
            }
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
            else if (e.Key.Equals(Key.F2))
            {
                NovoRegistro();
            }
            else if (e.Key.Equals(Key.F3))
            {
                GravarRegistro();
            }
            else if (e.Key.Equals(Key.F4))
            {
                ExcluirRegistro();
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

        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        #endregion

        #region Funções

        private void VerificarPermissoesUsuario()
        {
            // Starts with both buttons enabled and the deleted badge removed, then turns buttons
            // off by permission; VerificarExclusaoLiberacao calls this first and then layers the
            // deletion state on top.
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

            if (this.leftCommands.Items.Contains(this.btnRegistroExcluido))
            {
                this.leftCommands.Items.Remove(this.btnRegistroExcluido);
            }

            if (!Permissao.isAlterar)
            {
                btnGravar.IsEnabled = false;
            }

            // Delete also stays off for a record with no code, since there is nothing stored to
            // deactivate.
            if (!Permissao.isExcluir || Unidade.CodigoUnidade.Equals(string.Empty))
            {
                btnExcluir.IsEnabled = false;
            }
        }

        private void LimparCampos()
        {
            Title = "Nova Unidade";
            this.txtCodigoUnidade.Text = this.txtNomeUnidade.Text = string.Empty;
            // A fresh instance ensures that later saves and deletes do not act on the previously
            // displayed object.
            Unidade = new Unidade();
            VerificarExclusaoLiberacao();
        }

        private void NovoRegistro()
        {
            LimparCampos();
            txtCodigoUnidade.Focus();
        }

        private void ExibirRegistro()
        {
            this.Title = "Unidade #" + Unidade.CodigoUnidade;
            this.txtCodigoUnidade.Text = this.Unidade.CodigoUnidade.ToString();
            this.txtNomeUnidade.Text = this.Unidade.NomeUnidade;
            VerificarExclusaoLiberacao();
        }

        private void ExcluirRegistro()
        {
            // F4 reaches this method without clicking the button, so the enabled state is checked
            // here as well.
            if (!this.btnExcluir.IsEnabled)
            {
                return;
            }
            if (Unidade.CodigoUnidade.Equals(string.Empty))
            {
                return;
            }
            // The button's Tag supplies both the verb in the confirmation text and the branch
            // taken: ACAO_INATIVAR deactivates through Excluir, and any other value reactivates
            // through Liberar.
            var acao = btnExcluir.Tag.ToString();
            if (!Auxiliar.ExibirMensagem("Confirma " + acao.ToLower() + " o registro?", this.Title,
                MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true))
            {
                return;
            }

            if (acao.Equals(Parametros.ACAO_INATIVAR))
            {
                UnidadesDAO.Excluir(Unidade);
            }
            else
            {
                UnidadesDAO.Liberar(Unidade);
            }
            // Refreshes fields, buttons and badge after the DAO call, then reloads the open
            // Unidade listing window if one exists.
            VerificarExclusaoLiberacao();
            var formRegistros = Application.Current.Windows.OfType<RegistrosWindow>()
                .FirstOrDefault(w => w.Tipo.Equals(typeof(Unidade)));
            formRegistros?.ListarRegistros();
        }

        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // F3 also reaches here without the button, so lacking permission or viewing a deleted
            // record blocks the save.
            if (!this.btnGravar.IsEnabled)
            {
                return;
            }
            else if (!ValidarCampos())
            {
                return;
            }
            // The text is copied into the record only after validation; it stays on the object
            // even when Gravar returns false.
            Unidade.CodigoUnidade = this.txtCodigoUnidade.Text;
            Unidade.NomeUnidade = this.txtNomeUnidade.Text;

            if (UnidadesDAO.Gravar(Unidade))
            {
                Title = "Unidade #" + Unidade.CodigoUnidade;
                var formRegistros = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo.Equals(typeof(Unidade)));
                formRegistros?.ListarRegistros();
                VerificarExclusaoLiberacao();
                // The default of true shows the success message; every call in this window uses
                // that default.
                if (isExibirMensagem)
                {
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", this.Title,
                    MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);
                }
            }

        }

        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();
            // A DataHoraExclusao of DateTime.MinValue means the record is active: fields are
            // unlocked, the button uses the delete style, and Gravar is re-enabled only with
            // isAlterar.
            if (this.Unidade.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);
                if (this.leftCommands.Items.Contains(this.btnRegistroExcluido))
                {
                    this.leftCommands.Items.Remove(this.btnRegistroExcluido);
                }
                this.btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                if (Permissao.isAlterar)
                {
                    btnGravar.IsEnabled = true;
                }
            }
            else
            {
                // For a deleted record, the fields are locked, saving is disabled, the badge is
                // added once, and the button switches to the reactivate style.
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;
                if (!this.leftCommands.Items.Contains(this.btnRegistroExcluido))
                {
                    leftCommands.Items.Add(btnRegistroExcluido);
                }
                // The badge tooltip names the user who deleted the record and the deletion
                // timestamp.
                this.btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Unidade.UsuarioExclusao.NomeUsuario + " EM " + Unidade.DataHoraExclusao;
                this.btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        private void AlterarBloqueioCampos(bool isLiberado)
        {
            this.txtCodigoUnidade.IsEnabled = this.txtNomeUnidade.IsEnabled = isLiberado;
        }

        private bool ValidarCampos()
        {

            string msgCampos = string.Empty;
            bool isCamposValidados = true;

            // Trim makes whitespace-only input count as empty. Each missing field adds a bullet
            // line, so if both fields are blank, one message lists both.
            if (this.txtCodigoUnidade.Text.Trim().Equals(string.Empty))
            {
                msgCampos += "\n• Código da Unidade";
            }
            if (this.txtNomeUnidade.Text.Trim().Equals(string.Empty))
            {
                msgCampos += "\n• Nome da Unidade";
            }
            if (!msgCampos.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + msgCampos, this.Title,
                    MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                isCamposValidados = false;
            }
            return isCamposValidados;
        }

        #endregion
    }
}
