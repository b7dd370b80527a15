/*
 * Drill-down handlers for the dashboard charts of MeuNegocioWindow. Clicking a month column in the
 * finance chart swaps it for a daily chart of "Pagar" and "Receber" totals. Clicking a slice in
 * the payment-method pie or the merchandise pie loads a 12-month column chart for that item, and
 * clicking one of those months loads a daily chart. Pie clicks store the slice Tag plus its title
 * in RegistroFormasPagamento or RegistroMercadorias, and the month-click handlers later split that
 * string to rebuild the query. Days or months with no rows from DashboardDAO are charted as 0, so
 * each series has exactly one value per day or month.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows.Media;

namespace Advanced.View
{
    public partial class MeuNegocioWindow : MetroWindow
    {
        /// <summary>
        /// Replaces the monthly finance columns with daily columns for the clicked month, summing
        /// payable and receivable amounts separately for each day.
        /// </summary>
        private void colunasMesesFinanceiro_DataClick(object sender, ChartPoint chartPoint)
        {
            // Item 0 of the year combo is not a specific year, and the daily view needs one for
            // DaysInMonth and the weekday labels, so it warns, focuses the combo and stops.
            if (cboAnoFinanceiro.SelectedIndex.Equals(0))
            {
                cboAnoFinanceiro.Focus();
                Auxiliar.ExibirMensagem("Somente é possível visualizar os valores nos dias do mês quando o ano for selecionado.",
                    this.Title,
                    MessageBoxTipo.OK,
                    MessageBoxImagem.Exclamacao,
                    0,
                    true,
                    MessageBoxTamanho.Pequeno,
                    true,
                    false);
                return;
            }

            var ano = cboAnoFinanceiro.Items[cboAnoFinanceiro.SelectedIndex].ToString();
            // chartPoint.X is the zero-based column index, so the first column (X = 0) is month 1
            // and X = 2 gives month 3.
            var mes = (int)chartPoint.X + 1;
            var listaMercadorias = DashboardDAO.ListarContasPorMes(cboTipoFinanceiro.SelectedIndex, mes, ano);
            var nomeMes = Auxiliar.RecuperarNomeMes(mes);
            lblRegistroFinanceiro.Content = ("CONTAS POR TIPO DIÁRIAS NO MÊS DE " + nomeMes).ToUpper();

            var pagamento = new ChartValues<decimal>();
            var recebimento = new ChartValues<decimal>();
            // The loop bound follows the real month length: February 2024 gives 29 iterations and
            // February 2023 gives 28, so the series length matches the month.
            for (int dia = 1; dia <= DateTime.DaysInMonth(Auxiliar.IsInt(ano), mes); dia++)
            {
                // Labels are overwritten by index, so the collection must already hold at least as
                // many entries as the month has days. Entries past the month's last day keep their
                // old text. DayOfWeek runs from 0 for Sunday to 6 for Saturday, and the label
                // reads like "1 (" plus the abbreviation plus ")".
                lvcLabelsFinanceiro.Labels[dia - 1] = dia + " (" + Auxiliar.RecuperarSiglaDiaSemana((int)new DateTime(Auxiliar.IsInt(ano), mes, dia).DayOfWeek) + ")";

                // A day can have several "Pagar" rows, and they are summed. A day with none adds
                // 0, which keeps pagamento and recebimento aligned by day index.
                var dataPagar = listaMercadorias.Where(c => c.Tipo.Equals("Pagar") && c.Dia.Equals(dia)).ToList();
                if (dataPagar.Count > 0)
                {
                    pagamento.Add(dataPagar.Sum(p => p.Valor));
                }
                else
                {
                    pagamento.Add(0);
                }

                var dataReceber = listaMercadorias.Where(c => c.Tipo.Equals("Receber") && c.Dia.Equals(dia)).ToList();
                if (dataReceber.Count > 0)
                {
                    recebimento.Add(dataReceber.Sum(r => r.Valor));
                }
                else
                {
                    recebimento.Add(0);
                }
            }

            // Only one of the two finance charts is visible at a time. The daily chart takes the
            // place of the monthly one.
            colunasMesesFinanceiro.Visibility = Visibility.Hidden;
            colunasDiasFinanceiro.Visibility = Visibility.Visible;

            SeriesCollection seriesCollection = new SeriesCollection
            {
                new ColumnSeries
                {
                    // Both series fill from fixed hex colors: "Pagar" uses the first and "Receber"
                    // the second.
                    Title = "Pagar",
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#b10d2e")!,
                    Values = pagamento
                },
                new ColumnSeries
                {
                    Title = "Receber",
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#00695B")!,
                    Values = recebimento
                }
            };

            colunasDiasFinanceiro.Series = seriesCollection;
        }

        /// <summary>
        /// Reruns the payment-method search through PesquisarFormasPagamento.
        /// </summary>
        private void btnPesquisarFormasPagamento_Click(object sender, RoutedEventArgs e)
        {
            PesquisarFormasPagamento();
        }

        private void pizzaFormasPagamento_DataClick(object sender, ChartPoint chartPoint)
        {
            // The slice's brush is reused for the monthly columns so they keep the slice's colour.
            var cor = ((PieSeries)chartPoint.SeriesView).Fill;
            // The slice Tag is read as pipe-separated text whose first field is the payment-method
            // id.
            RegistroFormasPagamento = ((PieSeries)chartPoint.SeriesView).Tag.ToString()!;

            var idFormaPagamento = Auxiliar.IsInt(RegistroFormasPagamento.Split('|')[0]);
            // The slice title is appended so the month handler can show it. For example, Tag "3"
            // and title "Pix" give "3|Pix", which is later split into id 3 at index 0 and name
            // "Pix" at index 1.
            RegistroFormasPagamento = RegistroFormasPagamento + "|" + chartPoint.SeriesView.Title;

            // Hides a daily chart left over from an earlier drill-down before the monthly chart is
            // shown.
            colunasDiasFormasPagamento.Visibility = Visibility.Hidden;
            lblRegistroFormasPagamento.Content = ("VENDAS MENSAIS COM A FORMA DE PAGAMENTO '" + chartPoint.SeriesView.Title + "'").ToUpper();
            colunasMesesFormasPagamento.Visibility = Visibility.Visible;
            // Unlike the month handlers, this one has no year guard, so the text of whatever year
            // item is selected is passed to the query.
            var ano = cboAnoFormasPagamento.Items[cboAnoFormasPagamento.SelectedIndex].ToString();
            var formasPagamento = DashboardDAO.ListarFormasPagamentoPorAno(idFormaPagamento, ano!);

            // The DAO dictionary may lack months without sales. Adding 0 for each missing key
            // keeps the fixed lookups of keys 1 through 12 below from throwing
            // KeyNotFoundException.
            for (int mes = 1; mes <= 12; mes++)
            {
                if (!formasPagamento.ContainsKey(mes))
                {
                    formasPagamento.Add(mes, 0);
                }
            }

            SeriesCollection seriesCollection = new SeriesCollection
            {
                new ColumnSeries
                {
                    Title = "Valor",
                    Values = new ChartValues<decimal>(new List<decimal>()
                    {
                        formasPagamento[1],
                        formasPagamento[2],
                        formasPagamento[3],
                        formasPagamento[4],
                        formasPagamento[5],
                        formasPagamento[6],
                        formasPagamento[7],
                        formasPagamento[8],
                        formasPagamento[9],
                        formasPagamento[10],
                        formasPagamento[11],
                        formasPagamento[12]
                    }),
                    Fill = cor
                }
            };

            colunasMesesFormasPagamento.Series = seriesCollection;
        }

        /// <summary>
        /// Shows daily sales for the clicked month, using the payment method stored by the last pie
        /// click.
        /// </summary>
        private void colunasMesesFormasPagamento_DataClick(object sender, ChartPoint chartPoint)
        {
            // Applies the same year guard as the finance chart, since DaysInMonth needs a concrete
            // year.
            if (cboAnoFormasPagamento.SelectedIndex.Equals(0))
            {
                cboAnoFormasPagamento.Focus();
                Auxiliar.ExibirMensagem("Somente é possível visualizar os valores nos dias do mês quando o ano for selecionado.",
                    this.Title,
                    MessageBoxTipo.OK,
                    MessageBoxImagem.Exclamacao,
                    0,
                    true,
                    MessageBoxTamanho.Pequeno,
                    true,
                    false);
                return;
            }

            var ano = cboAnoFormasPagamento.Items[cboAnoFormasPagamento.SelectedIndex].ToString();
            // Reuses the clicked column's brush so the daily columns keep the slice colour.
            var cor = ((ColumnSeries)chartPoint.SeriesView).Fill;

            var mes = (int)chartPoint.X + 1;
            // The payment-method id comes from field 0 of the string built in
            // pizzaFormasPagamento_DataClick. Field 1, the name, goes into the label.
            var formaPagamento = DashboardDAO.ListarFormasPagamentoPorMes(Auxiliar.IsInt(RegistroFormasPagamento.Split('|')[0]), mes, ano);
            var nomeMes = Auxiliar.RecuperarNomeMes(mes);
            lblRegistroFormasPagamento.Content = ("VENDAS DIÁRIAS COM A FORMA DE PAGAMENTO '" + RegistroFormasPagamento.Split('|')[1] + "' NO MÊS DE " + nomeMes).ToUpper();

            var valor = new ChartValues<decimal>();
            for (int dia = 1; dia <= DateTime.DaysInMonth(Auxiliar.IsInt(ano), mes); dia++)
            {
                lvcLabelsFormasPagamento.Labels[dia - 1] = dia + " (" + Auxiliar.RecuperarSiglaDiaSemana((int)new DateTime(Auxiliar.IsInt(ano), mes, dia).DayOfWeek) + ")";

                // Only the first row matching each day is charted. Days without a row get 0.
                var data = formaPagamento.FirstOrDefault(c => c.Dia.Equals(dia));
                if (data == null)
                {
                    valor.Add(0);
                }
                else
                {
                    valor.Add(data.Valor);
                }
            }

            colunasMesesFormasPagamento.Visibility = Visibility.Hidden;
            colunasDiasFormasPagamento.Visibility = Visibility.Visible;

            SeriesCollection seriesCollection = new SeriesCollection
            {
                new ColumnSeries
                {
                    Title = "Valor",
                    Values = valor,
                    Fill = cor
                }
            };

            colunasDiasFormasPagamento.Series = seriesCollection;
        }

        /// <summary>
        /// Reruns the merchandise search through PesquisarMercadorias.
        /// </summary>
        private void btnPesquisarMercadorias_Click(object sender, RoutedEventArgs e)
        {
            PesquisarMercadorias();
        }

        /// <summary>
        /// Loads the 12-month chart for the clicked merchandise slice, showing either quantity or
        /// profit depending on cboTipoMercadorias.
        /// </summary>
        private void pizzaMercadorias_DataClick(object sender, ChartPoint chartPoint)
        {
            var cor = ((PieSeries)chartPoint.SeriesView).Fill;
            // The Tag fields are read as id, unit of measure and merchandise type. The title
            // appended below becomes field 3, which colunasMesesMercadorias_DataClick reads as the
            // name.
            RegistroMercadorias = ((PieSeries)chartPoint.SeriesView).Tag.ToString()!;
            var valores = RegistroMercadorias.Split('|');
            var idMercadoria = Auxiliar.IsInt(valores[0]);
            var unidadeMedida = valores[1].Trim();
            var tipoMercadoria = valores[2].Trim();
            RegistroMercadorias = RegistroMercadorias + "|" + chartPoint.SeriesView.Title;

            colunasDiasMercadorias.Visibility = Visibility.Hidden;
            lblRegistroMercadorias.Content = ("VENDAS MENSAIS DA MERCADORIA '" + chartPoint.SeriesView.Title + "'").ToUpper();
            colunasMesesMercadorias.Visibility = Visibility.Visible;
            var ano = cboAnoMercadorias.Items[cboAnoMercadorias.SelectedIndex].ToString();
            // The type combo index goes to the query unchanged. The series title below treats
            // index 0 as quantity and any other index as profit.
            var listaMercadorias = DashboardDAO.ListarMercadoriaPorAno(cboTipoMercadorias.SelectedIndex, ano!, idMercadoria, unidadeMedida, tipoMercadoria);

            var valorQuantidade = new ChartValues<decimal>();
            var valorVenda = new ChartValues<decimal>();
            var valorCusto = new ChartValues<decimal>();
            // This flag becomes true if any month has a positive cost. It decides whether the cost
            // and sale columns are drawn.
            var existeValorCusto = false;
            // Each of the 12 months gets one value in every series, with 0 when the DAO returned
            // no row for that month.
            for (int mes = 1; mes <= 12; mes++)
            {
                var data = listaMercadorias.FirstOrDefault(m => m.Mes.Equals(mes));
                if (data == null)
                {
                    valorQuantidade.Add(0);
                    valorVenda.Add(0);
                    valorCusto.Add(0);
                }
                else
                {
                    if (data.ValorCusto> 0)
                    {
                        existeValorCusto = true;
                    }
                    valorQuantidade.Add(data.Valor);
                    valorVenda.Add(data.ValorVenda);
                    valorCusto.Add(data.ValorCusto);
                }
            }

            SeriesCollection seriesCollection = new SeriesCollection();

            // In profit mode with some positive cost, cost and sale columns are added first. The
            // main column then switches to a fixed colour instead of the slice colour.
            if (cboTipoMercadorias.SelectedIndex.Equals(1) && existeValorCusto)
            {
                seriesCollection.Add(new ColumnSeries
                {
                    Title = "Preço Custo",
                    Values = valorCusto,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#b10d2e")!
                });

                seriesCollection.Add(new ColumnSeries
                {
                    Title = "Preço Venda",
                    Values = valorVenda,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#00695B")!
                });

                cor = (SolidColorBrush)new BrushConverter().ConvertFrom("#16AADB")!;
            }

            // This series is always added, and last. It plots data.Valor under the title
            // "Quantidade" or "Lucro".
            seriesCollection.Add(new ColumnSeries
            {
                Title = cboTipoMercadorias.SelectedIndex.Equals(0) ? "Quantidade" : "Lucro",
                Values = valorQuantidade,
                Fill = cor
            });

            colunasMesesMercadorias.Series = seriesCollection;
        }

        /// <summary>
        /// Shows daily values for the clicked month of the merchandise chosen by the last pie
        /// click, with the same quantity or profit rules as the monthly chart.
        /// </summary>
        private void colunasMesesMercadorias_DataClick(object sender, ChartPoint chartPoint)
        {
            // Applies the same year guard as the other month handlers. Item 0 is not a concrete
            // year.
            if (cboAnoMercadorias.SelectedIndex.Equals(0))
            {
                cboAnoMercadorias.Focus();
                Auxiliar.ExibirMensagem("Somente é possível visualizar os valores nos dias do mês quando o ano for selecionado.",
                    this.Title,
                    MessageBoxTipo.OK,
                    MessageBoxImagem.Exclamacao,
                    0,
                    true,
                    MessageBoxTamanho.Pequeno,
                    true,
                    false);
                return;
            }

            var cor = ((ColumnSeries)chartPoint.SeriesView).Fill;
            // Splits the four fields stored by pizzaMercadorias_DataClick: id, unit, type and the
            // appended slice title.
            var valores = RegistroMercadorias.Split('|');
            var idMercadoria = Auxiliar.IsInt(valores[0]);
            var unidadeMedida = valores[1].Trim();
            var tipoMercadoria = valores[2].Trim();
            var nomeMercadoria = valores[3];
            // Converts the zero-based column index to a month number, so X = 0 is month 1.
            var mes = (int)chartPoint.X + 1;
            var nomeMes = Auxiliar.RecuperarNomeMes(mes);

            var ano = cboAnoMercadorias.Items[cboAnoMercadorias.SelectedIndex].ToString();
            var listaMercadorias = DashboardDAO.ListarMercadoriaPorMes(cboTipoMercadorias.SelectedIndex, mes, ano!, idMercadoria, unidadeMedida, tipoMercadoria);
            lblRegistroMercadorias.Content = ("VENDAS DIÁRIAS NO MÊS DE " + nomeMes + " DA MERCADORIA '" + nomeMercadoria + "'").ToUpper();

            var valorQuantidade = new ChartValues<decimal>();
            var valorVenda = new ChartValues<decimal>();
            var valorCusto = new ChartValues<decimal>();
            var existeValorCusto = false;
            // Loops over the actual days of the month and fills three aligned series, with 0 for
            // days that have no row.
            for (int dia = 1; dia <= DateTime.DaysInMonth(Auxiliar.IsInt(ano), mes); dia++)
            {
                // Writes labels by index, as in the other daily charts, so the Labels collection
                // must already have room for up to 31 days.
                lvcLabelsMercadorias.Labels[dia - 1] = dia + " (" + Auxiliar.RecuperarSiglaDiaSemana((int)new DateTime(Auxiliar.IsInt(ano), mes, dia).DayOfWeek) + ")";

                var data = listaMercadorias.FirstOrDefault(c => c.Dia.Equals(dia));
                if (data == null)
                {
                    valorQuantidade.Add(0);
                    valorVenda.Add(0);
                    valorCusto.Add(0);
                }
                else
                {
                    if (data.ValorCusto > 0)
                    {
                        existeValorCusto = true;
                    }
                    valorQuantidade.Add(data.Valor);
                    valorVenda.Add(data.ValorVenda);
                    valorCusto.Add(data.ValorCusto);
                }
            }

            // Swaps the monthly merchandise chart for the daily one.
            colunasMesesMercadorias.Visibility = Visibility.Hidden;
            colunasDiasMercadorias.Visibility = Visibility.Visible;

            SeriesCollection seriesCollection = new SeriesCollection();

            // Adds the cost and sale columns only in profit mode when some day has a positive
            // cost. Otherwise the main column keeps the clicked column's brush.
            if (cboTipoMercadorias.SelectedIndex.Equals(1) && existeValorCusto)
            {
                seriesCollection.Add(new ColumnSeries
                {
                    Title = "Preço Custo",
                    Values = valorCusto,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#b10d2e")!
                });

                seriesCollection.Add(new ColumnSeries
                {
                    Title = "Preço Venda",
                    Values = valorVenda,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#00695B")!
                });

                cor = (SolidColorBrush)new BrushConverter().ConvertFrom("#16AADB")!;
            }

            // The main series is always last. It plots data.Valor under the title "Quantidade" or
            // "Lucro".
            seriesCollection.Add(new ColumnSeries
            {
                Title = cboTipoMercadorias.SelectedIndex.Equals(0) ? "Quantidade" : "Lucro",
                Values = valorQuantidade,
                Fill = cor
            });

            colunasDiasMercadorias.Series = seriesCollection;
        }

        /// <summary>
        /// Reruns the user search through PesquisarUsuarios.
        /// </summary>
        private void btnPesquisarUsuarios_Click(object sender, RoutedEventArgs e)
        {
            PesquisarUsuarios();
        }
    }
}
