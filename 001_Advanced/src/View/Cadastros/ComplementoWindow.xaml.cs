/*
 * A WPF form for viewing, creating, editing and deactivating or releasing one complement record.
 * The constructor receives the caller's menu permissions and the record, and Loaded either fills
 * the fields from a stored record or clears them for a new one. The buttons and the F2, F3 and F4
 * keys reach the same new, save and delete methods. After a save or delete,
 * VerificarExclusaoLiberacao reapplies the permissions and then locks or unlocks the form from the
 * record's exclusion timestamp. An open ComplementosObservacoesWindow is also asked to reload its
 * list.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Cadastros
{
    /// <summary>
    /// Interaction logic for ComplementoWindow.xaml
    /// </summary>
    public partial class ComplementoWindow : MetroWindow
    {
        /// <summary>
        /// Both properties are shared state for every method below; Complemento is replaced by
        /// LimparCampos and gets its generated key after the first save.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        private Complemento Complemento { get; set; } = new Complemento();

        #region "Eventos da Janela"

        /// <summary>
        /// The arguments are stored before InitializeComponent, and the combo is filled only after
        /// it, because the named controls do not exist until then.
        /// </summary>
        public ComplementoWindow(PermissaoMenu permissao, Complemento complemento)
        {
            Permissao = permissao;
            Complemento = complemento;

            InitializeComponent();
            this.cboTipoComplemento.ItemsSource = TiposComplementosDAO.ListarMin();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();

            // A code of 0 means the record has not been stored yet.
            if (!Complemento.CodigoComplemento.Equals(0)) //Método UPDATE
            {
                ExibirRegistro();
            }
            else //Método INSERT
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
            this.Close();
        }

        /// <summary>
        /// The shortcuts call the same methods as the buttons, and those methods check the buttons'
        /// IsEnabled themselves, so a key cannot save or delete what the buttons would refuse.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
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

        private void txtValorComplemento_LostFocus(object sender, RoutedEventArgs e)
        {
            // The typed text is parsed back to a decimal and rewritten with the pt-BR "N" format,
            // so a value of 1234.5 is shown as "1.234,50".
            txtValorComplemento.Text = Functions.Auxiliar.IsDecimal(txtValorComplemento.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        private void cboTipoComplemento_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The hidden code is reset to "0" first, so a cleared selection or an item of another
            // type leaves 0 instead of the previous type's code.
            this.txtRegistroTipoComplemento.Text = "0";
            if (this.cboTipoComplemento.SelectedValue is not TipoComplementoMin tipoComplemento) return;

            this.txtRegistroTipoComplemento.Text = tipoComplemento.CodigoTipoComplemento.ToString();
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        private void cboTipoComplemento_LostFocus(object sender, RoutedEventArgs e)
        {
            // The user may type a type code into the combo; a nonzero code selects the item with
            // that CodigoTipoComplemento (typing "5" selects the item with code 5), and FindIndex
            // returns -1 when no item matches.
            int codigo = Auxiliar.IsInt(cboTipoComplemento.Text);

            if (!codigo.Equals(0))
            {
                var items = cboTipoComplemento.Items.Cast<TipoComplementoMin>().ToList();
                this.cboTipoComplemento.SelectedIndex = items.FindIndex(i => i.CodigoTipoComplemento.Equals(codigo));
            }

            // With nothing selected, both the combo text and the hidden code are emptied, so
            // ValidarCampos will report the type as missing.
            if (this.cboTipoComplemento.SelectedIndex.Equals(-1))
            {
                this.cboTipoComplemento.Text = this.txtRegistroTipoComplemento.Text = string.Empty;
            }
        }

        #endregion

        #region "Métodos da Janela"

        /// <summary>
        /// Método responsavel por validar as permissões do Usuário na janela atual
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            // The buttons are enabled and the deleted badge is removed first, so each call works
            // out the state from scratch and the later checks only disable.
            this.btnGravar.IsEnabled = this.btnExcluir.IsEnabled = true;
            if (this.leftCommands.Items.Contains(btnRegistroExcluido))
            {
                this.leftCommands.Items.Remove(btnRegistroExcluido);
            }

            if (!Permissao.isAlterar)
            {
                this.btnGravar.IsEnabled = false;
            }

            // Delete stays off for a record that has not been stored, whatever the permission.
            if (!Permissao.isExcluir || Complemento.CodigoComplemento.Equals(0))
            {
                this.btnExcluir.IsEnabled = false;
            }
        }

        /// <summary>
        /// Método reponsavel por gravar um registro no banco de dados
        /// </summary>
        /// <param name="isExibirMensagem">Parametro utilizado para verificar se exibe a mensagem de gravado com sucesso</param>
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // This guard matters for F3, which reaches here even when saving is not allowed or the
            // record is deleted.
            if (!btnGravar.IsEnabled) return;
            if (!ValidarCampos()) return;

            Complemento.NomeComplemento = txtNomeComplemento.Text;
            Complemento.ValorComplemento = Auxiliar.IsDecimal(txtValorComplemento.Text);
            // The type code is read from the hidden field that the combo handlers keep in step,
            // not from the combo's selection.
            Complemento.TipoComplemento.CodigoTipoComplemento = Auxiliar.IsInt(txtRegistroTipoComplemento.Text);
            Complemento.isAlterarQuantidade = Auxiliar.IsBool(chkAlterarQuantidade.IsChecked.ToString());

            if (ComplementosDAO.Gravar(Complemento))
            {
                // For a new record, the key generated by the insert is read back and shown, so the
                // window from then on treats the record as stored and delete can be enabled.
                if (Complemento.CodigoComplemento.Equals(0))
                {
                    Complemento.CodigoComplemento = Connection.RecuperarAutoIncrement();
                    this.txtCodigoComplemento.Text = Complemento.CodigoComplemento.ToString();
                    this.Title = $"Complemento #{Complemento.CodigoComplemento}";
                }

                if (Auxiliar.IsAbertoWindow<ComplementosObservacoesWindow>())
                {
                    Functions.Functions.ObterWindow<ComplementosObservacoesWindow>().ListarRegistros();
                }

                // Running this after the key is assigned re-enables delete when the user has that
                // permission.
                VerificarExclusaoLiberacao();

                if (isExibirMensagem)
                {
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);
                }
            }
        }

        /// <summary>
        /// Método reponsavel por excluir um registro no banco de dados
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;
            if (Complemento.CodigoComplemento.Equals(0)) return;

            // The action name comes from the button's Tag; it is used in lowercase in the prompt,
            // and it decides between deactivating (ACAO_INATIVAR) and releasing.
            string acao = btnExcluir.Tag.ToString();

            if (!Auxiliar.ExibirMensagem("Confirma " + acao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
            {
                return;
            }

            if (acao.Equals(Parametros.ACAO_INATIVAR))
            {
                ComplementosDAO.Excluir(Complemento);
            }
            else
            {
                ComplementosDAO.Liberar(Complemento);
            }

            // The buttons, badge and field locks are worked out again from Complemento's exclusion
            // fields.
            VerificarExclusaoLiberacao();

            if (Auxiliar.IsAbertoWindow<ComplementosObservacoesWindow>())
            {
                Functions.Functions.ObterWindow<ComplementosObservacoesWindow>().ListarRegistros();
            }
        }

        /// <summary>
        /// Método reponsavel por exibir os campos na tela
        /// </summary>
        private void ExibirRegistro()
        {
            this.Title = $"Complemento #{Complemento.CodigoComplemento}";
            this.txtCodigoComplemento.Text = Complemento.CodigoComplemento.ToString();
            this.txtNomeComplemento.Text = Complemento.NomeComplemento;
            this.txtValorComplemento.Text = Complemento.ValorComplemento.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            // The type is shown by its name, while its code goes directly into the hidden field
            // that GravarRegistro reads.
            cboTipoComplemento.Text = Complemento.TipoComplemento.NomeTipoComplemento;
            this.txtRegistroTipoComplemento.Text = Complemento.TipoComplemento.CodigoTipoComplemento.ToString();
            this.chkAlterarQuantidade.IsChecked = Complemento.isAlterarQuantidade;

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Método reponsavel por verificar a visualuzação dos botões
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();

            // DateTime.MinValue for DataHoraExclusao marks an active record; any other value puts
            // the form into its read-only deleted state.
            if (Complemento.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Remove(btnRegistroExcluido);
                }
                // The same button acts as delete for active records and is restyled as release for
                // deleted ones.
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");

                if (Permissao.isAlterar)
                {
                    btnGravar.IsEnabled = true;
                }
            }
            else
            {
                // For a deleted record the fields are locked, saving is disabled, and the badge's
                // tooltip names the user who deleted it and when.
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;
                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Add(btnRegistroExcluido);
                }
                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Complemento.UsuarioExclusao.NomeUsuario + " EM " + Complemento.DataHoraExclusao.ToString();
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        /// <summary>
        /// Método reponsavel por alterar os bloqueios dos elementos da tela
        /// </summary>
        /// <param name="isLiberado">isLiberado.</param>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            this.txtNomeComplemento.IsEnabled = this.txtValorComplemento.IsEnabled = this.cboTipoComplemento.IsEnabled = this.chkAlterarQuantidade.IsEnabled = isLiberado;
        }

        /// <summary>
        /// Método reponsavel por validar os campos da tela
        /// </summary>
        private bool ValidarCampos()
        {
            // Each missing required field adds its own bullet line, and all of them are shown
            // together in one message.
            string camposNaoPreenchidos = string.Empty;
            bool isValido = true;

            if (this.txtNomeComplemento.Text.Trim().Equals(string.Empty))
            {
                camposNaoPreenchidos += "\n• Nome do Complemento";
            }
            // A type is counted as filled only if an item is selected; typed text that matches no
            // item does not count.
            if (this.cboTipoComplemento.SelectedIndex.Equals(-1))
            {
                camposNaoPreenchidos += "\n• Tipo do Complemento";
            }

            if (!camposNaoPreenchidos.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + camposNaoPreenchidos, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                isValido = false;
            }

            return isValido;
        }

        /// <summary>
        /// Método reponsavel por limpar os campos na tela
        /// </summary>
        private void LimparCampos()
        {
            this.Title = "Novo Complemento";
            this.txtCodigoComplemento.Text = this.txtNomeComplemento.Text = this.txtValorComplemento.Text = string.Empty;
            cboTipoComplemento.SelectedIndex = -1;
            this.chkAlterarQuantidade.IsChecked = false;

            // A fresh entity sets the code back to 0, so the next save inserts and delete is
            // disabled by VerificarPermissoesUsuario.
            Complemento = new Complemento();

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Método reponsavel por setar a tela para Novo Registro
        /// </summary>
        private void NovoRegistro()
        {
            LimparCampos();
            // The name field gets focus so the user can start typing the new record at once.
            this.txtNomeComplemento.Focus();
        }

        #endregion
    }
}
