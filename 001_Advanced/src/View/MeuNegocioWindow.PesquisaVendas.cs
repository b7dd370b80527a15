/*
 * Builds the yearly sales charts of the business window. It reads the chosen year and measure from
 * two combo boxes and fetches that year's rows from DashboardDAO. For each sale channel that is in
 * use, it adds one pie slice holding the year's total and one column series holding twelve monthly
 * totals. The combo boxes must already be filled before this runs, and the channel flags decide
 * which channels appear. Rows whose Tipo matches no handled channel are never drawn.
 */
using Advanced.Domain.Entities;
using Advanced.Repository;
using LiveCharts;
using LiveCharts.Wpf;
using MahApps.Metro.Controls;
using MessagingToolkit.QRCode.Codec;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Advanced.View
{
    /// <summary>
    /// Lógica interna para MeuNegocioWindow.xam
    /// </summary>
    public partial class MeuNegocioWindow : MetroWindow
    {
        /// <summary>
        /// Rebuilds the pie chart and the monthly column chart from scratch. Both new series
        /// collections are assigned only at the end, so the charts switch from the old data to the
        /// new in one step.
        /// </summary>
        private void PesquisarVendas()
        {
            // With no years loaded there is nothing to query. The method returns before touching
            // any control, so the charts keep whatever they showed before.
            if(cboAnoVendas.Items.Count.Equals(0)) return;

            // Hides both column charts first. Only the monthly chart is made visible again further
            // down, so the daily chart always stays hidden after this refresh.
            colunasDiasVendas.Visibility = colunasMesesVendas.Visibility = Visibility.Hidden;
            lblRegistroVendas.Content = "VENDAS MENSAIS POR TIPO";
            
            // The year is read by position, so an item must be selected whenever the list has
            // items.
            var ano       = cboAnoVendas.Items[cboAnoVendas.SelectedIndex].ToString();
            // The measure index and the year text go to the data layer. Each returned row carries
            // a channel name in Tipo, a month number in Mes and an amount in Valor.
            var vendas    = DashboardDAO.ListarVendasPorAno(cboTipoVendas.SelectedIndex, ano);

            // Fresh collections on every call mean series from an earlier call never pile up.
            SeriesCollection pie = new SeriesCollection(), colunas = new SeriesCollection();

            // Measure index 0 clears the label formatters, so LiveCharts falls back to its default
            // number labels. Any other index formats labels as Brazilian currency, for example
            // 1234.5 becomes "R$ 1.234,50". All three formatters always change together.
            if(cboTipoVendas.SelectedIndex.Equals(0))
                pizzaFormatterVendas.LabelFormatter = colunasMesesFormatterVendas.LabelFormatter =
                                                                colunasDiasFormatterVendas.LabelFormatter = null;
            else
                pizzaFormatterVendas.LabelFormatter = colunasMesesFormatterVendas.LabelFormatter =
                  colunasDiasFormatterVendas.LabelFormatter = value => value.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));

            // The monthly chart is shown before the series are built, but it gets its data only at
            // the end of the method.
            colunasMesesVendas.Visibility = Visibility.Visible;

            // Channels appear only when their flag is set, and each one follows the same pattern:
            // a year total, a titled slice, then twelve monthly sums.
            if (IsUtilizaComandas)
            {
                // Sum over an empty match gives 0, so an enabled channel with no sales still gets
                // a zero slice.
                var qtde = vendas.Where(r => r.Tipo.Equals("Comandas")).Sum(r => r.Valor);
                var track = "Comandas - ";

                // The legend title repeats the year total. Index 1 shows currency, as in "Comandas
                // - R$ 150,00". Every other index uses the plain decimal text, as in "Comandas -
                // 12". Index 2 or higher therefore gets currency data labels but a plain title.
                if(cboTipoVendas.SelectedIndex.Equals(1))
                    track += qtde.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                else track += qtde.ToString();

                // PieSeries values are doubles, so the decimal total is converted. The Tag keeps
                // the raw channel name, separate from the title that carries the total.
                pie.Add(new PieSeries
                {
                    Tag    = "Comandas",
                    Title  = track,
                    Fill   = (SolidColorBrush)new BrushConverter().ConvertFrom("#16AADB"),
                    Values = new LiveCharts.ChartValues<LiveCharts.Defaults.ObservableValue>{new LiveCharts.Defaults.ObservableValue(Convert.ToDouble(qtde))},
                    DataLabels = true
                    });

                // The list always holds twelve entries, one per month from 1 to 12, in order. A
                // month with no rows gives 0, so every bar stays lined up with its month even when
                // data is sparse. The fill matches the slice colour, so one channel has the same
                // colour in both charts.
                colunas.Add(new ColumnSeries
                {
                    Title  = "Comandas",
                    Values = new LiveCharts.ChartValues<decimal>
                    {
                        vendas.Where(r => r.Mes.Equals(1) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(2) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(3) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(4) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(5) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(6) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(7) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(8) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(9) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(10) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(11) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(12) && r.Tipo.Equals("Comandas")).Sum(r => r.Valor)
                    },
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#16AADB")
                });
            }

            // Deliverys uses the same pattern as Comandas, with its own colour shared by its slice
            // and its columns.
            if (IsUtilizaDeliverys)
            {
                var qtde = vendas.Where(r => r.Tipo.Equals("Deliverys")).Sum(r => r.Valor);
                var track = "Deliverys - ";

                if(cboTipoVendas.SelectedIndex.Equals(1))
                    track += qtde.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                else track += qtde.ToString();

                pie.Add(new PieSeries
                {
                    Tag    = "Deliverys",
                    Title  = track,
                    Fill   = (SolidColorBrush)new BrushConverter().ConvertFrom("#f28343"),
                    Values = new LiveCharts.ChartValues<LiveCharts.Defaults.ObservableValue>{new LiveCharts.Defaults.ObservableValue(Convert.ToDouble(qtde))},
                    DataLabels = true
                });

                colunas.Add(new ColumnSeries
                {
                    Title = "Deliverys",
                    Values = new LiveCharts.ChartValues<decimal>
                    {
                        vendas.Where(r => r.Mes.Equals(1) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(2) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(3) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(4) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(5) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(6) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(7) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(8) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(9) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(10) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(11) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(12) && r.Tipo.Equals("Deliverys")).Sum(r => r.Valor)
                    },
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#f28343")
                });
            }

            // PDV is forced on when the fetched year contains any PDV row, even if the PDV flag is
            // off. This keeps recorded PDV sales from vanishing from the charts.
            var PDVSolicitado = vendas.Where(r => r.Tipo.Equals("PDV")).Count() > 0;

            // Unlike the other channels, PDV depends on the data as well as on its flag.
            if(IsUtilizaPDV || PDVSolicitado)
            {
                // The total covers every PDV row of the year, and it is 0 only when the flag alone
                // enabled the channel.
                var qtde = vendas.Where(r => r.Tipo.Equals("PDV")).Sum(r => r.Valor);
                var track = "PDV - ";

                if(cboTipoVendas.SelectedIndex.Equals(1))
                    track += qtde.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                else track += qtde.ToString();

                pie.Add(new PieSeries
                {
                    Tag    = "PDV",
                    Title  = track,
                    Fill   = (SolidColorBrush)new BrushConverter().ConvertFrom("#bc59ff"),
                    Values = new LiveCharts.ChartValues<LiveCharts.Defaults.ObservableValue>{new LiveCharts.Defaults.ObservableValue(Convert.ToDouble(qtde))},
                    DataLabels = true
                });  

                colunas.Add(new ColumnSeries
                {
                    Title = "PDV",
                    Values = new LiveCharts.ChartValues<decimal>
                    {
                        vendas.Where(r => r.Mes.Equals(1) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(2) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(3) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(4) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(5) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(6) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(7) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(8) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(9) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(10) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(11) && r.Tipo.Equals("PDV")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(12) && r.Tipo.Equals("PDV")).Sum(r => r.Valor)
                    },
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#bc59ff")
                });
            }

            // Tickets is handled last, so its slice and columns come after any enabled earlier
            // channels in both collections.
            if(IsUtilizaTickets)
            {
                var qtde = vendas.Where(r => r.Tipo.Equals("Tickets")).Sum(r => r.Valor);
                var track = "Tickets - ";

                if(cboTipoVendas.SelectedIndex.Equals(1))
                    track += qtde.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                else track += qtde.ToString();

                pie.Add(new PieSeries
                {
                    Tag    = "Tickets",
                    Title  = track,
                    Fill   = (SolidColorBrush)new BrushConverter().ConvertFrom("#16db6b"),
                    Values = new LiveCharts.ChartValues<LiveCharts.Defaults.ObservableValue>{new LiveCharts.Defaults.ObservableValue(Convert.ToDouble(qtde))},
                    DataLabels = true
                });   

                // Same twelve-month layout as the other channels, so all column series line up on
                // the same month axis.
                colunas.Add(new ColumnSeries
                {
                    Title = "Tickets",
                    Values = new LiveCharts.ChartValues<decimal>
                    {
                        vendas.Where(r => r.Mes.Equals(1) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(2) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(3) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(4) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(5) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(6) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(7) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(8) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(9) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(10) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(11) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor),
                        vendas.Where(r => r.Mes.Equals(12) && r.Tipo.Equals("Tickets")).Sum(r => r.Valor)
                    },
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#16db6b")
                });
            }

            // Slices and column series were added in the same channel order with matching colours,
            // so the pie and the column chart read consistently side by side.
            pizzaVendas.Series = pie;
            colunasMesesVendas.Series = colunas;
        }
    }
}
