/*
 * Edits one scale record: the port combo is filled from the serial port names, then the form is
 * either cleared for a new record or filled from the Balanca passed in, and saving copies the
 * controls back into that object before BalancasDAO writes it. The Balanca property is the state
 * every method shares: LimparCampos replaces it, ExibirRegistro reads it and GravarRegistro and
 * ExcluirRegistro act on it. After each save, delete or release, VerificarExclusaoLiberacao sets
 * which controls are enabled from the record's DataHoraExclusao, and an open ConfiguracoesWindow
 * gets its list refreshed. Escape, F2, F3 and F4 run close, new, save and delete.
 */
using MahApps.Metro.Controls;
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities;

namespace Advanced.View
{
    public partial class BalancaWindow : MetroWindow
    {
        #region VARIAVEIS GLOBAIS

        /// <summary>
        /// The initializer is overwritten in the constructor; LimparCampos later swaps in a fresh
        /// instance.
        /// </summary>
        private Balanca Balanca { get; set; } = new Balanca();

        #endregion

        public BalancaWindow(Balanca balanca)
        {
            InitializeComponent();
            Balanca = balanca;
        }

        #region EVENTOS

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();

            // Ports are added before NovoRegistro or ExibirRegistro runs, so the combo already
            // holds them when its selection or text is set.
            foreach (var portName in SerialPort.GetPortNames())
            {
                cboPorta.Items.Add(portName);
            }

            int cod = Balanca.CodigoBalanca;

            // A code of 0 marks a record not yet stored, so the form opens blank.
            if (cod.Equals(0))
            {
                NovoRegistro();
            }
            else
            {
                ExibirRegistro();
            }
        }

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

        #region FUNÇÕES

        /// <summary>
        /// Hides the deleted badge and disables delete for an unsaved record; nothing here enables
        /// the button again.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            if (leftCommands.Items.Contains(btnRegistroExcluido))
            {
                leftCommands.Items.Remove(btnRegistroExcluido);
            }

