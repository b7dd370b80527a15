/*
 * Date-range dialog: on confirm it reads both date pickers into DataInicial and DataFinal and sets
 * DialogResult to true only when both dates were chosen, with DateTime.MinValue standing for a
 * date not given.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Advanced.Functions;

namespace Advanced.View
{
    /// <summary>
    /// Lógica interna para PeriodoWindow.xam
    /// </summary>
    public partial class PeriodoWindow
    {
        public DateTime DataInicial { get; set; } = DateTime.MinValue;
        public DateTime DataFinal { get; set; } = DateTime.MinValue;

        public PeriodoWindow()
        {
            InitializeComponent();
        }

        private void btnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            // Both properties are assigned before the checks below, which treat DateTime.MinValue
            // from IsDate as a picker with no date chosen.
            DataInicial = dtpDataInicial.SelectedDate.ToString().IsDate();
            DataFinal = dtpDataFinal.SelectedDate.ToString().IsDate();

            if (dtpDataInicial.SelectedDate.ToString().IsDate().Equals(DateTime.MinValue))
            {
                "A data inicial não foi informada.".ExibirMensagem(Title);
                return;
            }

            if (dtpDataFinal.SelectedDate.ToString().IsDate().Equals(DateTime.MinValue))
            {
                "A data final não foi informada.".ExibirMensagem(Title);
                return;
            }

            // Setting DialogResult closes the dialog. Escape and the close button leave it unset,
            // so the caller gets no confirmation.
            DialogResult = true;
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }
    }
}
