/*
 * Fills two pie charts on the business window, one for merchandise and one for users, from rows
 * returned by DashboardDAO for the selected year and type. Each method clears its record label,
 * hides its month and day column charts, and sets the label format from the type combo box. It
 * then builds one pie slice per row and swaps the finished collection into its chart. The two
 * methods write only to their own controls.
 */
using Advanced.Repository;
using Advanced.Domain.Entities;
using LiveCharts.Defaults;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace Advanced.View
{
    public partial class MeuNegocioWindow : MetroWindow
    {
        private void PesquisarMercadorias()
        {
            // With no years loaded, the year lookup below has nothing to index, so the method
            // stops before changing any control.
            if (cboAnoMercadorias.Items.Count.Equals(0))
            {
                return;
            }
            lblRegistroMercadorias.Content = string.Empty;
            colunasDiasMercadorias.Visibility = colunasMesesMercadorias.Visibility = Visibility.Hidden;
            int tipoMercadorias = cboTipoMercadorias.SelectedIndex;
            // Type index 1 is currency mode, where all three formatters show pt-BR currency, e.g.
            // 1234.5 becomes "R$ 1.234,50". Any other index sets them to null, which leaves the
            // chart's default number format.
            if (tipoMercadorias.Equals(1))
            {
                pizzaFormatterMercadorias.LabelFormatter = colunasMesesFormatterMercadorias.LabelFormatter = colunasDiasFormatterMercadorias.LabelFormatter = value => value.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            else
            {
                pizzaFormatterMercadorias.LabelFormatter = colunasMesesFormatterMercadorias.LabelFormatter = colunasDiasFormatterMercadorias.LabelFormatter = null;
            }
            // The year is sent to the query as the selected item's text, together with the raw
            // type index.
            string ano = cboAnoMercadorias.Items[cboAnoMercadorias.SelectedIndex].ToString();
            List<DashModel> lista = DashboardDAO.ListarMercadorias(cboTipoMercadorias.SelectedIndex, ano);
            LiveCharts.SeriesCollection series = new LiveCharts.SeriesCollection();
            foreach (DashModel item in lista)
            {
                // With description X and value 150, mode 1 gives "X - R$ 150,00" and other modes
                // give "X - 150".
                string title = item.Descricao;
                if (tipoMercadorias.Equals(1))
                {
                    title += $" - {item.Valor.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))}";
                }
                else
                {
                    title += $" - {item.Valor}";
                }
                // Each row becomes its own single-value pie series, so each slice gets its own
                // title and legend entry. Tag joins Tipo, Obs and Obs2 with '|'.
                series.Add(new LiveCharts.Wpf.PieSeries
                {
                    Tag = $"{item.Tipo}|{item.Obs}|{item.Obs2}",
                    Title = title,
                    Values = new LiveCharts.ChartValues<ObservableValue>
                        {
                            new ObservableValue(Convert.ToDouble(item.Valor))
                        },
                    DataLabels = true
                });
            }
            // Assigning a new collection replaces every slice from the previous search instead of
            // adding to it.
            pizzaMercadorias.Series = series;
        }
        private void PesquisarUsuarios()
        {
            // This follows the same steps as the merchandise search, but uses the user controls
            // and the user query.
            if (cboAnoUsuarios.Items.Count.Equals(0))
            {
                return;
            }
            lblRegistroUsuarios.Content = string.Empty;
            colunasDiasUsuarios.Visibility = colunasMesesUsuarios.Visibility = Visibility.Hidden;
            int tipoUsuarios = cboTipoUsuarios.SelectedIndex;
            if (tipoUsuarios.Equals(1))
            {
                pizzaFormatterUsuarios.LabelFormatter = colunasMesesFormatterUsuarios.LabelFormatter = colunasDiasFormatterUsuarios.LabelFormatter = value => value.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            else
            {
                pizzaFormatterUsuarios.LabelFormatter = colunasMesesFormatterUsuarios.LabelFormatter = colunasDiasFormatterUsuarios.LabelFormatter = null;
            }
            string ano = cboAnoUsuarios.Items[cboAnoUsuarios.SelectedIndex].ToString();
            List<DashModel> lista = DashboardDAO.ListarUsuarios(cboTipoUsuarios.SelectedIndex, ano);
            LiveCharts.SeriesCollection series = [];
            foreach (DashModel item in lista)
            {
                string title = item.Descricao;
                if (tipoUsuarios.Equals(1))
                {
                    title += $" - {item.Valor.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"))}";
                }
                else
                {
                    title += $" - {item.Valor}";
                }
                // Unlike the merchandise slices, Tag here holds only Tipo.
                series.Add(new LiveCharts.Wpf.PieSeries
                {
                    Tag = item.Tipo,
                    Title = title,
                    Values = new LiveCharts.ChartValues<ObservableValue>
                        {
                            new ObservableValue(Convert.ToDouble(item.Valor))
                        },
                    DataLabels = true
                });
            }
            // The new collection replaces the earlier user slices.
            pizzaUsuarios.Series = series;
        }
    }
}
