/*
 * Runs a WPF window that creates, edits, inactivates and reactivates one Operacao record, with a
 * CFOP chosen from a combo box. The constructor takes the user's menu permissions and the record.
 * On load, a nonzero CodigoOperacao shows the stored record; otherwise the form is cleared for a
 * new one. The buttons and the Escape, F2, F3 and F4 keys call the same methods to close, start a
 * new record, save and delete. txtRegistroCFOP holds the chosen CFOP code, which both validation
 * and saving read, and after a save or delete any open RegistrosWindow listing Operacao records
 * reloads its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Fiscal;

namespace Advanced.View.Fiscal
{
    public partial class OperacaoWindow
    {
        #region PorpertysModule

        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        private Operacao Operacao { get; set; } = new Operacao();

        #endregion

        #region ConstructorModule

        public OperacaoWindow(PermissaoMenu permissao, Operacao operacao)
        {
            InitializeComponent();
            Permissao = permissao;
            Operacao = operacao;
            // The CFOP list is loaded once here, and cboCFOP_LostFocus casts every item to CFOP
            // when it searches, so the source must hold only CFOP objects.
            cboCFOP.ItemsSource = CFOPsDAO.Listar();
        }

        #endregion

        #region EventHandlerModule

        #region MetroWindow

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();

            // A code of zero marks a record not yet stored, so only a stored record is shown; any
            // other record starts as a blank form.
            if (!Operacao.CodigoOperacao.Equals(0))
            {
                ExibirRegistro();
                return;
            }

            NovoRegistro();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
                return;
            }

            if (e.Key.Equals(Key.F2))
            {
                NovoRegistro();
                return;
            }

            if (e.Key.Equals(Key.F3))
            {
                GravarRegistro();
                return;
            }

            if (e.Key.Equals(Key.F4))
            {
                ExcluirRegistro();
            }
        }

        #endregion

        #region Button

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

        #endregion

        #region ComboBox

        private void cboCFOP_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The code is cleared first so that a selection which is not a CFOP, such as an index
            // of -1, leaves no stale code behind.
            txtRegistroCFOP.Text = "";

            if (cboCFOP.SelectedValue is not CFOP itemSelecionado)
                return;

            txtRegistroCFOP.Text = itemSelecionado.CodigoCFOP.ToString();

        }

        /// <summary>
        /// Lets the user type a code instead of picking one. Typing 5102 selects the item whose
        /// CodigoCFOP is 5102. If no item matches, FindIndex returns -1, and both the combo text
        /// and the stored code are emptied, so free text never stays as the CFOP.
        /// </summary>
        private void cboCFOP_LostFocus(object sender, RoutedEventArgs e)
        {
            int codigo = Auxiliar.IsInt(cboCFOP.Text);

            if (!codigo.Equals(0))
            {
                List<CFOP> itens = cboCFOP.Items.Cast<CFOP>().ToList();
                cboCFOP.SelectedIndex = itens.FindIndex(i => i.CodigoCFOP.Equals(codigo));
            }

            if (cboCFOP.SelectedIndex.Equals(-1))
                cboCFOP.Text = txtRegistroCFOP.Text = string.Empty;
        }

        #endregion

        #endregion

        #region MethodModule

        private void VerificarPermissoesUsuario()
        {
            // Both buttons are reset to enabled and the deleted-record marker is removed before
            // the permissions apply, so no state from an earlier record carries over.
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

            if (leftCommands.Items.Contains(btnRegistroExcluido))
                leftCommands.Items.Remove(btnRegistroExcluido);

            if (!Permissao.isAlterar)
                btnGravar.IsEnabled = false;

            // An unsaved record has nothing to delete, so delete stays off until its first save.
            if (!Permissao.isExcluir || Operacao.CodigoOperacao.Equals(0))
                btnExcluir.IsEnabled = false;
        }

        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // F3 reaches here even when the button is disabled, so the button's enabled state also
            // serves as the permission check.
            if (!btnGravar.IsEnabled) return;
            if (!ValidarCampos()) return;
            
            Operacao.NomeOperacao = txtNomeOperacao.Text;
            // The combo indexes start at zero and the enum values start one higher, so index 0
            // maps to value 1. ExibirRegistro subtracts 1 to map back.
            Operacao.TipoOperacao = (Operacao.Tipo)(cboTipoOperacao.SelectedIndex + 1);
            Operacao.FinalidadeNF = (Operacao.Finalidade)(cboFinalidadeNF.SelectedIndex + 1);

            Operacao.CFOP.CodigoCFOP = Auxiliar.IsInt(txtRegistroCFOP.Text);

            if (OperacoesDAO.Gravar(Operacao))
            {
                // Only a new record reads its code from RecuperarAutoIncrement, and only after
                // Gravar has succeeded; the code box and title are then updated to match.
                if (Operacao.CodigoOperacao.Equals(0))
                {
                    Operacao.CodigoOperacao = Connection.RecuperarAutoIncrement();
                    txtCodigoOperacao.Text = Operacao.CodigoOperacao.ToString();
                    Title = $"Operação #{Operacao.CodigoOperacao}";
                }

                RegistrosWindow? windowReferencia = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo.Equals(typeof(Operacao)));
                if (windowReferencia is not null) windowReferencia.ListarRegistros();

                // Reapplies the field locks and button states now that the record has a code,
                // which lets delete be enabled.
                VerificarExclusaoLiberacao();
                
                if (isExibirMensagem)
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2, true, MessageBoxTamanho.Pequeno, true);
            }
        }

        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;
            if (Operacao.CodigoOperacao.Equals(0)) return;

            // The button's Tag holds the action word, which also forms the confirmation text. If
            // it equals Parametros.ACAO_INATIVAR the record is inactivated; any other value
            // reactivates it through Liberar.
            string acao = btnExcluir.Tag.ToString();

            if (!Auxiliar.ExibirMensagem("Confirma " + acao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo)) return;

            if (acao.Equals(Parametros.ACAO_INATIVAR))
                OperacoesDAO.Excluir(Operacao);
            else
                OperacoesDAO.Liberar(Operacao);

            // Refreshes the locks, marker and button style from the record's exclusion date.
            VerificarExclusaoLiberacao();

            RegistrosWindow? windowReferencia = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo.Equals(typeof(Operacao)));
            if (windowReferencia is not null) windowReferencia.ListarRegistros();
        }

        private void ExibirRegistro()
        {
            Title = $"Operação #{Operacao.CodigoOperacao}";

            txtCodigoOperacao.Text = Operacao.CodigoOperacao.ToString();
            txtNomeOperacao.Text = Operacao.NomeOperacao;

            cboTipoOperacao.SelectedIndex = (int)Operacao.TipoOperacao - 1;
            cboFinalidadeNF.SelectedIndex = (int)Operacao.FinalidadeNF - 1;

            // The combo text is set in the form code-name rather than by selecting an item, while
            // txtRegistroCFOP carries the code that is saved.
            cboCFOP.Text = $"{Operacao.CFOP.CodigoCFOP}-{Operacao.CFOP.NomeCFOP}";
            txtRegistroCFOP.Text = Operacao.CFOP.CodigoCFOP.ToString();

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// If DataHoraExclusao equals DateTime.MinValue, the record is active: fields unlock, the
        /// marker is removed and delete gets its delete style. Otherwise the fields lock, save is
        /// disabled, and the marker appears with a tooltip naming who excluded the record and when.
        /// The delete button is then restyled as a reactivate button.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();

            if (Operacao.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);

                if (leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Remove(btnRegistroExcluido);

                btnExcluir.Style = (Style)FindResource("BotaoExcluir");

                if (Permissao.isAlterar)
                    btnGravar.IsEnabled = true;
            }
            else
            {
                AlterarBloqueioCampos(false);

                btnGravar.IsEnabled = false;

                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Add(btnRegistroExcluido);

                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Operacao.UsuarioExclusao.NomeUsuario + " EM " + Operacao.DataHoraExclusao.ToString();

                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        private void AlterarBloqueioCampos(bool hasLiberado)
        {
            // One flag drives all four editable fields; the code box is not touched.
            txtNomeOperacao.IsEnabled = cboTipoOperacao.IsEnabled = cboFinalidadeNF.IsEnabled = cboCFOP.IsEnabled = hasLiberado;
        }

        private bool ValidarCampos()
        {
            // Every empty field is collected into one message rather than stopping at the first.
            // The CFOP counts as filled only when txtRegistroCFOP parses to a nonzero integer.
            string camposObrigatorios = string.Empty;
            bool isCamposPreenchidos = true;

            if (txtNomeOperacao.Text.Equals(string.Empty))
                camposObrigatorios += "\n• Nome da Operação";

            if (cboTipoOperacao.Text.Equals(string.Empty))
                camposObrigatorios += "\n• Tipo da Operação";

            if (cboFinalidadeNF.Text.Equals(string.Empty))
                camposObrigatorios += "\n• Finalidade da Nota Fiscal";

            if (Auxiliar.IsInt(txtRegistroCFOP.Text).Equals(0))
                camposObrigatorios += "\n• CFOP";


            if (!camposObrigatorios.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + camposObrigatorios, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                isCamposPreenchidos = false;
            }

            return isCamposPreenchidos;
        }

        private void LimparCampos()
        {
            Title = "Nova Operação";
            txtCodigoOperacao.Text = txtNomeOperacao.Text = string.Empty;
            cboTipoOperacao.SelectedIndex = cboFinalidadeNF.SelectedIndex = 0;
            cboCFOP.SelectedIndex = -1;

            // A fresh Operacao has code 0, so the next save inserts it, and the following
            // VerificarExclusaoLiberacao call disables delete.
            Operacao = new Operacao();

            VerificarExclusaoLiberacao();
        }

        private void NovoRegistro()
        {
            LimparCampos();
            // Focus goes to the name field once the form is cleared, ready for input.
            txtNomeOperacao.Focus();
        }

        #endregion
    }
}
