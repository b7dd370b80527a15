/*
 * Lists invoices for a date range and starts the invoice actions that do not need an invoice open:
 * opening one, creating a blank model 55 invoice, or voiding a range of numbers. Both date pickers
 * start on today, and an empty picker also counts as today when listing. Creating and voiding
 * depend on Permissao.isAlterar, and the opened NotaFiscalWindow receives the same permission.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Advanced.Fiscal;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    /// <summary>
    /// As notas fiscais emitidas no período (NotasFiscaisDAO.ListarPorPeriodo); o duplo clique abre a nota,
    /// Nova NF-e abre uma NF-e (modelo 55) em branco e Inutilizar inutiliza uma faixa de números (EnvioFiscal.Inutilizar).
    /// </summary>
    public partial class NotasFiscaisWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }

        public NotasFiscaisWindow(PermissaoMenu permissao)
        {
            InitializeComponent();
            Permissao = permissao;
            btnNovaNFe.IsEnabled = btnInutilizar.IsEnabled = Permissao.isAlterar;
            dtpDataInicial.SelectedDate = dtpDataFinal.SelectedDate = DateTime.Today;
        }

        /// <summary>
        /// A cleared picker falls back to today, so clearing both pickers lists today's invoices.
        /// </summary>
        public void ListarRegistros() =>
            dgRegistros.ItemsSource = NotasFiscaisDAO.ListarPorPeriodo(dtpDataInicial.SelectedDate ?? DateTime.Today, dtpDataFinal.SelectedDate ?? DateTime.Today, true);

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e) => ListarRegistros();

        private void dgRegistros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgRegistros.SelectedItem is not NotaFiscal notaFiscal)
                return;

            // An open NotaFiscalWindow is closed first, so only one invoice is edited at a time
            // from this list.
            if (Auxiliar.IsAbertoWindow<NotaFiscalWindow>())
                Functions.Functions.ObterWindow<NotaFiscalWindow>().Close();

            new NotaFiscalWindow(Permissao, notaFiscal).Show();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F5)
                ListarRegistros();
        }

        private void btnNovaNFe_Click(object sender, RoutedEventArgs e)
        {
            if (Auxiliar.IsAbertoWindow<NotaFiscalWindow>())
                Functions.Functions.ObterWindow<NotaFiscalWindow>().Close();

            // The new header is model 55, series "1", the configured environment, the current time
            // for both dates, and the default sale operation looked up by its code.
            // CodigoNotaFiscal stays 0, so NotaFiscalWindow inserts the invoice on its first save.
            new NotaFiscalWindow(Permissao, new NotaFiscal
            {
                Modelo = 55, Serie = "1", Ambiente = Parametros.Configuracao.AmbienteNF, DataHoraCadastro = DateTime.Now, DataMovimentacao = DateTime.Now,
                Operacao = OperacoesDAO.Recuperar(Parametros.Configuracao.OperacaoPadraoVenda.CodigoOperacao.ToString())
            }).Show();
        }

        private void btnInutilizar_Click(object sender, RoutedEventArgs e)
        {
            // The selected invoice supplies model, series and the suggested first number. With no
            // selection, a model 55, series "1" invoice is used, and its default Numero is
            // suggested.
            var nota = dgRegistros.SelectedItem as NotaFiscal ?? new NotaFiscal { Modelo = 55, Serie = "1" };
            var inicial = Functions.Functions.ExibirInput("Número inicial:", Title, valor: nota.Numero.ToString());
            if (!inicial.Confirmado) return;
            // The final number defaults to the initial one, so accepting both prompts as offered
            // voids a single number, for example 120 to 120.
            var final = Functions.Functions.ExibirInput("Número final:", Title, valor: inicial.Valor);
            if (!final.Confirmado) return;
            var justificativa = Functions.Functions.ExibirInput("Justificativa da inutilização:", Title);
            if (!justificativa.Confirmado) return;

            // The typed numbers are converted with Auxiliar.IsInt; the list is reloaded after the
            // result is shown.
            var retorno = EnvioFiscal.Inutilizar(nota.Modelo, nota.Serie, Auxiliar.IsInt(inicial.Valor), Auxiliar.IsInt(final.Valor), justificativa.Valor);
            Auxiliar.ExibirMensagem($"{retorno.Item1} - {retorno.Item2}", Title);
            ListarRegistros();
        }

        private void btnPesquisar_Click(object sender, RoutedEventArgs e) => ListarRegistros();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
