/*
 * A WPF dialog that looks up a company by CNPJ and hands the result back through DialogResult and
 * the EmpresaInfo and Entidade properties. Pressing F3 checks local entities first and, only when
 * none matches, awaits the external CNPJ lookup behind a loading indicator. The confirm button
 * skips both the length check and the local check.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Advanced.Repository.Cadastros;

namespace Advanced.View
{
	/// <summary>
	/// Lógica interna para PesquisaCNPJWindow.xaml
	/// </summary>
	public partial class PesquisaCNPJWindow
	{
		public PesquisaCNPJWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Set only when a stored entity matches; a remote lookup leaves it at its default.
		/// </summary>
		public Entidade Entidade { get; set; } = new();
		public EmpresaInfo EmpresaInfo { get; set; } = new();

		private void BackgroundWorkerPesquisa_DoWork(object sender, DoWorkEventArgs e)
		{
			// Blocks the worker thread on the async lookup and stores the result in e.Result.
			e.Result = PesquisaCNPJReceita.ConsultarCnpj(e.Argument as string).GetAwaiter().GetResult();
		}

		private async void btnConfirmar_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(txtCNPJ.Text))
			{
				"Favor informar CNPJ.".ExibirMensagem("Cnpj vazio");
				return;
			}

			EmpresaInfo = await PesquisaCNPJReceita.ConsultarCnpj(txtCNPJ.Text);

			// A null result or a blank CNPJ keeps the window open, with DialogResult unset.
			if (EmpresaInfo != null && !string.IsNullOrWhiteSpace(EmpresaInfo.CNPJ))
			{
				DialogResult = true;
				Close();
			}
		}
		private void btnFechar_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			CarregarInformacoes();
		}

		private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
			else if (e.Key == Key.F3)
			{
				ConfirmarPesquisa();
			}
			else if (e.Key == Key.F4)
			{
				CarregarInformacoes();
			}
		}

		private async void ConfirmarPesquisa()
		{
			// The raw text length is counted, so a formatted value such as "12.345.678/0001-90"
			// (18 characters) is rejected.
			if (string.IsNullOrWhiteSpace(txtCNPJ.Text) || txtCNPJ.Text.Length != 14)
			{
				txtCNPJ.Focus();
				"O CNPJ não foi informado corretamente.".ExibirMensagem(Title);
				return;
			}

			// checa se empresa já está no banco
			var entidade = EntidadesDAO.RecuperarPorCpf(txtCNPJ.Text, "");

			// A positive code marks a stored match. It is mapped into EmpresaInfo so callers read
			// the same fields as after a remote lookup.
			if (entidade.CodigoEntidade > 0)
			{
				EmpresaInfo = new EmpresaInfo { CNPJ = entidade.CpfCnpj, Nome = entidade.RazaoSocial, Fantasia = entidade.NomeEntidade, Telefone = entidade.Telefone, Email = entidade.Email };
				Entidade = entidade;
				DialogResult = true;
				Close();
				return;
			}

			"Pesquisando CNPJ...".IniciarLoading();
			EmpresaInfo = await PesquisaCNPJReceita.ConsultarCnpj(txtCNPJ.Text);
			Auxiliar.FinalizarLoading();

			if (EmpresaInfo != null && !string.IsNullOrWhiteSpace(EmpresaInfo.CNPJ))
			{
				DialogResult = true;
				Close();
			}
		}

		private void CarregarInformacoes()
		{

		}
	}
}
