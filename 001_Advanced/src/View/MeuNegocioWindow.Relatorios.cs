#region Includes

using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Vendas;
using Advanced.Reporting;
using LiveCharts;
using LiveCharts.Wpf;
using MahApps.Metro.Controls;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

#endregion Includes

namespace Advanced.View;

/// <summary>
/// Lógica interna para MeuNegocioWindow.xaml
/// </summary>
public partial class MeuNegocioWindow : MetroWindow
{
    #region Classes
#if false // PeriodoInicial e PeriodoFinal repetem os de View/MeuNegocioWindow.xaml.cs (a cópia construída)

    private DateTime PeriodoInicial { get; set; }

    private DateTime PeriodoFinal { get; set; }
#endif

    #endregion Classes

    private async Task GerarRelatorioEntregasAsync()
    {
        PeriodoInicial = Auxiliar.IsDate(dtpDataVendaInicial.SelectedDate.ToString());
        PeriodoFinal = Auxiliar.IsDate(dtpDataVendaFinal.SelectedDate.ToString());
        var periodo = ExibirPeriodo();

        var entregas = PedidosDAO.ListarEntregas(dtpDataVendaInicial.SelectedDate, dtpDataVendaFinal.SelectedDate);
        if (!entregas.Any())
        {
            Auxiliar.ExibirMensagem("Nenhum registro encontrado.", "Relatório de Entregas", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        DataTable? dtDelivery = new DataTable();
        dtDelivery.Columns.Add("CodigoDelivery");
        dtDelivery.Columns.Add("CodigoEntregador");
        dtDelivery.Columns.Add("NomeEntregador");
        dtDelivery.Columns.Add("ValorDelivery");
        dtDelivery.Columns.Add("TaxaEntrega");
        dtDelivery.Columns.Add("Bairro");
        dtDelivery.Columns.Add("Descricao");
        dtDelivery.Columns.Add("DataHoraDelivery");

        DataTable? dtDeliveryVellaVik = new DataTable();
        dtDeliveryVellaVik.Columns.Add("CodigoDeliveryVellaVik");
        dtDeliveryVellaVik.Columns.Add("CodigoEntregadorVellaVik");
        dtDeliveryVellaVik.Columns.Add("NomeEntregadorVellaVik");
        dtDeliveryVellaVik.Columns.Add("ValorDeliveryVellaVik");
        dtDeliveryVellaVik.Columns.Add("TaxaEntregaVellaVik");
        dtDeliveryVellaVik.Columns.Add("BairroVellaVik");
        dtDeliveryVellaVik.Columns.Add("DescricaoVellaVik");
        dtDeliveryVellaVik.Columns.Add("DataHoraDeliveryVellaVik");

        if (entregas.Any(x => x.CodigoOnline > 0))
        {
            foreach (var item in entregas.Where(x => x.CodigoOnline > 0).ToList())
            {
                dtDeliveryVellaVik.Rows.Add(
                    item.CodigoOnline,
                    item.CodigoEntregador,
                    item.NomeEntregador,
                    item.ValorDelivery,
                    item.TaxaEntrega,
                    item.Bairro,
                    item.Descricao,
                    item.DataHoraDelivery
                    );
            }
        }

        foreach (var item in entregas.Where(x => x.CodigoOnline == 0).ToList())
        {
            dtDelivery.Rows.Add(
                item.CodigoDelivery,
                item.CodigoEntregador,
                item.NomeEntregador,
                item.ValorDelivery,
                item.TaxaEntrega,
                item.Bairro,
                item.Descricao,
                item.DataHoraDelivery
                );
        }

        var report = new ReportManager("Advanced.Reporting.Vendas.rEntregasDelivery.rdlc", "dsEntregas", periodo, dtDelivery, "dsEntregasVellaVik", "Historico de Entregas", dtDeliveryVellaVik);
        await report.GenerateAsync(true);
    }

    private void btnPagamentos_Click(object sender, RoutedEventArgs e)
    {
        GerarRelatorioFormaPagamentoAsync();
    }

    private async void GerarRelatorioFormaPagamentoAsync()
    {
        PeriodoInicial = Auxiliar.IsDate(dtpDataFinanceiroInicial.SelectedDate.ToString());
        PeriodoFinal = Auxiliar.IsDate(dtpDataFinanceiroFinal.SelectedDate.ToString());
        var formasPagamentos = RelatoriosDAO.GerarRelatorioFormaPagamento(PeriodoInicial, PeriodoFinal);
        string periodo = ExibirPeriodo();

        if (formasPagamentos.Any())
        {
            DataTable? dtFormaPagamento = new DataTable();
            dtFormaPagamento.Columns.Add("Codigo");
            dtFormaPagamento.Columns.Add("NomeFormaPagamento");
            dtFormaPagamento.Columns.Add("Valor");

            foreach (FormaPagamento formaPagamento in formasPagamentos)
            {
                dtFormaPagamento.Rows.Add(
                    formaPagamento.CodigoFormaPagamento,
                    formaPagamento.NomeFormaPagamento,
                    formaPagamento.Valor
                    );
            }

            var report = new ReportManager("Advanced.Reporting.Financeiro.rFormaPagamento.rdlc", "dsFormaPagamento", periodo, dtFormaPagamento, "", "");
            await report.GenerateAsync(true);
        }
    }

    private string ExibirPeriodo()
    {
        if (PeriodoInicial == DateTime.MinValue && PeriodoFinal != DateTime.MinValue)
        {
            return $"Até {PeriodoFinal:dd-MM-yyyy}";
        }
        else if (PeriodoFinal == DateTime.MinValue && PeriodoInicial != DateTime.MinValue)
        {
            return $"Depois de {PeriodoInicial:dd-MM-yyyy}";
        }
        else if (PeriodoInicial > DateTime.MinValue && PeriodoFinal > DateTime.MinValue)
        {
            return $"De {PeriodoInicial:dd-MM-yyyy} a {PeriodoFinal:dd-MM-yyyy}";
        }
        else
        {
            return "Histórico Completo";
        }
    }

    private async void btnEntregas_Click(object sender, RoutedEventArgs e)
    {
        await GerarRelatorioEntregasAsync();
    }
}
