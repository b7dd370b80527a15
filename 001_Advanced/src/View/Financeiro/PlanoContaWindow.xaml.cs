/*
 * Edits one chart-of-accounts record in a window. The constructor receives the permission set and
 * the record, and the Loaded handler then either shows that record or starts a blank one. Buttons
 * and keyboard shortcuts lead into the same new, save and delete/release methods. The PlanoConta
 * instance is the shared state: it is filled from the form only on save and is replaced by a fresh
 * object when a new record starts. VerificarExclusaoLiberacao uses the exclusion timestamp and the
 * permissions to decide which inputs are enabled and whether the delete button deletes or
 * releases. After a save or delete, an open PlanosContasWindow is told to reload its rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Financeiro;

namespace Advanced.View.Financeiro
{
    public partial class PlanoContaWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Permission flags for this menu: isAlterar gates saving and isExcluir gates the
        /// delete/release button. The constructor replaces the default instance.
        /// </summary>
        PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        /// <summary>
        /// The record being edited. A CodigoPlanoConta of 0 marks a record not yet stored, which
        /// decides the Loaded branch, the delete button state and whether save reads back a
        /// generated key.
        /// </summary>
        PlanoConta PlanoConta { get; set; } = new PlanoConta();

        public PlanoContaWindow(PermissaoMenu permissao, PlanoConta planoConta)
        {
            InitializeComponent();

            Permissao = permissao;
            PlanoConta = planoConta;

            // The parent list comes from ListarMin(1) with this record's own code filtered out, so
            // an account cannot be picked as its own parent. The list is built once here and is
            // not rebuilt when NovoRegistro swaps in a new record.
            cboPlanoContaPai.ItemsSource = PlanosContasDAO.ListarMin(1).Where(x => (!x.CodigoPlanoConta.Equals(PlanoConta.CodigoPlanoConta))).ToList();
        }

        /// <summary>
        /// Evento Loaded da Tela
        /// </summary>
        /// <param name="sender">Objeto que disparou o evento</param>
        /// <param name="e">Evento disparado</param>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before showing or clearing the form so both paths start from the
            // permission-based button state.
            VerificarPermissoesUsuario();

            // Code 0 means the window was opened to create a record.
            if (!PlanoConta.CodigoPlanoConta.Equals(0))
            {
                ExibirRegistro();
            }
            else
            {
                NovoRegistro();
            }
        }

        /// <summary>
        /// Evento KeyDown da Tela
        /// </summary>
        /// <param name="sender">Objeto que disparou o evento</param>
        /// <param name="e">Evento disparado</param>
        private void MetroWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F2, F3 and F4 call the same methods as the buttons. Saving and deleting check their
            // button's IsEnabled, so a shortcut cannot act while that button is disabled.
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
            }
            else if (e.Key.Equals(Key.F2))
            {
                // NOVO
                NovoRegistro();
            }
            else if (e.Key.Equals(Key.F3))
            {
                // GRAVAR
                GravarRegistro();
            }
            else if (e.Key.Equals(Key.F4))
            {
                // EXCLUIR
                ExcluirRegistro();
            }
        }

        /// <summary>
        /// Evento Click do Botão Novo
        /// </summary>
        /// <param name="sender">Objeto que disparou o evento</param>
        /// <param name="e">Evento disparado</param>
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        /// <summary>
        /// Evento Click do Botão Gravar
        /// </summary>
        /// <param name="sender">Objeto que disparou o evento</param>
        /// <param name="e">Evento disparado</param>
        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistro();
        }

        /// <summary>
        /// Evento Click do Botão Excluir
        /// </summary>
        /// <param name="sender">Objeto que disparou o evento</param>
        /// <param name="e">Evento disparado</param>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRegistro();
        }

        /// <summary>
        /// Evento Click do Botão Fechar
        /// </summary>
        /// <param name="sender">Objeto que disparou o evento</param>
        /// <param name="e">Evento disparado</param>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Evento de Seleção do ComboBox Plano de Conta Pai
        /// </summary>
        /// <param name="sender">Objeto que disparou o evento</param>
        /// <param name="e">Evento disparado</param>
        private void cboPlanoContaPai_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset to "0" first, so a cleared or invalid selection leaves 0 as the parent code,
            // which GravarRegistro saves.
            txtRegistroPlanoContaPai.Text = "0";

            // When nothing is selected, or the value is not a PlanoContaMin, the cast gives null
            // and the code stays "0".
            PlanoContaMin item = cboPlanoContaPai.SelectedValue as PlanoContaMin;

            if (item == null)
            {
                return;
            }

            txtRegistroPlanoContaPai.Text = item.CodigoPlanoConta.ToString();
        }

        /// <summary>
        /// Evento LostFocus do ComboBox Plano de Conta Pai
        /// </summary>
        /// <param name="sender">Objeto que disparou o evento</param>
        /// <param name="e">Evento disparado</param>
        private void cboPlanoContaPai_LostFocus(object sender, RoutedEventArgs e)
        {
            // Lets the user type a parent code directly. For example, typing "12" selects the item
            // whose CodigoPlanoConta is 12. If no item has that code, FindIndex returns -1 and the
            // selection is cleared.
            int codigo = cboPlanoContaPai.Text.IsInt();

            if (!codigo.Equals(0))
            {
                List<PlanoContaMin> planoContas = cboPlanoContaPai.Items.Cast<PlanoContaMin>().ToList();

                cboPlanoContaPai.SelectedIndex = planoContas.FindIndex(i => i.CodigoPlanoConta.Equals(codigo));
            }

            // Any text that matched no item is wiped along with the hidden code, so the combo
            // never shows a parent that will not be saved.
            if (cboPlanoContaPai.SelectedIndex.Equals(-1))
            {
                cboPlanoContaPai.Text = txtRegistroPlanoContaPai.Text = string.Empty;
            }
        }


        /// <summary>
        /// Verificar as Permissões do Usuário na Tela
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            // Both buttons are enabled first and then switched off by each rule. This matters
            // because VerificarExclusaoLiberacao calls this again after the state has changed.
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

            // Hides the deleted-record indicator; VerificarExclusaoLiberacao adds it back when the
            // record is excluded.
            if (leftCommands.Items.Contains(btnRegistroExcluido))
            {
                leftCommands.Items.Remove(btnRegistroExcluido);
            }

            if (!Permissao.isAlterar)
            {
                btnGravar.IsEnabled = false;
            }

            // A record with code 0 has not been stored yet, so there is nothing to delete.
            if (!Permissao.isExcluir || PlanoConta.CodigoPlanoConta.Equals(0))
            {
                btnExcluir.IsEnabled = false;
            }
        }

        /// <summary>
        /// Gravar o Registro
        /// </summary>
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // Saving is blocked when the user lacks isAlterar or the record is excluded, because
            // both conditions disable this button.
            if (!btnGravar.IsEnabled)
            {
                return;
            }

            if (!ValidarCampos())
            {
                return;
            }

            PlanoConta.NomePlanoConta = txtNomePlanoConta.Text;
            // The combo index is offset by one from the Tipo enum: index 0 maps to value 1.
            // ExibirRegistro applies the reverse.
            PlanoConta.TipoPlanoConta = (PlanoContaMin.Tipo)(cboTipo.SelectedIndex + 1);
            PlanoConta.Observacao = txtObservacao.Text;

            // The parent code is read from the hidden field kept in sync by the combo handlers,
            // not from the combo itself.
            PlanoConta.PlanoContaPai.CodigoPlanoConta = txtRegistroPlanoContaPai.Text.IsInt();

            if (PlanosContasDAO.Gravar(PlanoConta, true))
            {
                // For a new record, the generated key is read right after Gravar. Storing it means
                // later saves from this window pass a non-zero code.
                if (PlanoConta.CodigoPlanoConta.Equals(0))
                {
                    PlanoConta.CodigoPlanoConta = Connection.RecuperarAutoIncrement();

                    txtCodigoPlanoConta.Text = PlanoConta.CodigoPlanoConta.ToString();
                    this.Title = $"Plano de Conta #{PlanoConta.CodigoPlanoConta}";
                }

                // Keeps an open list window in step with the saved data.
                if (Auxiliar.IsAbertoWindow<PlanosContasWindow>())
                {
                    Advanced.Functions.Functions.ObterWindow<PlanosContasWindow>().ListarRegistros();
                }

                if (isExibirMensagem)
                {
                    _ = Auxiliar.ExibirMensagem("Registro gravado com sucesso.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2, true);
                }
            }
        }

        /// <summary>
        /// Excluir o Registro
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled)
            {
                return;
            }

            // The action text comes from the button's Tag. It is used lowercased in the prompt and
            // decides between Excluir, when it equals ACAO_INATIVAR, and Liberar otherwise.
            string acao = btnExcluir.Tag.ToString();

            if (!Auxiliar.ExibirMensagem("Confirma " + acao.ToLower() + " o registro?", this.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true))
            {
                return;
            }

            if (acao.Equals(Parametros.ACAO_INATIVAR))
            {
                PlanosContasDAO.Excluir(PlanoConta);
            }
            else
            {
                PlanosContasDAO.Liberar(PlanoConta);
            }

            // Re-evaluates the buttons, inputs and indicator from the record's exclusion state
            // after the change.
            VerificarExclusaoLiberacao();

            if (Auxiliar.IsAbertoWindow<PlanosContasWindow>())
            {
                Advanced.Functions.Functions.ObterWindow<PlanosContasWindow>().ListarRegistros();
            }
        }

        /// <summary>
        /// Exibe o Registro
        /// </summary>
        private void ExibirRegistro()
        {
            this.Title = $"Plano de Contas #{PlanoConta.CodigoPlanoConta}";

            txtCodigoPlanoConta.Text = PlanoConta.CodigoPlanoConta.ToString();
            txtNomePlanoConta.Text = PlanoConta.NomePlanoConta;
            // Reverse of the save mapping: Tipo value 1 selects index 0.
            cboTipo.SelectedIndex = ((int)PlanoConta.TipoPlanoConta) - 1;
            txtObservacao.Text = PlanoConta.Observacao;

            // A parent code of 0 or less means no parent, so the combo and hidden field keep their
            // defaults. Otherwise the combo text and hidden code are set directly instead of
            // selecting an item.
            if (PlanoConta.PlanoContaPai.CodigoPlanoConta > 0)
            {
                cboPlanoContaPai.Text = PlanoConta.PlanoContaPai.NomePlanoConta;
                txtRegistroPlanoContaPai.Text = PlanoConta.PlanoContaPai.CodigoPlanoConta.ToString();
            }

            VerificarExclusaoLiberacao();

            // This must come after VerificarExclusaoLiberacao, which re-enables the parent combo
            // for records that are not excluded. When VerificarPai returns true, the parent choice
            // is locked.
            if (PlanosContasDAO.VerificarPai(PlanoConta.CodigoPlanoConta))
            {
                cboPlanoContaPai.IsEnabled = false;
            }
        }

        /// <summary>
        /// Verifica se o registro foi excluído, para alterar o estilo do Botão Excluir
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();

            // DateTime.MinValue in DataHoraExclusao means the record is not excluded.
            if (PlanoConta.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);

                if (leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Remove(btnRegistroExcluido);
                }

                btnExcluir.Style = (Style)FindResource("BotaoExcluir");

                // Save is turned back on only when the permission allows it.
                if (Permissao.isAlterar)
                {
                    btnGravar.IsEnabled = true;
                }
            }
            else
            {
                // An excluded record is read-only: inputs and save are disabled, the indicator
                // shows who excluded it and when, and the delete button takes the release style.
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;

                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    _ = leftCommands.Items.Add(btnRegistroExcluido);
                }

                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + PlanoConta.UsuarioExclusao.NomeUsuario + " EM " + PlanoConta.DataHoraExclusao.ToString();
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        /// <summary>
        /// Altera o Bloqueio dos Campos
        /// </summary>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            // One flag drives all four editable inputs.
            txtObservacao.IsEnabled = cboPlanoContaPai.IsEnabled = cboTipo.IsEnabled = txtNomePlanoConta.IsEnabled = isLiberado;
        }

        /// <summary>
        /// Verificar os Campos
        /// </summary>
        private bool ValidarCampos()
        {
            string msg = string.Empty;
            bool isOk = true;

            #region VALIDAÇÃO DOS CAMPOS

            // Only the name is required. The exact comparison means a name made only of spaces
            // passes.
            if (txtNomePlanoConta.Text.Equals(string.Empty))
            {
                msg += "\n• Nome do Plano de Contas";
            }

            #endregion

            // Each missing field adds a bullet line, and all of them are shown in a single
            // message.
            if (!msg.Equals(string.Empty))
            {
                _ = Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + msg, this.Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
                isOk = false;
            }

            return isOk;
        }

        /// <summary>
        /// Limpar os Campos
        /// </summary>
        private void LimparCampos()
        {
            this.Title = "Novo Plano de Contas";

            // The hidden parent code is cleared too, and type index 0 corresponds to Tipo value 1.
            txtCodigoPlanoConta.Text = txtNomePlanoConta.Text = txtObservacao.Text = txtRegistroPlanoContaPai.Text = string.Empty;
            cboTipo.SelectedIndex = 0;
            cboPlanoContaPai.SelectedIndex = -1;

            // The fresh record has code 0, so the following VerificarExclusaoLiberacao call
            // disables delete through VerificarPermissoesUsuario.
            PlanoConta = new PlanoConta();

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Novo Registro
        /// </summary>
        private void NovoRegistro()
        {
            LimparCampos();

            // Puts the cursor on the only required field.
            txtNomePlanoConta.Focus();
        }

    }
}
