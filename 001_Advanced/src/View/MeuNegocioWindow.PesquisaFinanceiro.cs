/*
 * Builds the financial dashboard charts for a chosen year. One routine totals payable and
 * receivable accounts into a two-slice pie and a twelve-month column chart. The other turns
 * payment-method totals into one pie slice per row. Both read the year from a combo box's selected
 * item and return early when that combo box is empty. Both query DashboardDAO and attach a pt-BR
 * currency formatter to their chart formatters. Each call replaces the charts' Series with newly
 * built collections rather than updating the existing ones.
 */
using Advanced.Domain.Entities;
using Advanced.Repository;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Advanced.View;
#pragma warning disable
public partial class MeuNegocioWindow : MetroWindow
{
    private void PesquisarFinanceiro()
    {
        // Guard so the selected-item lookup below is never done on an empty year list; nothing on
        // screen changes in that case.
        if (cboAnoFinanceiro.Items.Count.Equals(0)) return;
        lblRegistroFinanceiro.Content = "CONTAS POR TIPO MENSAIS";
        // Both column charts are hidden first; only the monthly one is shown again further down,
        // so the daily chart stays hidden after this search.
        colunasMesesFinanceiro.Visibility = colunasDiasFinanceiro.Visibility = Visibility.Hidden;

        // The year is passed to the query as the item's text, not as a number.
        var variablescboAno = cboAnoFinanceiro.Items[cboAnoFinanceiro.SelectedIndex].ToString();

        // The raw index of the type combo is handed to the query as its filter; only index 2 is
        // interpreted here, to relabel the series.
        var lista = DashboardDAO.ListarContasPorAno(cboTipoFinanceiro.SelectedIndex, variablescboAno);
        // Yearly totals match Tipo exactly against "Pagar" and "Receber" (case-sensitive). Rows
        // with any other Tipo fall in neither total, and an empty list gives 0 for both.
        var Pagamentos = lista.Where(r => r.Tipo.Equals("Pagar")).Sum(r => r.Valor);
        var Recebimentos = lista.Where(r => r.Tipo.Equals("Receber")).Sum(r => r.Valor);

        string PagarReceberPizza = "Pagamentos";
        string ReceberReceberPizza = "Recebimentos";
        // Index 2 swaps the labels to "A Pagar"/"A Receber"; the same strings title both the pie
        // slices and the column series.
        if (cboTipoFinanceiro.SelectedIndex == 2)
        {
            PagarReceberPizza = "A Pagar";
            ReceberReceberPizza = "A Receber";
        }


        SeriesCollection seriesPizza =
        [
            new PieSeries
            {
                // Title embeds the total in Brazilian currency, e.g. 1234.5 becomes "Pagamentos -
                // R$ 1.234,50"; the slice value itself is converted to double for the chart.
                Title = PagarReceberPizza + " - " + Pagamentos.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR")),
                Values = new ChartValues<ObservableValue> { new ObservableValue(Convert.ToDouble(Pagamentos)) },
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#b10d2e"),
                DataLabels = true
            },
            new PieSeries
            {
                Title = ReceberReceberPizza + " - " + Recebimentos.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR")),
                Values = new ChartValues<ObservableValue> { new ObservableValue(Convert.ToDouble(Recebimentos)) },
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#00695B"),
                DataLabels = true
            }
        ];

        pizzaFinanceiro.Series = seriesPizza;

        
        // One lambda is shared by all three label formatters, so pie labels and both column axes
        // show values as pt-BR currency.
        pizzaFormatterFinanceiro.LabelFormatter = colunasMesesFormatterFinanceiro.LabelFormatter = colunasDiasFormatterFinanceiro.LabelFormatter = value => value.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
        colunasMesesFinanceiro.Visibility = Visibility.Visible;
        SeriesCollection ssc =
        [
            new ColumnSeries
            {
                // The twelve values are January to December in order, each summing rows with Mes 1
                // to 12. A month with no rows gives a 0 bar, and rows with Mes outside 1..12 count
                // in the pie but in no column.
                Title = PagarReceberPizza,
                Values = new ChartValues<decimal>
                {
                    lista.Where(r => r.Mes.Equals(1) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(2) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(3) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(4) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(5) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(6) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(7) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(8) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(9) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(10) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(11) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(12) && r.Tipo.Equals("Pagar")).Sum(r => r.Valor)
                },
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#b10d2e")
            },
            new ColumnSeries
            {
                Title = ReceberReceberPizza,
                Values = new ChartValues<decimal>
                {
                    lista.Where(r => r.Mes.Equals(1) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(2) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(3) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(4) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(5) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(6) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(7) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(8) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(9) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(10) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(11) && r.Tipo.Equals("Receber")).Sum(r => r.Valor),
                    lista.Where(r => r.Mes.Equals(12) && r.Tipo.Equals("Receber")).Sum(r => r.Valor)
                },
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#00695B")
            }
        ];
        colunasMesesFinanceiro.Series = ssc;
    }



    


    /// <summary>
    /// Fills the payment-method pie for the selected year, with one slice per row returned by the
    /// query.
    /// </summary>
    private void PesquisarFormasPagamento()
    {
        if (cboAnoFormasPagamento.Items.Count.Equals(0)) return;
        lblRegistroFormasPagamento.Content = "FORMAS DE PAGAMENTO MENSAIS";
        // Both column charts are hidden and neither is shown again here, so only the pie is
        // visible after this search.
        colunasMesesFormasPagamento.Visibility = colunasDiasFormasPagamento.Visibility = Visibility.Hidden;

        var variablescboAno = cboAnoFormasPagamento.Items[cboAnoFormasPagamento.SelectedIndex].ToString();

        pizzaFormatterFormasPagamento.LabelFormatter = colunasMesesFormatterFormasPagamento.LabelFormatter = colunasDiasFormatterFormasPagamento.LabelFormatter = value => value.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));

        // Unlike the accounts pie, these slices get no Fill here, and each keeps the row's Tipo in
        // its Tag.
        List<DashModel> lista = DashboardDAO.ListarFormasPagamento(variablescboAno);
        // An empty query result leaves the pie with no series.
        SeriesCollection tss = [];
        foreach (var item in lista)
        {
            tss.Add(
            new PieSeries
            {
                Title = item.Descricao + " - " + item.Valor.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR")),
                Values = new ChartValues<ObservableValue> { new ObservableValue(Convert.ToDouble(item.Valor)) },
                Tag = item.Tipo,
                DataLabels = true
            });
        }
        pizzaFormasPagamento.Series = tss;
    }

    
}
