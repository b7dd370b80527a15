/*
 * Shows a sales and customer dashboard as LiveCharts charts. The data loads when the window opens
 * and is queried again for whichever tab becomes selected. For categories, clicking a pie slice
 * opens a monthly column chart for that category and year, and clicking a monthly column then
 * opens a daily chart for that month. The slice's id and title are kept in RegistroCategorias
 * between those two clicks, so the pie click must come first. Every series gets one value per
 * month or per day from DashboardDAO results, and periods with no row are filled with zero.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using LiveCharts;
using LiveCharts.Wpf;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SeriesCollection = LiveCharts.SeriesCollection;

namespace Advanced.View
{
    /// <summary>
    /// Interação lógica para MeuNegocioWindow.xaml
    /// </summary>
    public partial class MeuNegocioWindow : MetroWindow
    {
        #region VARIÁVEIS E PROPRIEDADES
        private bool IsUtilizaComandas { get; set; }
        private bool IsUtilizaDeliverys { get; set; }
        private bool IsUtilizaPDV { get; set; }
        private bool IsUtilizaTickets { get; set; }
        private DateTime PeriodoInicial { get; set; }
        private DateTime PeriodoFinal { get; set; }
        /// <summary>
        /// Holds "id|title" of the last clicked category slice, for example "7|Bebidas". It is
        /// written by pizzaCategorias_DataClick and split on '|' by
        /// colunasMesesCategorias_DataClick.
        /// </summary>
        private string RegistroCategorias { get; set; } = string.Empty;
        private string RegistroFormasPagamento { get; set; } = string.Empty;
        private string RegistroMercadorias { get; set; } = string.Empty;
        private string NomeMercadorias { get; set; } = string.Empty;
        private string RegistroUsuarios { get; set; } = string.Empty;
        #endregion

        #region CONSTRUTOR
        public MeuNegocioWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region MÉTODOS GERAIS

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape anywhere in the window closes it.
            if (e.Key.Equals(Key.Escape)) Close();
        }

        private void MetroWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            CarregarInformacoes();
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The IsLoaded guard stops queries from running when selection changes before the
            // window has loaded; MetroWindow_Loaded does the first load instead. SelectionChanged
            // is a bubbling routed event, so selectors inside a tab can also reach this handler,
            // which then reruns the current tab's search.
            if (tabControl.SelectedItem == null) return;
            if (!IsLoaded) return;

            // Only the matching tab's search runs; a tab not listed here triggers nothing.
            if (tabControl.SelectedItem.Equals(tiCategorias))
                PesquisarCategorias();
            else if (tabControl.SelectedItem.Equals(tiClientes))
                PesquisarClientes();
            else if (tabControl.SelectedItem.Equals(tiFinanceiro))
                PesquisarFinanceiro();
            else if (tabControl.SelectedItem.Equals(tiFormasPagamento))
                PesquisarFormasPagamento();
            else if (tabControl.SelectedItem.Equals(tiMercadorias))
                PesquisarMercadorias();
            else if (tabControl.SelectedItem.Equals(tiUsuarios))
                PesquisarUsuarios();
            else if (tabControl.SelectedItem.Equals(tiVendas))
                PesquisarVendas();
        }

        #endregion

        #region MÉTODOS CATEGORIAS
        private void btnPesquisarCategorias_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PesquisarCategorias();
        }

        private void pizzaCategorias_DataClick(object sender, ChartPoint chartPoint)
        {
            // The monthly bars reuse the clicked slice's fill so their colour matches the pie,
            // unless profit segmentation replaces it below.
            var Cor = ((PieSeries)chartPoint.SeriesView).Fill;
            // The slice Tag carries the category id as text; ToString fails if a series has no
            // Tag.
            RegistroCategorias = ((PieSeries)chartPoint.SeriesView).Tag.ToString();

            // The id is converted to the integer the DAO filters by.
            var registro = Auxiliar.IsInt(RegistroCategorias);

            // Any daily chart from an earlier drill-down is hidden so that only the new monthly
            // chart is shown.
            colunasDiasCategorias.Visibility = System.Windows.Visibility.Hidden;
            lblRegistroCategorias.Content = ("VENDAS MENSAIS DA CATEGORIA '" + chartPoint.SeriesView.Title.ToString() + "'").ToUpper();
            colunasMesesCategorias.Visibility = System.Windows.Visibility.Visible;
            // The title is appended after the id so the daily drill-down can show the category
            // name without another lookup.
            RegistroCategorias = RegistroCategorias + "|" + chartPoint.SeriesView.Title.ToString();
            var ano = cboAnoCategorias.Items[cboAnoCategorias.SelectedIndex].ToString();

            // cboTipoCategorias index 0 means quantity and 1 means profit, matching the series
            // titles below.
            var lista = DashboardDAO.ListarCategoriaPorAno(cboTipoCategorias.SelectedIndex, ano, registro);
            var lstValor = new ChartValues<decimal>();
            var lstValor2 = new ChartValues<decimal>();
            var lstValor3 = new ChartValues<decimal>();
            var habilitaSegmentacao = false;
            // Exactly 12 values are built so that column index i-1 is month i;
            // colunasMesesCategorias_DataClick relies on this when it turns X back into a month.
            for (var i = 1; i <= 12; i++)
            {
                var item = lista.FirstOrDefault(m => m.Mes.Equals(i));
                if (item == null)
                {
                    lstValor.Add(0);
                    lstValor2.Add(0);
                    lstValor3.Add(0);
                    continue;
                }
                // Cost and sale columns are shown only if at least one month has a cost above
                // zero.
                if (item.ValorCusto > 0) habilitaSegmentacao = true;

                lstValor.Add(item.Valor);
                lstValor2.Add(item.ValorVenda);
                lstValor3.Add(item.ValorCusto);
            }

            var Valores = new SeriesCollection();
            // In profit mode with cost data there are three bars per month: cost, sale and profit.
            // The profit bar then takes a fixed colour so it stands apart from the other two
            // instead of repeating the slice colour.
            if (cboTipoCategorias.SelectedIndex.Equals(1) && habilitaSegmentacao)
            {
                Valores.Add(new ColumnSeries
                {
                    Title = "Preço Custo",
                    Values = lstValor3,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#b10d2e")
                });
                Valores.Add(new ColumnSeries
                {
                    Title = "Preço Venda",
                    Values = lstValor2,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#00695B")
                });
                Cor = (SolidColorBrush)new BrushConverter().ConvertFrom("#16AADB");
            }
            Valores.Add(new ColumnSeries
            {
                Title = cboTipoCategorias.SelectedIndex.Equals(0)
                ? "Quantidade" : "Lucro",
                Values = lstValor,
                Fill = Cor
            });
            colunasMesesCategorias.Series = Valores;
        }

        private void colunasMesesCategorias_DataClick(object sender, ChartPoint chartPoint)
        {
            // Index 0 is rejected because the number of days and the weekdays below need one
            // concrete year.
            if (cboAnoCategorias.SelectedIndex.Equals(0))
            {
                cboAnoCategorias.Focus();
                Auxiliar.ExibirMensagem("Somente é possível visualizar os valores nos dias do mês quando o ano for selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            var ano = cboAnoCategorias.Items[cboAnoCategorias.SelectedIndex].ToString();
            var Cor = ((ColumnSeries)chartPoint.SeriesView).Fill;

            // Reads back the id and title stored by the pie click; without that click there is no
            // '|' and index 1 fails.
            var registro = Auxiliar.IsInt(RegistroCategorias.Split('|')[0]);
            var categoria = RegistroCategorias.Split('|')[1];
            // Chart X is zero-based, so the first column (X = 0) is January (mes = 1).
            var mes = (int)chartPoint.X + 1;
            var lista = DashboardDAO.ListarCategoriaPorMes(cboTipoCategorias.SelectedIndex, mes, ano, registro);

            var nomeMes = Auxiliar.RecuperarNomeMes(mes);
            lblRegistroCategorias.Content = $"VENDAS DIÁRIAS NO MÊS DE {nomeMes} DA CATEGORIA '{categoria}'".ToUpper();
            var lstValor = new ChartValues<decimal>();
            var lstValor2 = new ChartValues<decimal>();
            var lstValor3 = new ChartValues<decimal>();
            var habilitaSegmentacao = false;
            // The loop runs once per day of the chosen month, for example 29 times for February
            // 2024. The label and value lists therefore line up day by day.
            for (var i = 1; i <= DateTime.DaysInMonth(Auxiliar.IsInt(ano), mes); i++)
            {
                // Labels are overwritten by index, so the axis label list must already hold at
                // least as many entries as the month has days. Each label reads as the day
                // followed by its weekday abbreviation.
                lvcLabelsCategorias.Labels[i - 1] = $"{i} ({Auxiliar.RecuperarSiglaDiaSemana((int)new DateTime(Auxiliar.IsInt(ano), mes, i).DayOfWeek)})";
                var item = lista.FirstOrDefault(c => c.Dia.Equals(i));
                if (item == null)
                {
                    lstValor.Add(0);
                    lstValor2.Add(0);
                    lstValor3.Add(0);
                    continue;
                }
                if (item.ValorCusto > 0) habilitaSegmentacao = true;

                lstValor.Add(item.Valor);
                lstValor2.Add(item.ValorVenda);
                lstValor3.Add(item.ValorCusto);
            }

            // The monthly chart is hidden and the daily chart shown in its place, the reverse of
            // the pie click.
            colunasMesesCategorias.Visibility = System.Windows.Visibility.Hidden;
            colunasDiasCategorias.Visibility = System.Windows.Visibility.Visible;

            var Valores = new SeriesCollection();
            // The same segmentation rule as the monthly view, applied per day.
            if (cboTipoCategorias.SelectedIndex.Equals(1) && habilitaSegmentacao)
            {
                Valores.Add(new ColumnSeries
                {
                    Title = "Preço Custo",
                    Values = lstValor3,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#b10d2e")
                });
                Valores.Add(new ColumnSeries
                {
                    Title = "Preço Venda",
                    Values = lstValor2,
                    Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#00695B")
                });
                Cor = (SolidColorBrush)new BrushConverter().ConvertFrom("#16AADB");
            }
            Valores.Add(new ColumnSeries
            {
                Title = cboTipoCategorias.SelectedIndex.Equals(0)
                ? "Quantidade" : "Lucro",
                Values = lstValor,
                Fill = Cor
            });
            colunasDiasCategorias.Series = Valores;
        }
        #endregion

        #region MÉTODOS CLIENTES
        private void btnPesquisarClientes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PesquisarClientes();
        }

        private void colunasMesesClientes_DataClick(object sender, ChartPoint chartPoint)
        {
            // The same year requirement as the category drill-down, since days and weekdays depend
            // on the year.
            if (cboAnoClientes.SelectedIndex.Equals(0))
            {
                cboAnoClientes.Focus();
                Auxiliar.ExibirMensagem("Somente é possível visualizar os valores nos dias do mês quando o ano for selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            var ano = cboAnoClientes.Items[cboAnoClientes.SelectedIndex].ToString();
            var Cor = ((ColumnSeries)chartPoint.SeriesView).Fill;

            // The column index becomes a month number, as in the category chart.
            var mes = (int)chartPoint.X + 1;
            var lista = DashboardDAO.ListarClientesPorMes(mes, ano);

            var nomeMes = Auxiliar.RecuperarNomeMes(mes);
            lblRegistroClientes.Content = "NOVOS CLIENTES DIÁRIOS NO MÊS DE " + nomeMes.ToUpper();
            var lstValor = new ChartValues<decimal>();
            // Days missing from the query result become 0, so every day of the month has a column.
            for (var i = 1; i <= DateTime.DaysInMonth(Auxiliar.IsInt(ano), mes); i++)
            {
                lvcLabelsClientes.Labels[i - 1] = $"{i} ({Auxiliar.RecuperarSiglaDiaSemana((int)new DateTime(Auxiliar.IsInt(ano), mes, i).DayOfWeek)})";
                var item = lista.FirstOrDefault(c => c.Dia.Equals(i));
                if (item == null)
                    lstValor.Add(0);
                else
                    lstValor.Add(item.Valor);
            }

            // Unlike the category drill-down, the monthly chart is not hidden here; only the daily
            // chart is made visible.
            colunasDiasClientes.Visibility = System.Windows.Visibility.Visible;

            var Valores = new SeriesCollection();
            // The bars take the clicked monthly column's fill and show their values as data
            // labels.
            Valores.Add(new ColumnSeries
            {
                Title = "Novos Clientes",
                Values = lstValor,
                Fill = Cor,
                DataLabels = true
            });
            colunasDiasClientes.Series = Valores;
        }

        #endregion

        #region MÉTODOS FINANCEIRO
        private void btnPesquisarFinanceiro_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PesquisarFinanceiro();
        }

        private void pizzaFinanceiro_DataClick(object sender, ChartPoint chartPoint)
        {
            // Any slice click simply reruns the financial search; the clicked point itself is not
            // used.
            PesquisarFinanceiro();
        }
        #endregion
    }
}
