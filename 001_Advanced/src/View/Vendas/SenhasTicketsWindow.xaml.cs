/*
 * Manages ticket passwords by date in a WPF window. The grid lists stored passwords, and clicking
 * a row loads it into the editor, while clicking its "X" column deletes it. A password can be
 * scheduled for a chosen date, or the current one can be changed; a changed password is stored
 * with the current time and also saved to the configuration. Every change reloads the grid through
 * ListarSenhas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Vendas;
using MahApps.Metro.Controls;
using static Advanced.Functions.Auxiliar;
using static Advanced.Functions.Functions;

namespace Advanced.View.Vendas;
using static global::Advanced.Domain.Entities.Parametros;

public partial class SenhasTicketsWindow : MetroWindow
{
  public SenhasTicketsWindow()
  {
    InitializeComponent();
    txtSenhaAtual.Focus();
  }

  private void dgSenhas_MouseUp(object sender, MouseButtonEventArgs e)
  {
    if (dgSenhas.SelectedItem is not SenhaTickets senha) return;

    var coluna = string.Empty;

    if (dgSenhas.CurrentColumn is {} x && x.Header is not null)
      coluna = x.Header.ToString();

    // The fields are cleared before branching, so a deletion leaves the editor empty.
    dtpData.SelectedDate = null;
    txtSenha.Text = string.Empty;

    if (coluna.Equals("X"))
    {
      SenhasTicketsDAO.Excluir(senha);
      ListarSenhas();
    }
    else
    {
      dtpData.SelectedDate = senha.DataSenha;
      txtSenha.Text = senha.Senha;
    }
  }

  private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
  {
    // An open FrenteCaixaWindow is dimmed to half opacity while this window loads.
    if (IsAbertoWindow<FrenteCaixaWindow>())
      ObterWindow<FrenteCaixaWindow>().Opacity = 0.5;

    ListarSenhas();

    txtSenhaAtual.Text = Configuracao.SenhaTickets;
  }

  private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
  {
    if (e.Key.Equals(Key.Escape))
      Close();
  }

  private void btnProgramarSenha_Click(object sender, RoutedEventArgs e)
  {
    // A result equal to DateTime.MinValue is treated as no date chosen, and nothing is saved.
    if (IsDate(dtpData.SelectedDate.ToString()).Equals(DateTime.MinValue))
    {
      ExibirMensagem("A data não foi informada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true);
      return;
    }

    var senha = new SenhaTickets
    {
      DataSenha = IsDate(dtpData.SelectedDate.ToString()),
      Senha = txtSenha.Text.Trim()
    };

    SenhasTicketsDAO.Gravar(senha);
    ListarSenhas();

    // The editor is reset only after the save and reload succeed.
    txtSenha.Text = string.Empty;
    dtpData.SelectedDate = null;
  }

  private void btnAlterarSenha_Click(object sender, RoutedEventArgs e)
  {
    var senha = new SenhaTickets
    {
      DataSenha = DateTime.Now,
      Senha = txtSenhaAtual.Text.Trim()
    };

    SenhasTicketsDAO.Gravar(senha);
    ListarSenhas();

    // The configuration value is set after the dated record is stored, then persisted as a whole.
    Configuracao.SenhaTickets = txtSenhaAtual.Text.Trim();
    ConfiguracoesDAO.Gravar();
  }

  private void ListarSenhas() => dgSenhas.ItemsSource = SenhasTicketsDAO.Listar();
}
