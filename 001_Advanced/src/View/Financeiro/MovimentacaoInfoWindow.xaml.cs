/*
 * Displays a prepared text for one cash movement. When the movement is linked to a sale, it can
 * open that sale using only the sale code.
 */
using Advanced.Domain.Entities;
using Advanced.View.Estoque;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Financeiro
{
    /// <summary>
    /// As informações de uma movimentação do caixa (aberta pelo ControleCaixaWindow); a saída ligada a ela pode ser visualizada.
    /// </summary>
    public partial class MovimentacaoInfoWindow : MetroWindow
    {
        private int CodigoSaida { get; }

        public MovimentacaoInfoWindow(int codigoSaida, string informacoes)
        {
            InitializeComponent();
            CodigoSaida = codigoSaida;
            txtInformacoes.Text = informacoes;
            // A code of 0 means there is no linked sale, so the button stays disabled.
            btnVisualizarSaida.IsEnabled = codigoSaida != 0;
        }

        private void btnVisualizarSaida_Click(object sender, RoutedEventArgs e)
        {
            // The sale is opened with the user's permission for the sales history menu; if that
            // menu has no entry, an empty PermissaoMenu is used.
            var permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Histórico de Vendas") ?? new PermissaoMenu();
            // Only CodigoSaida is set on the Saida passed in, and the sale window opens modal over
            // this one.
            new SaidaWindow(permissao, new Domain.Entities.Estoque.Saida { CodigoSaida = CodigoSaida }).ShowDialog();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
