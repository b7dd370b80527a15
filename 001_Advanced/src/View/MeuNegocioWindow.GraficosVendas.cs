/*
 * Drives the drill-down dashboard charts in the business window. A user pie slice opens a
 * twelve-month column chart for that user, and a month column then opens a per-day chart for that
 * month. Sales month columns open a per-day chart split by sale type. The user handlers share the
 * RegistroUsuarios string: the pie click sets it to 'id|title' and the month click splits it
 * again, so the month drill-down needs a slice to have been clicked first. Data comes from
 * DashboardDAO calls filtered by the year and type combo boxes, and each drill-down swaps which
 * chart is visible before assigning new series.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using LiveCharts;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Advanced.View
{
    /// <summary>
    /// Lógica interna para MeuNegocioWindow.xaml
    /// </summary>
    public partial class MeuNegocioWindow : MetroWindow
    {
        /// <summary>
        /// Handles a click on a user pie slice. The slice's Tag carries the user identifier, and
        /// its Fill is reused so the drill-down columns match the slice colour.
        /// </summary>
        void pizzaUsuarios_DataClick(object sender, ChartPoint chartPoint)
        {
            var cor = ((LiveCharts.Wpf.PieSeries)chartPoint.SeriesView).Fill; // Capturando a cor principal com base na cor do gráfico
            RegistroUsuarios = ((LiveCharts.Wpf.PieSeries)chartPoint.SeriesView).Tag.ToString();
            var usuario = Auxiliar.IsInt(RegistroUsuarios);
            // The id is parsed before the title is appended, giving a value such as '7|Title'.
            // colunasMesesUsuarios_DataClick splits it on '|' to get the id at index 0 and the
            // display name at index 1.
            RegistroUsuarios += "|" + $"{chartPoint.SeriesView.Title}"; // Atualizando o id com o título da Série

            // Hides any daily chart from an earlier drill-down so that only the monthly view
            // shows.
            colunasDiasUsuarios.Visibility = Visibility.Collapsed;
            lblRegistroUsuarios.Content = ($"ITENS MENSAIS INSERIDOS PELO USUÁRIO '{chartPoint.SeriesView.Title}'").ToUpper();
            colunasMesesUsuarios.Visibility = Visibility.Visible;

            var ano = cboAnoUsuarios.Items[cboAnoUsuarios.SelectedIndex].ToString()!;
            // The result is keyed by month number, and months with no records are absent until the
            // loop below fills them.
            var registros = DashboardDAO.ListarUsuarioPorAno(cboTipoUsuarios.SelectedIndex, ano, usuario);

            // O Dictionary sempre colocará os itens na ordem de inserção
            for (var i = 1; i <= 12; i++)
                if (!registros.ContainsKey(i)) registros.Add(i, 0);

            // Values are read by key 1 through 12, so January is always the first column and a
            // month with no data shows as 0.
            var series = new LiveCharts.SeriesCollection
            {
                new LiveCharts.Wpf.ColumnSeries
                {
                    // Type index 0 is labelled as a count, and any other index as a value.
                    Title = cboTipoUsuarios.SelectedIndex == 0 ? "Quantidade" : "Valor",
                    Values = new LiveCharts.ChartValues<decimal> { registros[1], registros[2], registros[3], registros[4], registros[5], registros[6], registros[7], registros[8], registros[9], registros[10], registros[11], registros[12] },
                    Fill = cor
                }
            };
            colunasMesesUsuarios.Series = series;
        }
        /// <summary>
        /// Drills from one month column of a user into its days. It needs a concrete year and the
        /// RegistroUsuarios string set by the pie click.
        /// </summary>
        void colunasMesesUsuarios_DataClick(object sender, ChartPoint chartPoint)
        {
            var ano = cboAnoUsuarios.SelectedIndex;
            // The first year entry cannot be broken down into days, so the user is warned and
            // focus returns to the year box.
            if (ano.Equals(0))
            {
                cboAnoUsuarios.Focus();
                Auxiliar.ExibirMensagem("Somente é possível visualizar os valores nos dias do mês quando o ano for selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0);
                return;
            }

            var anoFiltro = cboAnoUsuarios.Items[cboAnoUsuarios.SelectedIndex].ToString()!;
            var cor = ((LiveCharts.Wpf.ColumnSeries)chartPoint.SeriesView).Fill; // Capturando a cor principal com base na cor do gráfico
            var usuario = Auxiliar.IsInt(RegistroUsuarios.Split('|')[0]);
            // Chart X is the zero-based column index, so clicking the third column gives X = 2 and
            // mes = 3.
            var mes = (int)chartPoint.X + 1;
            var registros = DashboardDAO.ListarUsuarioPorMes(cboTipoUsuarios.SelectedIndex, mes, anoFiltro, usuario);
            var nomeMes = Auxiliar.RecuperarNomeMes(mes);
            var nome = RegistroUsuarios.Split('|')[1];
            lblRegistroUsuarios.Content = $"ITENS DIÁRIOS NO MÊS DE {nomeMes} INSERIDOS PELO USUÁRIO '{nome}'".ToUpper();

            var vendasPorMes = new LiveCharts.ChartValues<decimal>();
            // Runs once per day of the chosen month, for example 29 times for February 2024.
            // Labels are written by index, so the axis label list must already hold at least that
            // many entries.
            for (var i = 1; i <= DateTime.DaysInMonth(Auxiliar.IsInt(anoFiltro), mes); i++)
            {
                //Alimentando os valores do eixo X
                lvcLabelsUsuarios.Labels[i - 1] = $"{i} ({Auxiliar.RecuperarSiglaDiaSemana((int)new DateTime(Auxiliar.IsInt(anoFiltro), mes, i).DayOfWeek)})";

                //Alimentando os valores do eixo Y
                var item = registros.FirstOrDefault(c => c.Dia.Equals(i));
                // A day without a record gets 0, which keeps each value aligned with its day
                // label.
                if (item is null) vendasPorMes.Add(0);
                else vendasPorMes.Add(item.Valor);
            }

            colunasMesesUsuarios.Visibility = Visibility.Collapsed;
            colunasDiasUsuarios.Visibility = Visibility.Visible;
            var series = new LiveCharts.SeriesCollection
            {
                new LiveCharts.Wpf.ColumnSeries
                {
                    // The title comes from the type box's current text, not from a fixed word.
                    Title = cboTipoUsuarios.Text,
                    Values = vendasPorMes,
                    Fill = cor
                }
            };
            colunasDiasUsuarios.Series = series;
        }

        /// <summary>
        /// Both the search button and a sales pie click rerun the full sales search.
        /// </summary>
        private void btnPesquisarVendas_Click(object sender, RoutedEventArgs e) => PesquisarVendas();
        void pizzaVendas_DataClick(object sender, ChartPoint chartPoint) => PesquisarVendas();
        /// <summary>
        /// Works like the user drill-down but covers all sales with no user filter, splitting each
        /// day by sale type.
        /// </summary>
        void colunasMesesVendas_DataClick(object sender, ChartPoint chartPoint)
        {
            var ano = cboAnoVendas.SelectedIndex;
            if (ano.Equals(0))
            {
                cboAnoVendas.Focus();
                Auxiliar.ExibirMensagem("Somente é possível visualizar os valores nos dias do mês quando o ano for selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0);
                return;
            }

            var anoFiltro = cboAnoVendas.Items[cboAnoVendas.SelectedIndex].ToString()!;
            var mes = (int)chartPoint.X + 1;
            // The records can hold several rows per day, one per type, which are matched below by
            // their Tipo text.
            var registros = DashboardDAO.ListarVendasPorMes(cboTipoVendas.SelectedIndex, mes, anoFiltro);
            var nomeMes = Auxiliar.RecuperarNomeMes(mes);
            lblRegistroVendas.Content = $"VENDAS DIÁRIAS NO MÊS DE {nomeMes} POR TIPO".ToUpper();

            var vendasPorDeliverys = new LiveCharts.ChartValues<decimal>();
            var vendasPorComandas = new LiveCharts.ChartValues<decimal>();
            var vendasPorTickets = new LiveCharts.ChartValues<decimal>();
            var vendasPorPDV = new LiveCharts.ChartValues<decimal>();
            for (var i = 1; i <= DateTime.DaysInMonth(Auxiliar.IsInt(anoFiltro), mes); i++)
            {
                //Alimentando os valores do eixo X
                lvcLabelsVendas.Labels[i - 1] = $"{i} ({Auxiliar.RecuperarSiglaDiaSemana((int)new DateTime(Auxiliar.IsInt(anoFiltro), mes, i).DayOfWeek)})";

                //Alimentando os valores do eixo Y
                var itens = registros.Where(c => c.Dia.Equals(i)).ToList();
                // An empty day adds 0 to all four lists, so every list stays the same length as
                // the day labels.
                if (itens.Count.Equals(0))
                {
                    vendasPorDeliverys.Add(0);
                    vendasPorComandas.Add(0);
                    vendasPorPDV.Add(0);
                    vendasPorTickets.Add(0);
                    continue;
                }

                // Only the first row of each type on a given day is used, and a type missing that
                // day adds 0.
                var valorDeliverys = itens.FirstOrDefault(c => c.Tipo.Equals("Deliverys"));
                if (valorDeliverys is not null) vendasPorDeliverys.Add(valorDeliverys.Valor);
                else vendasPorDeliverys.Add(0);

                var valorComandas = itens.FirstOrDefault(c => c.Tipo.Equals("Comandas"));
                if (valorComandas is not null) vendasPorComandas.Add(valorComandas.Valor);
                else vendasPorComandas.Add(0);

                var valorTickets = itens.FirstOrDefault(c => c.Tipo.Equals("Tickets"));
                if (valorTickets is not null) vendasPorTickets.Add(valorTickets.Valor);
                else vendasPorTickets.Add(0);

                var valorPDV = itens.FirstOrDefault(c => c.Tipo.Equals("PDV"));
                if (valorPDV is not null) vendasPorPDV.Add(valorPDV.Valor);
                else vendasPorPDV.Add(0);
            }

            colunasMesesVendas.Visibility = Visibility.Collapsed;
            colunasDiasVendas.Visibility = Visibility.Visible;

            // Only the sale types the business uses get a series, always in the order Comandas,
            // Deliverys, PDV, Tickets, each with a fixed colour. If every flag is off, the chart
            // receives an empty collection.
            var series = new LiveCharts.SeriesCollection();
            if (IsUtilizaComandas)
                series.Add(new LiveCharts.Wpf.ColumnSeries
                {
                    Title = "Comandas",
                    Fill = new BrushConverter().ConvertFrom("#16AADB") as SolidColorBrush,
                    Values = vendasPorComandas
                });

            if (IsUtilizaDeliverys)
                series.Add(new LiveCharts.Wpf.ColumnSeries
                {
                    Title = "Deliverys",
                    Fill = new BrushConverter().ConvertFrom("#f28343") as SolidColorBrush,
                    Values = vendasPorDeliverys
                });

            if (IsUtilizaPDV)
                series.Add(new LiveCharts.Wpf.ColumnSeries
                {
                    Title = "PDV",
                    Fill = new BrushConverter().ConvertFrom("#bc59ff") as SolidColorBrush,
                    Values = vendasPorPDV
                });

            if (IsUtilizaTickets)
                series.Add(new LiveCharts.Wpf.ColumnSeries
                {
                    Title = "Tickets",
                    Fill = new BrushConverter().ConvertFrom("#16db6b") as SolidColorBrush,
                    Values = vendasPorTickets
                });

            colunasDiasVendas.Series = series;
        }
    }
}