            if (Balanca.CodigoBalanca == 0) btnExcluir.IsEnabled = false;
        }

        private void LimparCampos()
        {
            Title = "Nova Balança";

            txtCodigoBalanca.Text = txtNomeBalanca.Text = txtIP.Text = string.Empty;
            // Index 0 is each combo's default choice, while the port starts with no selection
            // (-1).
            cboModelo.SelectedIndex = cboBits.SelectedIndex = cboParidade.SelectedIndex = cboBaudRate.SelectedIndex = 0;
            cboPorta.SelectedIndex = -1;
            chkStopBit.IsChecked = false;

            // A fresh object has code 0, so the next save takes the insert path that fetches a new
            // key.
            Balanca = new Balanca();

            VerificarExclusaoLiberacao();
        }

        private void NovoRegistro()
        {
            LimparCampos();
            txtNomeBalanca.Focus();
        }

        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // The enabled state doubles as a guard, so F3 on a deleted record, where Gravar is
            // disabled, does nothing.
            if (!btnGravar.IsEnabled) return;
            if (!ValidarCampos()) return;

            Balanca.NomeBalanca = txtNomeBalanca.Text;
            Balanca.IP = txtIP.Text;
            // Model and bits enums start one above the combo index (index 0 stores 1); parity maps
            // directly.
            Balanca.ModeloBalanca = (Balanca.Modelo)cboModelo.SelectedIndex + 1;
            Balanca.PortaBalanca = cboPorta.Text;
            Balanca.ParidadeBalanca = (Balanca.Paridade)cboParidade.SelectedIndex;
            Balanca.BitsBalanca = (Balanca.Bits)cboBits.SelectedIndex + 1;
            Balanca.BaudRateBalanca = Auxiliar.IsInt(cboBaudRate.Text);
            Balanca.isStopBit = Auxiliar.IsBool(chkStopBit.IsChecked.ToString());

            if (BalancasDAO.Gravar(Balanca))
            {
                // A code still 0 after a successful write means an insert, so the generated key is
                // read right after it and shown in the form and title.
                if (Balanca.CodigoBalanca == 0)
                {
                    Balanca.CodigoBalanca = Connection.RecuperarAutoIncrement();
                    txtCodigoBalanca.Text = Balanca.CodigoBalanca.ToString();
                    Title = $"Balança #{Balanca.CodigoBalanca}";
                }

                if (Auxiliar.IsAbertoWindow<ConfiguracoesWindow>())
                {
                    Functions.Functions.ObterWindow<ConfiguracoesWindow>().ListarBalancas();
                }

                VerificarExclusaoLiberacao();

                string retorno = string.Empty;

                // The scale is tested only after the data is saved; a non-empty result is shown as
                // an error and the success message is skipped, but the record stays saved.
                retorno = Balancas.TestarBalanca(Balanca.CodigoBalanca);

                if (!string.IsNullOrWhiteSpace(retorno))
                {
                    Balanca.IP = txtIP.Text;
                    Balanca.PortaBalanca = cboPorta.Text;

                    Auxiliar.ExibirMensagem(retorno, Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                    return;
                }

                // All shown callers use the default, so the message always appears on a clean
                // save.
                if (isExibirMensagem)
                {
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2);
                }
            }
        }

        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;
            // An unsaved record has nothing to delete or release.
            if (Balanca.CodigoBalanca == 0) return;

            // The button's Tag chooses the action: a match with Parametros.ACAO_INATIVAR deletes,
            // any other value releases.
            string acao = btnExcluir.Tag.ToString();

            if (!Auxiliar.ExibirMensagem("Confirma " + acao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo)) return;

            if (acao.Equals(Parametros.ACAO_INATIVAR))
            {
                BalancasDAO.Excluir(Balanca);
            }
            else
            {
                BalancasDAO.Liberar(Balanca);
            }

            // Controls are set again from the record's current DataHoraExclusao; the record is not
            // reloaded here.
            VerificarExclusaoLiberacao();

            if (Auxiliar.IsAbertoWindow<ConfiguracoesWindow>())
            {
                Functions.Functions.ObterWindow<ConfiguracoesWindow>().ListarBalancas();
            }
        }

        private void ExibirRegistro()
        {
            Title = $"Balança #{Balanca.CodigoBalanca}";
            txtCodigoBalanca.Text = Balanca.CodigoBalanca.ToString();
            txtNomeBalanca.Text = Balanca.NomeBalanca;
            txtIP.Text = Balanca.IP;
            // Reverses the offset in GravarRegistro: a stored model of 1 selects index 0.
            cboModelo.SelectedIndex = (int)Balanca.ModeloBalanca - 1;
            cboPorta.Text = Balanca.PortaBalanca;
            cboBits.SelectedIndex = (int)Balanca.BitsBalanca - 1;
            cboParidade.SelectedIndex = (int)Balanca.ParidadeBalanca;
            cboBaudRate.Text = Balanca.BaudRateBalanca.ToString();
            chkStopBit.IsChecked = Balanca.isStopBit;

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// DateTime.MinValue means active: fields and Gravar are enabled and the delete style is
        /// used. Any other value locks the fields, disables Gravar, shows the badge and switches
        /// the button to release.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();

            if (Balanca.DataHoraExclusao == DateTime.MinValue)
            {
                AlterarBloqueioCampos(true);

                if (leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Remove(btnRegistroExcluido);

                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                btnGravar.IsEnabled = true;
            }
            else
            {
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;

                if (!leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Add(btnRegistroExcluido);

                // UsuarioExclusao is read for every excluded record to build the tooltip with user
                // name and time.
                btnRegistroExcluido.ToolTip = $"REGISTRO EXCLUÍDO POR {Balanca.UsuarioExclusao.NomeUsuario} EM {Balanca.DataHoraExclusao.ToString()}";
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        private void AlterarBloqueioCampos(bool isLiberado)
        {
            txtNomeBalanca.IsEnabled = txtIP.IsEnabled = cboModelo.IsEnabled = cboPorta.IsEnabled = cboBaudRate.IsEnabled = cboParidade.IsEnabled = cboBits.IsEnabled = chkStopBit.IsEnabled = isLiberado;
        }

        /// <summary>
        /// Only the name is required; each missing field adds a bullet line to the error message.
        /// </summary>
        private bool ValidarCampos()
        {
            string campos = string.Empty;
            bool retorno = true;

            if (string.IsNullOrWhiteSpace(txtNomeBalanca.Text)) campos += "\n• Nome da Balança";

            if (!string.IsNullOrWhiteSpace(campos))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + campos, Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                retorno = false;
            }

            return retorno;
        }

        #endregion

    }
}
