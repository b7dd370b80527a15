/*
 * Shows a card-machine operator (credenciadora) in a form so it can be created, edited, deleted or
 * released again. On load, a nonzero code shows the record and any other code starts a blank one.
 * Buttons and the F2, F3, F4 and Esc keys run the same methods. Every path that changes the record
 * ends in VerificarExclusaoLiberacao, which reads the entity's exclusion time to lock or unlock
 * the form. After a save or a delete, the operator list in ConfiguracoesWindow is reloaded if that
 * window is open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;

namespace Advanced.View
{
    public partial class CredenciadoraWindow
    {
        /// <summary>
        /// The entity being edited. LimparCampos replaces it with a new instance, so a reference
        /// taken earlier will not see later edits.
        /// </summary>
        public Credenciadora Credenciadora { get; set; }

        #region Construtor
        public CredenciadoraWindow(Credenciadora credenciadora)
        {
            InitializeComponent();

            Credenciadora = credenciadora;
        }
        #endregion

        #region Métodos

        #region Eventos

        #region MetroWindow
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A nonzero code means a stored record, so its values are shown instead of starting a
            // new one.
            if (!Credenciadora.CodigoCredenciadora.Equals(0))
            {
                ExibirRegistro();

                return;
            }

            NovoRegistro();
        }

        /// <summary>
        /// Evento De Tecla Para Uso Da Window
        /// <br></br>
        /// 
        /// Tecla F2 => NovoRegistro()
        /// 
        /// Tecla F3 => GravarRegistro()
        /// 
        /// Tecla F4 => ExcluirRegistro()
        /// 
        /// Tecla ESC => Fechar()
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 and F4 do nothing while their buttons are disabled, because GravarRegistro and
            // ExcluirRegistro check IsEnabled first.
            if (e.Key.Equals(Key.Escape))
                Close();
            else if (e.Key.Equals(Key.F2))
                NovoRegistro();
            else if (e.Key.Equals(Key.F3))
                GravarRegistro();
            else if (e.Key.Equals(Key.F4))
                ExcluirRegistro();
        }
        #endregion

        #region Buttons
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

        #endregion

        private void ExibirRegistro()
        {
            // Copies the entity into the controls. The rates are formatted with "N2", so a rate of
            // 2.5 is shown as "2.50" in the current culture. VerificarExclusaoLiberacao then sets
            // the lock state.
            Title = $"Operadora #{Credenciadora.CodigoCredenciadora}";

            txtCodigoOperadora.Text = Credenciadora.CodigoCredenciadora.ToString();
            txtNomeEmpresa.Text = Credenciadora.NomeEmpresa;
            txtCnpj.Text = Credenciadora.Cnpj;
            chkHabilitarCredenciadora.IsChecked = Credenciadora.Habilitado;
			txtTaxaCredenciadora.Text = Credenciadora.TaxaCredenciadoraCredito.ToString("N2");
			txtTaxaCredenciadoraDebito.Text = Credenciadora.TaxaCredenciadoraDebito.ToString("N2");

			VerificarExclusaoLiberacao();
        }

        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;

            if (Credenciadora.CodigoCredenciadora.Equals(0)) return;

            // The button's Tag selects the action. If it equals ACAO_INATIVAR the record is
            // deleted; any other value releases it. The same text also fills the confirmation
            // prompt.
            string acao = btnExcluir.Tag.ToString();

            if (!Auxiliar.ExibirMensagem($"Confirma {acao.ToLower()} o registro?", $"{acao.ToLower()} Registro", MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao)) return;

            if (acao.Equals(Parametros.ACAO_INATIVAR))
                CredenciadorasDAO.Excluir(Credenciadora);
            else
                CredenciadorasDAO.Liberar(Credenciadora);

            // Re-reads the entity's exclusion state after the DAO call, so the locks, the excluded
            // marker and the button style match what that call left.
            VerificarExclusaoLiberacao();

            if (Auxiliar.IsAbertoWindow<ConfiguracoesWindow>())
                Functions.Functions.ObterWindow<ConfiguracoesWindow>().ListarCredenciadoras();
        }

        private void GravarRegistro(bool isExibirMensagem = true)
        {
            if (!btnGravar.IsEnabled) return;

            // Nothing is copied into the entity unless validation passes, so a rejected save
            // leaves the entity unchanged.
            if (!ValidarCampos()) return;

            // The CNPJ is stored with its special characters removed, the same form that
            // ValidarCampos checks for length 14.
            string cnpj = Auxiliar.RemoverCaracteresEspeciais(txtCnpj.Text);
            Credenciadora.NomeEmpresa = txtNomeEmpresa.Text;
            Credenciadora.Cnpj = cnpj;
			Credenciadora.Habilitado = chkHabilitarCredenciadora.IsChecked.GetValueOrDefault();
			Credenciadora.TaxaCredenciadoraCredito = Auxiliar.IsDecimal(txtTaxaCredenciadora.Text);
			Credenciadora.TaxaCredenciadoraDebito = Auxiliar.IsDecimal(txtTaxaCredenciadoraDebito.Text);

			if (CredenciadorasDAO.Gravar(Credenciadora, true))
			{
				// A zero code means this save was an insert. The id generated by the database is
				// read back and shown, so later saves carry that id.
				if (Credenciadora.CodigoCredenciadora.Equals(0))
				{
					Credenciadora.CodigoCredenciadora = Connection.RecuperarAutoIncrement();
					txtCodigoOperadora.Text = Credenciadora.CodigoCredenciadora.ToString();
					Title = $"Operadora #{Credenciadora.CodigoCredenciadora}";
				}

				// Every current caller uses the default, so the success message is always shown.
				if (isExibirMensagem)
					Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);

				VerificarExclusaoLiberacao();

				if (Auxiliar.IsAbertoWindow<ConfiguracoesWindow>())
					Functions.Functions.ObterWindow<ConfiguracoesWindow>().ListarCredenciadoras();
			}
		}

        private void NovoRegistro()
        {
            LimparCampos();
            txtNomeEmpresa.Focus();
        }

        private void LimparCampos()
        {
            // Clears all five text boxes and the checkbox and replaces the entity, so the next
            // save starts as a new record.
            Title = "Nova Máquina de Cartão";
            txtNomeEmpresa.Text = txtTaxaCredenciadoraDebito.Text = txtTaxaCredenciadora.Text = txtCodigoOperadora.Text = txtCnpj.Text = string.Empty;
            chkHabilitarCredenciadora.IsChecked = false;
            Credenciadora = new Credenciadora();

            VerificarExclusaoLiberacao();
        }

        private bool ValidarCampos()
        {
            string campos = string.Empty;
            bool valido = true;

            // Each failed check adds one bullet line, so a single message lists every problem at
            // once.
            if (txtNomeEmpresa.Text.Trim().Equals(string.Empty)) campos += "\n• Nome da Credenciadora";
            if (txtCnpj.Text.Trim().Equals(string.Empty)) campos += "\n• CNPJ da Credenciadora";
            if (Auxiliar.RemoverCaracteresEspeciais(txtCnpj.Text).Length != 14) campos += "\n• CNPJ Inválido";

            if (!campos.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem($"Os campos obrigátórios abaixo não foram preenchidos:{campos}", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                valido = false;
            }

            return valido;
        }

        private void VerificarExclusaoLiberacao()
        {
            // DateTime.MinValue means the record is not excluded: fields are unlocked, saving is
            // allowed and the delete style is used. Any other value locks the fields, disables
            // saving and uses the release style.
            if (Credenciadora.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);

                // The Contains checks stop the excluded marker from being added twice or removed
                // when it is absent, since this method runs after every change.
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Remove(btnRegistroExcluido);

                btnExcluir.Style = (Style)FindResource("BotaoExcluir");

                btnGravar.IsEnabled = true;
            }
            else
            {
                AlterarBloqueioCampos(false);

                btnGravar.IsEnabled = false;

                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Add(btnRegistroExcluido);

                // The tooltip names the user who excluded the record and the time it happened.
                btnRegistroExcluido.ToolTip = $"REGISTRO EXCLUÍDO POR {Credenciadora.UsuarioExclusao.NomeUsuario} EM {Credenciadora.DataHoraExclusao}";
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        /// <summary>
        /// True enables the name box, the CNPJ box and the enabled checkbox. False disables them.
        /// </summary>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            txtNomeEmpresa.IsEnabled = txtCnpj.IsEnabled = chkHabilitarCredenciadora.IsEnabled = isLiberado;
        }

		#endregion
	}
}
