/*
 * Edits one stock entry (Entrada), with its invoice header fields, and lists its items in a WPF
 * window. On load, permissions are applied first, then an existing entry is shown or the form is
 * cleared for a new one. GravarRegistro copies every control into the shared Entrada object, saves
 * it through EntradasDAO and refreshes any open list window. ExibirRegistro reloads the object,
 * fills the controls and then saves silently, so the two are chained. The exclusion date on
 * Entrada decides whether fields are locked and whether the delete button inactivates or releases
 * the record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Advanced.Fiscal;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Fiscal;
using Advanced.View.Cadastros;

namespace Advanced.View.Estoque
{
	/// <summary>
	/// Interaction logic for EntradaWindow.xaml
	/// </summary>
	public partial class EntradaWindow : MahApps.Metro.Controls.MetroWindow
	{
		private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
		private Entrada Entrada { get; set; } = new Entrada();
		/// <summary>
		/// Set only by GravarRegistro: false at the start of every call and true only after
		/// EntradasDAO.Gravar succeeds. Valor_LostFocus reads it to decide whether to reload.
		/// </summary>
		private bool isGravado;

		/// <summary>
		/// An entrada whose CodigoEntrada is 0 is treated as new by MetroWindow_Loaded. Any other
		/// code is loaded from the repository there.
		/// </summary>
		public EntradaWindow(PermissaoMenu permissao, Entrada entrada)
		{
			Permissao = permissao;
			Entrada = entrada;
			InitializeComponent();
			cboEntidade.ItemsSource = EntidadesDAO.ListarMin(2); //Fornecedores
			// Without fiscal use, the operation controls and print button are hidden.
			// ImprimirRegistro then refuses by checking that visibility, and ValidarCampos stops
			// requiring an operation.
			if (!Parametros.Configuracao.isPodeUtilizarFiscal)
			{
				lblOperacao.Visibility = txtRegistroOperacao.Visibility = cboOperacao.Visibility = btnImprimir.Visibility =  Visibility.Hidden;
			}
			else
			{
				cboOperacao.ItemsSource = OperacoesDAO.ListarMin(); //Cfop
			}
		}

		#region [ Eventos ]

		/// <summary>
		/// Each shortcut calls the same method as its button, and those methods check the button's
		/// IsEnabled themselves, so shortcuts obey the same permissions.
		/// </summary>
		private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
		{
			#region [ ESC - Fechar ]

			if (e.Key.Equals(Key.Escape))
			{
				Close();
			}

			#endregion

			#region [ F2 - Novo ]

			else if (e.Key.Equals(Key.F2))
			{
				NovoRegistro();
			}

			#endregion

			#region [ F3 - Gravar ]

			else if (e.Key.Equals(Key.F3))
			{
				GravarRegistro();
			}

			#endregion

			#region [ F4 - Excluir ]

			else if (e.Key.Equals(Key.F4))
			{
				ExcluirRegistro();
			}

			#endregion

			#region [ F6 - Imprimir ]

			else if (e.Key.Equals(Key.F6))
			{
				ImprimirRegistro();
			}

			#endregion
		}

		private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Must run before ExibirRegistro, because that method ends with GravarRegistro(false),
			// which returns early when btnGravar is disabled.
			VerificarPermissoesUsuario();
			if (!Entrada.CodigoEntrada.Equals(0))
				ExibirRegistro();
			else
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

		private void dgItens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (!(dgItens.SelectedItem is Entrada.Item)) return;
			if (Auxiliar.IsAbertoWindow<EntradaItemWindow>())
			{
				// Keeps at most one item window open by closing the existing one before opening
				// another.
				Application.Current.Windows.OfType<EntradaItemWindow>().FirstOrDefault().Close();
			}
			new EntradaItemWindow(Permissao, Entrada, (Entrada.Item)dgItens.SelectedItem).Show();
		}

		private void btnNovoItem_Click(object sender, RoutedEventArgs e)
		{
			// Saves silently first so a new entry gets a code before items are attached. If
			// validation, the date check or permissions stop the save, a new entry keeps code 0
			// and no item window opens.
			GravarRegistro(false);
			if (Entrada.CodigoEntrada.Equals(0)) return;
			if (Auxiliar.IsAbertoWindow<EntradaItemWindow>()) 
			{ 
				Application.Current.Windows.OfType<EntradaItemWindow>().FirstOrDefault().Close();
			}
			new EntradaItemWindow(Permissao, Entrada, new Entrada.Item()).Show();
		}

		private void cboEntidade_SelectionChanged(object sender, RoutedEventArgs e)
		{
			// Reset to "0" first, so a cleared selection leaves code 0, which GravarRegistro
			// stores as the entity code.
			txtRegistroEntidade.Text = "0";
			EntidadeMin entidade = (cboEntidade.SelectedValue as EntidadeMin);
			if (entidade == null) return;
			txtRegistroEntidade.Text = entidade.CodigoEntidade.ToString();
		}

		private void btnNovo_Click(object sender, RoutedEventArgs e)
		{
			NovoRegistro();
		}

		private void cboEntidade_LostFocus(object sender, RoutedEventArgs e)
		{
			// Lets the user type a numeric code instead of a name. For example, typing 15 selects
			// the supplier whose CodigoEntidade is 15. If FindIndex finds none it returns -1, and
			// both the combo text and the code box are cleared.
			int index = Auxiliar.IsInt(cboEntidade.Text);
			if (!index.Equals(0))
			{
				List<EntidadeMin> lista = cboEntidade.Items.Cast<EntidadeMin>().ToList();
				cboEntidade.SelectedIndex = lista.FindIndex(i => i.CodigoEntidade.Equals(index));
			}
			if (cboEntidade.SelectedIndex.Equals(-1))
			{
				cboEntidade.Text = txtRegistroEntidade.Text = string.Empty;
			}
		}

		private void cboOperacao_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			txtRegistroOperacao.Text = "0";
			OperacaoMin operacao = (cboOperacao.SelectedValue as OperacaoMin);
			if (operacao == null) return;
			txtRegistroOperacao.Text = operacao.CodigoOperacao.ToString();
		}

		private void cboOperacao_LostFocus(object sender, RoutedEventArgs e)
		{
			// Same code lookup as cboEntidade_LostFocus, matched against CodigoOperacao. With no
			// match, the operation text and code are cleared.
			int index = Auxiliar.IsInt(cboOperacao.Text);
			if (!index.Equals(0))
			{
				List<OperacaoMin> lista = cboOperacao.Items.Cast<OperacaoMin>().ToList();
				cboOperacao.SelectedIndex = lista.FindIndex(i => i.CodigoOperacao.Equals(index));
			}
			if (cboOperacao.SelectedIndex.Equals(-1))
			{
				cboOperacao.Text = txtRegistroOperacao.Text = string.Empty;
			}
		}

		private void Valor_LostFocus(object sender, RoutedEventArgs e)
		{
			// Shows the parsed value in pt-BR "N" format, e.g. a value of 1234.5 is displayed as
			// "1.234,50".
			if (sender is TextBox)
				(sender as TextBox).Text = Auxiliar.IsDecimal((sender as TextBox).Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));

			// Only these four values are edited here. They are copied into NF, saved silently and,
			// if the save worked, the entry is reloaded so the values from RecuperarValoresEntrada
			// refresh on screen.
			Entrada.NF.ValorSeguro = Auxiliar.IsDecimal(txtValorSeguro.Text);
			Entrada.NF.ValorOutros = Auxiliar.IsDecimal(txtValorOutros.Text);
			Entrada.NF.ValorFrete = Auxiliar.IsDecimal(txtValorFrete.Text);
			Entrada.NF.ValorICMSSubstituicao = Auxiliar.IsDecimal(txtValorICMSSubstituicao.Text);

			GravarRegistro(false);
			if (isGravado) ExibirRegistro();
		}

		private void btnImprimir_Click(object sender, RoutedEventArgs e)
		{
			ImprimirRegistro();
		}

		#endregion

		#region [ Funcoes Genericas ]

		private void VerificarPermissoesUsuario()
		{
			// Both buttons are re-enabled and the excluded marker removed first, so each call
			// starts from a known state before the permission limits are applied.
			btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

			if (leftCommands.Items.Contains(btnRegistroExcluido))
			{
				leftCommands.Items.Remove(btnRegistroExcluido);
			}

			#region [ PODE ALTERAR ]

			if (!Permissao.isAlterar)
			{
				btnGravar.IsEnabled = false;
			}

			#endregion

			#region [ PODE EXCLUIR ]

			// An unsaved entry (code 0) can never be excluded, whatever the permission.
			if (!Permissao.isExcluir || Entrada.CodigoEntrada.Equals(0))
			{
				btnExcluir.IsEnabled = false;
			}
            #endregion
		}
		private void GravarRegistro(bool isExibirMensagem = true)
		{
			isGravado = false;
			// A disabled Gravar button (no isAlterar, or an excluded entry) also blocks the silent
			// saves made by ExibirRegistro, Valor_LostFocus and btnNovoItem_Click.
			if (!btnGravar.IsEnabled) return;
			if (!ValidarCampos()) return;
			DateTime dataEntrada = Auxiliar.IsDate(dtpDataEntrada.SelectedDate?.ToString());
			DateTime dataEmissao = Auxiliar.IsDate(dtpDataEmissao.SelectedDate.ToString());
			// An entry date one day before the emission date is rejected. Equal dates pass.
			if (dataEntrada < dataEmissao)
			{
				Auxiliar.ExibirMensagem("Data de Entrada não pode ser anterior a Data de Emissão da NF", "Operação Não Permitida", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
				return;
			}
			// The code comes from the text box, so a cleared form sends 0 and the save creates a
			// record instead of updating one.
			Entrada.CodigoEntrada = Auxiliar.IsInt(txtCodigoEntrada.Text);
			Entrada.Entidade.CodigoEntidade = Auxiliar.IsInt(txtRegistroEntidade.Text);
			Entrada.DataHoraEntrada = Auxiliar.IsDate(dtpDataEntrada.SelectedDate.ToString());
			Entrada.Observacao = txtObservacao.Text;
			Entrada.Operacao.CodigoOperacao = Auxiliar.IsInt(txtRegistroOperacao.Text);
			Entrada.NF.Chave = txtChaveNF.Text;
			Entrada.NF.DataHoraEmissao = Auxiliar.IsDate(dtpDataEmissao.SelectedDate.ToString());
			Entrada.NF.Modelo = Auxiliar.IsInt(txtModeloNF.Text);
			Entrada.NF.Serie = txtSerieNF.Text;
			Entrada.NF.Numero = Auxiliar.IsInt(txtNumeroNF.Text);
			Entrada.NF.ValorMercadorias = Auxiliar.IsDecimal(txtValorProdutos.Text);
			Entrada.NF.ValorTotal = Auxiliar.IsDecimal(txtValorTotal.Text);
			Entrada.NF.ValorPIS = Auxiliar.IsDecimal(txtValorPIS.Text);
			Entrada.NF.ValorICMS = Auxiliar.IsDecimal(txtValorICMS.Text);
			Entrada.NF.ValorCOFINS = Auxiliar.IsDecimal(txtValorCOFINS.Text);
			Entrada.NF.ValorICMSSubstituicao = Auxiliar.IsDecimal(txtValorICMSSubstituicao.Text);
			Entrada.NF.ValorOutros = Auxiliar.IsDecimal(txtValorOutros.Text);
			Entrada.NF.ValorFrete = Auxiliar.IsDecimal(txtValorFrete.Text);
			Entrada.NF.ValorSeguro = Auxiliar.IsDecimal(txtValorSeguro.Text);
			Entrada.NF.ValorIPI = Auxiliar.IsDecimal(txtValorIPI.Text);
			Entrada.NF.ValorDesconto = Auxiliar.IsDecimal(txtValorDesconto.Text);

			if (EntradasDAO.Gravar(Entrada, true))
			{
				isGravado = true;
				// After an insert, the new code is read back from RecuperarAutoIncrement and
				// shown, so later saves update this record instead of inserting again.
				if (Entrada.CodigoEntrada.Equals(0))
				{
					Entrada.CodigoEntrada = Connection.RecuperarAutoIncrement();
					txtCodigoEntrada.Text = Entrada.CodigoEntrada.ToString();
					Title = $"Entrada #{Entrada.CodigoEntrada}";
				}
				if (Auxiliar.IsAbertoWindow<EntradasWindow>())
				{
					Functions.Functions.ObterWindow<EntradasWindow>().ListarRegistros();
				}
				// Re-applies permissions and the lock state after every successful save.
				VerificarExclusaoLiberacao();
				if (isExibirMensagem) Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title);
				Activate();
			}
		}
		private void ExcluirRegistro()
		{
			if (!btnExcluir.IsEnabled) return;
			if (Entrada.CodigoEntrada.Equals(0)) return;
			// The Tag text is lowercased into the confirmation prompt. Compared with
			// ACAO_INATIVAR, it picks Excluir; any other value calls Liberar.
			string acao = btnExcluir.Tag.ToString();
			if (!Auxiliar.ExibirMensagem($"Confirma {acao.ToLower()} o registro?", Title, MessageBoxTipo.YesNo))
				return;
			if (acao.Equals(Parametros.ACAO_INATIVAR))
			{
				EntradasDAO.Excluir(Entrada);
			}
			else
			{
				EntradasDAO.Liberar(Entrada);
			}
			// After either action, the items, lock state, entry list and product stock windows are
			// all refreshed.
			ListarItens();
			VerificarExclusaoLiberacao();
			if (Auxiliar.IsAbertoWindow<EntradasWindow>())
			{
				Functions.Functions.ObterWindow<EntradasWindow>().ListarRegistros();
			}
			if (Auxiliar.IsAbertoWindow<MercadoriaWindow>())
			{
				Functions.Functions.ObterWindow<MercadoriaWindow>().ListarEstoque();
			}
		}
		public void ExibirRegistro()
		{
			// Replaces the shared Entrada with the repository copy, then with the copy returned by
			// RecuperarValoresEntrada, before any control is filled.
			Entrada = EntradasDAO.Recuperar(Entrada.CodigoEntrada);
			Entrada = EntradasDAO.RecuperarValoresEntrada(Entrada);
			this.Title = $"Entrada #{Entrada.CodigoEntrada}";

			txtCodigoEntrada.Text = Entrada.CodigoEntrada.ToString();
			cboEntidade.Text = Entrada.Entidade.NomeEntidade;
			txtRegistroEntidade.Text = Entrada.Entidade.CodigoEntidade.ToString();
			dtpDataEntrada.SelectedDate = Entrada.DataHoraEntrada;
			txtObservacao.Text = Entrada.Observacao;
			txtChaveNF.Text = Entrada.NF.Chave;
			txtNumeroNF.Text = Entrada.NF.Numero.ToString();
			txtSerieNF.Text = Entrada.NF.Serie;
			txtModeloNF.Text = Entrada.NF.Modelo.ToString();
			// MinValue marks a missing emission date, so the picker is left as it was instead of
			// showing that date.
			if (!Entrada.NF.DataHoraEmissao.Equals(DateTime.MinValue))
				dtpDataEmissao.SelectedDate = Entrada.NF.DataHoraEmissao;
			cboOperacao.Text = Entrada.Operacao.NomeOperacao;
			txtRegistroOperacao.Text = Entrada.Operacao.CodigoOperacao.ToString();
			txtValorICMS.Text = Entrada.NF.ValorICMS.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorPIS.Text = Entrada.NF.ValorPIS.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorICMSSubstituicao.Text = Entrada.NF.ValorICMSSubstituicao.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorCOFINS.Text = Entrada.NF.ValorCOFINS.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorIPI.Text = Entrada.NF.ValorIPI.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorProdutos.Text = Entrada.NF.ValorMercadorias.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorFrete.Text = Entrada.NF.ValorFrete.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorSeguro.Text = Entrada.NF.ValorSeguro.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorOutros.Text = Entrada.NF.ValorOutros.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorTotal.Text = Entrada.NF.ValorTotal.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
			txtValorDesconto.Text = Entrada.NF.ValorDesconto.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));

			// The silent save writes the displayed values back and updates isGravado. Items and
			// lock state are refreshed afterwards.
			GravarRegistro(false);
			ListarItens();
			VerificarExclusaoLiberacao();
		}
		private void VerificarExclusaoLiberacao()
		{
			VerificarPermissoesUsuario();
			// MinValue in DataHoraExclusao marks an active entry: fields unlock, the marker is
			// removed, and the delete button uses the BotaoExcluir style. Otherwise fields lock,
			// Gravar is disabled, the marker shows who excluded it and when, and the button uses
			// BotaoLiberar.
			if (Entrada.DataHoraExclusao.Equals(DateTime.MinValue))
			{
				#region [ SE NAO EXCLUIDO HABILITA CAMPOS ]

				AlterarBloqueioCampos(true);
				if (leftCommands.Items.Contains(btnRegistroExcluido))
					leftCommands.Items.Remove(btnRegistroExcluido);
				btnExcluir.Style = (Style)FindResource("BotaoExcluir");
				if (Permissao.isAlterar)
					btnGravar.IsEnabled = true;
				#endregion
			}
			else
			{
				#region [ SE EXCLUIDO BLOQUEIA CAMPOS E HABILITA BOTAO LIBERAR REGISTRO ]

				AlterarBloqueioCampos(false);
				btnGravar.IsEnabled = false;
				if (!leftCommands.Items.Contains(btnRegistroExcluido))
					leftCommands.Items.Add(btnRegistroExcluido);
				btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Entrada.UsuarioExclusao.NomeUsuario + " EM " + Entrada.DataHoraExclusao.ToString();
				btnExcluir.Style = (Style)FindResource("BotaoLiberar");

				#endregion
			}
		}
		private void AlterarBloqueioCampos(bool isLiberado)
		{
			// Only these controls follow the lock. The other value boxes (ICMS, PIS, COFINS, IPI,
			// products, total, discount) keep whatever enabled state they have.
			cboEntidade.IsEnabled = dtpDataEntrada.IsEnabled = txtObservacao.IsEnabled = btnNovoItem.IsEnabled = 
				cboOperacao.IsEnabled = txtChaveNF.IsEnabled = txtModeloNF.IsEnabled = txtSerieNF.IsEnabled = txtNumeroNF.IsEnabled = 
				 dtpDataEmissao.IsEnabled = txtValorSeguro.IsEnabled = txtValorICMSSubstituicao.IsEnabled = txtValorFrete.IsEnabled = 
				 txtValorOutros.IsEnabled = isLiberado;

		}
		private void ListarItens()
		{
			List<Entrada.Item> lista = EntradasDAO.ListarItens(Entrada.CodigoEntrada);
			dgItens.ItemsSource = lista;
			// Sums Subtotal over items not marked IsExcluido, in pt-BR currency. For example,
			// items of 10,00 and 5,50 plus an excluded item of 3,00 show R$ 15,50.
			lblValorTotalItens.Content = "Valor Total dos Itens: " + 
				lista.Where(i => !i.IsExcluido)
				.Sum(i => i.Subtotal).ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
			// Item changes can affect stock, so an open product window reloads its stock.
			if (Auxiliar.IsAbertoWindow<MercadoriaWindow>())
			{
				Functions.Functions.ObterWindow<MercadoriaWindow>().ListarEstoque();
			}
		}
		private void LimparCampos()
		{
			#region [ LIMPA DADOS ]

			this.Title = "Nova Entrada";
			txtCodigoEntrada.Text = txtObservacao.Text = txtChaveNF.Text = txtNumeroNF.Text = txtSerieNF.Text = txtModeloNF.Text = 
				txtValorICMS.Text = txtValorCOFINS.Text = txtValorICMSSubstituicao.Text = txtValorPIS.Text =
				txtValorIPI.Text = txtValorProdutos.Text = txtValorFrete.Text = txtValorSeguro.Text = txtValorOutros.Text = 
				txtValorTotal.Text = txtValorDesconto.Text = string.Empty;


			cboEntidade.SelectedIndex = -1;
			dtpDataEntrada.SelectedDate = dtpDataEmissao.SelectedDate = null;
			dgItens.ItemsSource = null;
			// A configured default purchase operation (non-zero code) is pre-filled. Otherwise the
			// operation fields keep their previous contents.
			if (!Parametros.Configuracao.OperacaoPadraoCompra.CodigoOperacao.Equals(0))
			{
				cboOperacao.Text = Parametros.Configuracao.OperacaoPadraoCompra.NomeOperacao;
				txtRegistroOperacao.Text = Parametros.Configuracao.OperacaoPadraoCompra.CodigoOperacao.ToString();
			}

			// A fresh Entrada object is created before the lock state is re-applied, so exclusion
			// data and the code from the previous record no longer affect the buttons.
			Entrada = new Entrada();
			VerificarExclusaoLiberacao();

			#endregion
		}
		private void NovoRegistro()
		{
			LimparCampos();
			cboEntidade.Focus();
		}
		/// <summary>
		/// Returns true when valid, despite the variable name. All missing fields are gathered into
		/// one message: the entry date always, and the operation only when fiscal use is on.
		/// </summary>
		private bool ValidarCampos()
		{
			string msg = string.Empty;
			bool erro = true;

			if (Auxiliar.IsDate(dtpDataEntrada.SelectedDate.ToString()).Equals(DateTime.MinValue))
			{
				msg += "\n• Data";
			}
			if (Parametros.Configuracao.isPodeUtilizarFiscal)
			{
				if (Auxiliar.IsInt(txtRegistroOperacao.Text).Equals(0))
				{
					msg += "\n• Operação";
				}
			}

			if (!msg.Equals(string.Empty))
			{
				Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + msg, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
				erro = false;
			}

			return erro;
		}

		private void ImprimirRegistro()
		{
			if (btnImprimir.Visibility == Visibility.Hidden)
				return;

			// Printing needs a non-empty XML containing a double quote. The XML is copied into NF
			// before EnvioFiscal.Imprimir runs, and any non-empty Item2 text it returns is shown
			// as a warning.
			if (Entrada.XML.Equals(string.Empty) || !Entrada.XML.Contains("\""))
			{
				Auxiliar.ExibirMensagem("A entrada não possui um XML vinculado!", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
				return;
			}

			Entrada.NF.XML = Entrada.XML;
			var envio = EnvioFiscal.Imprimir(Entrada.NF, true);
			if (!envio.Item2.Equals(string.Empty))
				Auxiliar.ExibirMensagem(envio.Item2, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
		}
		#endregion

	}
}
