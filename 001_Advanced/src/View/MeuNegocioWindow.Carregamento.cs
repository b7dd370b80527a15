/*
 * Builds the management dashboard window: it shows or hides each report tab according to the
 * user's menu permissions in the Gerenciais module, restores a fixed tab order, fills every year
 * filter combo, and copies feature flags from the configuration. PesquisarCategorias and
 * PesquisarClientes then read the selected filters, query DashboardDAO and rebuild a pie chart and
 * a monthly column chart. Both searches return early while their year combo is empty, so
 * CarregarInformacoes has to run before them.
 */
using Advanced.Domain.Entities;
using Advanced.Repository;
using LiveCharts;
using LiveCharts.Defaults;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Advanced.View
{
    public partial class MeuNegocioWindow : MetroWindow
    {
        #region CONFIGURAÇÕES INICIAIS
        /// <summary>
        /// Prepares the window before any chart is drawn. It is written so that calling it again
        /// does not duplicate tabs.
        /// </summary>
        private void CarregarInformacoes()
        {
            var retorno = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Gerenciais) && c.NomeMenu.Equals("Categorias"));
            // A menu with no permission entry falls back to a fresh PermissaoMenu, so that tab
            // follows whatever isVisualizar that new object carries.
            if (retorno == null) retorno = new Domain.Entities.PermissaoMenu();

            // The Contains checks make each step idempotent: a tab is added only when absent and
            // removed only when present. The same pattern repeats below for the other six tabs.
            if (retorno.isVisualizar && !tabControl.Items.Contains(tiCategorias))
                tabControl.Items.Add(tiCategorias);
            else if (!retorno.isVisualizar && tabControl.Items.Contains(tiCategorias))
                tabControl.Items.Remove(tiCategorias);

            retorno = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Gerenciais) && c.NomeMenu.Equals("Clientes"));
            if (retorno == null) retorno = new Domain.Entities.PermissaoMenu();

            if (retorno.isVisualizar && !tabControl.Items.Contains(tiClientes))
                tabControl.Items.Add(tiClientes);
            else if (!retorno.isVisualizar && tabControl.Items.Contains(tiClientes))
                tabControl.Items.Remove(tiClientes);

            retorno = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Gerenciais) && c.NomeMenu.Equals("Financeiro"));
            if (retorno == null) retorno = new Domain.Entities.PermissaoMenu();

            if (retorno.isVisualizar && !tabControl.Items.Contains(tiFinanceiro))
                tabControl.Items.Add(tiFinanceiro);
            else if (!retorno.isVisualizar && tabControl.Items.Contains(tiFinanceiro))
                tabControl.Items.Remove(tiFinanceiro);

            retorno = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Gerenciais) && c.NomeMenu.Equals("Formas de Pagamento"));
            if (retorno == null) retorno = new Domain.Entities.PermissaoMenu();

            if (retorno.isVisualizar && !tabControl.Items.Contains(tiFormasPagamento))
                tabControl.Items.Add(tiFormasPagamento);
            else if (!retorno.isVisualizar && tabControl.Items.Contains(tiFormasPagamento))
                tabControl.Items.Remove(tiFormasPagamento);

            retorno = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Gerenciais) && c.NomeMenu.Equals("Mercadorias"));
            if (retorno == null) retorno = new Domain.Entities.PermissaoMenu();

            if (retorno.isVisualizar && !tabControl.Items.Contains(tiMercadorias))
                tabControl.Items.Add(tiMercadorias);
            else if (!retorno.isVisualizar && tabControl.Items.Contains(tiMercadorias))
                tabControl.Items.Remove(tiMercadorias);

            retorno = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Gerenciais) && c.NomeMenu.Equals("Usuários"));
            if (retorno == null) retorno = new Domain.Entities.PermissaoMenu();

            if (retorno.isVisualizar && !tabControl.Items.Contains(tiUsuarios))
                tabControl.Items.Add(tiUsuarios);
            else if (!retorno.isVisualizar && tabControl.Items.Contains(tiUsuarios))
                tabControl.Items.Remove(tiUsuarios);

            retorno = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Gerenciais) && c.NomeMenu.Equals("Vendas"));
            if (retorno == null) retorno = new Domain.Entities.PermissaoMenu();

            if (retorno.isVisualizar && !tabControl.Items.Contains(tiVendas))
                tabControl.Items.Add(tiVendas);
            else if (!retorno.isVisualizar && tabControl.Items.Contains(tiVendas))
                tabControl.Items.Remove(tiVendas);

            // Items.Add appends to the end, so re-added tabs could end up out of place. Sorting
            // all remaining tabs by Tag, clearing the control and re-adding them restores one
            // fixed order.
            var list = tabControl.Items.Cast<System.Windows.Controls.TabItem>().OrderBy(t => t.Tag).ToList();
            tabControl.Items.Clear();
            foreach (var item in list)
            {
                tabControl.Items.Add(item);
            }

            // These years come from the sales-output query and are reused below for the
            // Mercadorias, Usuarios and Vendas combos. Only Clientes, Financeiro and Formas de
            // Pagamento get their own year queries.
            var anos = DashboardDAO.ListarAnosSaidas();
            cboAnoCategorias.Items.Add("Todos");
            foreach (var ano in anos)
            {
                cboAnoCategorias.Items.Add(ano);
            }

            cboAnoCategorias.SelectedIndex = 0;
            if (!cboAnoCategorias.Items.Count.Equals(1)) cboAnoCategorias.SelectedIndex = 1;

            var anos2 = DashboardDAO.ListarAnosClientes();
            cboAnoClientes.Items.Add("Todos");
            foreach (var ano in anos2)
            {
                cboAnoClientes.Items.Add(ano);
            }

            cboAnoClientes.SelectedIndex = 0;
            if (!cboAnoClientes.Items.Count.Equals(1)) cboAnoClientes.SelectedIndex = 1;

            var anos3 = DashboardDAO.ListarAnosContas();
            cboAnoFinanceiro.Items.Add("Todos");
            foreach (var ano in anos3)
            {
                cboAnoFinanceiro.Items.Add(ano);
            }

            cboAnoFinanceiro.SelectedIndex = 0;
            if (!cboAnoFinanceiro.Items.Count.Equals(1)) cboAnoFinanceiro.SelectedIndex = 1;

            var anos4 = DashboardDAO.ListarAnosFormasPagamento();
            cboAnoFormasPagamento.Items.Add("Todos");
            foreach (var ano in anos4)
            {
                cboAnoFormasPagamento.Items.Add(ano);
            }

            cboAnoFormasPagamento.SelectedIndex = 0;
            if (!cboAnoFormasPagamento.Items.Count.Equals(1)) cboAnoFormasPagamento.SelectedIndex = 1;

            cboAnoMercadorias.Items.Add("Todos");
            // Reuses the same year list as the categories combo.
            foreach (var ano in anos)
            {
                cboAnoMercadorias.Items.Add(ano);
            }

            cboAnoMercadorias.SelectedIndex = 0;
            if (!cboAnoMercadorias.Items.Count.Equals(1)) cboAnoMercadorias.SelectedIndex = 1;

            cboAnoUsuarios.Items.Add("Todos");
            foreach (var ano in anos)
            {
                cboAnoUsuarios.Items.Add(ano);
            }

            cboAnoUsuarios.SelectedIndex = 0;
            if (!cboAnoUsuarios.Items.Count.Equals(1)) cboAnoUsuarios.SelectedIndex = 1;

            cboAnoVendas.Items.Add("Todos");
            foreach (var ano in anos)
            {
                cboAnoVendas.Items.Add(ano);
            }

            cboAnoVendas.SelectedIndex = 0;
            if (!cboAnoVendas.Items.Count.Equals(1)) cboAnoVendas.SelectedIndex = 1;

            // Comandas count as in use when both ends of the comanda range are positive, or when
            // either the comanda option or the counter option is enabled.
            IsUtilizaComandas = (Parametros.Configuracao.ComandaInicial > 0 && Parametros.Configuracao.ComandaFinal > 0) || Parametros.Configuracao.isExibirOpcaoComandas || Parametros.Configuracao.isUtilizarBalcao;
            IsUtilizaDeliverys = Parametros.Configuracao.isUtilizarDelivery || Parametros.Configuracao.isUtilizarClienteDelivery;
            IsUtilizaPDV = Parametros.Configuracao.isUtilizarPDV;
            IsUtilizaTickets = Parametros.Configuracao.isUtilizarTickets;
        }
        #endregion

        /// <summary>
        /// Rebuilds the categories pie chart from the selected type and year.
        /// </summary>
        private void PesquisarCategorias()
        {
            // Guards against running before CarregarInformacoes has filled the combo.
            if (cboAnoCategorias.Items.Count.Equals(0)) return;

            lblRegistroCategorias.Content = string.Empty;

            // Only the pie is used for categories, so both column views are hidden.
            colunasDiasCategorias.Visibility = colunasMesesCategorias.Visibility = Visibility.Collapsed;

            // Type index 1 renders values as pt-BR currency. Every other type clears the
            // formatters, so the charts fall back to their default number labels.
            if (cboTipoCategorias.SelectedIndex.Equals(1))
            {
                pizzaFormatterCategorias.LabelFormatter = colunasMesesFormatterCategorias.LabelFormatter = colunasDiasFormatterCategorias.LabelFormatter =
                delegate (double value)
                {
                    return value.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                };
            }
            else
            {
                pizzaFormatterCategorias.LabelFormatter = colunasMesesFormatterCategorias.LabelFormatter = colunasDiasFormatterCategorias.LabelFormatter = null;
            }

            string filtro = cboAnoCategorias.Items[cboAnoCategorias.SelectedIndex].ToString();

            var list = DashboardDAO.ListarCategorias(cboTipoCategorias.SelectedIndex, filtro);

            var series = new SeriesCollection();

            foreach (var item in list)
            {
                string texto = item.Descricao;
                if (cboTipoCategorias.SelectedIndex.Equals(1))
                {
                    // Each slice title repeats its value, so the legend shows the same currency or
                    // plain number format as the data labels.
                    texto += " - " + item.Valor.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                else
                {
                    texto += $" - {item.Valor}";
                }

                // Each returned item becomes one slice holding a single value, with the item's
                // Tipo kept in Tag.
                series.Add(new LiveCharts.Wpf.PieSeries { Title = texto, Tag = item.Tipo, Values = new ChartValues<ObservableValue> { new ObservableValue(Convert.ToDouble(item.Valor)) }, DataLabels = true });
            }

            // Replacing the whole SeriesCollection drops the previous search's slices instead of
            // adding to them.
            pizzaCategorias.Series = series;
        }

        /// <summary>
        /// Rebuilds the monthly new-clients column chart for the selected year.
        /// </summary>
        private void PesquisarClientes()
        {
            if (cboAnoClientes.Items.Count.Equals(0)) return;

            lblRegistroClientes.Content = string.Empty;

            colunasDiasClientes.Visibility = colunasMesesClientes.Visibility = Visibility.Collapsed;

            // Both views are collapsed first and then only the month view is shown, so the day
            // view stays hidden.
            colunasMesesClientes.Visibility = Visibility.Visible;

            string filtro = cboAnoClientes.Items[cboAnoClientes.SelectedIndex].ToString();

            var list = DashboardDAO.ListarClientesPorAno(filtro);

            // This fills the months the DAO did not return with zero, which lets the indexer below
            // read keys 1 to 12 without a missing-key error. For example, {3: 5} becomes twelve
            // entries with 5 in the third position. The returned dictionary itself is modified.
            for (int i = 1; i <= 12; i++)
            {
                if (!list.ContainsKey(i))
                    list.Add(i, 0);
            }

            // Assigning a new collection replaces the previous year's series. Its single column
            // series lists the months in key order 1 through 12.
            colunasMesesClientes.Series = new SeriesCollection
            {
                new LiveCharts.Wpf.ColumnSeries
                {
                    Title = "Novos Clientes",
                    Values = new ChartValues<decimal> { list[1], list[2], list[3], list[4], list[5], list[6], list[7], list[8], list[9], list[10], list[11], list[12] },
                    DataLabels = true
                }
            };
        }
    }
}
