/*
 * Shows the payment lines of one sale in an editable grid. On save it copies each line's payment
 * method onto the cash movements of that sale, matched by position. Pagamentos is loaded once on
 * Loaded and is the same list the grid edits, so btnGravar_Click reads the user's changes straight
 * from it.
 */
using System.Windows;
using System.Windows.Input;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using MahApps.Metro.Controls;

namespace Advanced.View.Estoque;

/// <summary>
/// Pagamentos de uma saída (aberta pelo botão Editar de SaidaWindow). Lista as formas de pagamento gravadas da saída
/// e grava a forma trocada em cada movimentação do caixa.
/// </summary>
public partial class EditarPagamentoWindow : MetroWindow
{
    private int CodigoSaida { get; set; }
    private List<FormaPagamento> Pagamentos { get; set; } = new();

    public EditarPagamentoWindow(int codigoSaida)
    {
        InitializeComponent();
        CodigoSaida = codigoSaida;
    }

    private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        colFormaPagamento.ItemsSource = FormasPagamentoDAO.ListarMin();
        // The same list is bound to the grid and kept in Pagamentos, so a form chosen in the grid
        // is written into the object that is saved later.
        dgPagamentos.ItemsSource = Pagamentos = SaidasDAO.ListarPagamentosPorSaida(CodigoSaida);
    }

    private void btnGravar_Click(object sender, RoutedEventArgs e)
    {
        // Commits a cell that is still being edited; without this, the last choice could be
        // missing from Pagamentos when the loop reads it.
        dgPagamentos.CommitEdit();
        var movimentacoes = CaixasDAO.ListarMovimentacoesPorSaida(CodigoSaida);
        // Movements and payments are paired by index, and the loop stops at the shorter list. With
        // 3 movements and 2 payments, only the first 2 movements are updated. Only the payment
        // method code is changed on each movement.
        for (int i = 0; i < movimentacoes.Count && i < Pagamentos.Count; i++)
        {
            movimentacoes[i].FormaPagamento.CodigoFormaPagamento = Pagamentos[i].CodigoFormaPagamento;
            CaixasDAO.AtualizarMovimentacao(movimentacoes[i]);
        }

        Auxiliar.ExibirMensagem("Pagamentos gravados com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2, true, MessageBoxTamanho.Pequeno, true);
    }

    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
}
