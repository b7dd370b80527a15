/*
 * Builds the period's entry fiscal book as a PDF. It keeps the entries that are not deleted and
 * whose invoice was issued inside the period, and lets EntradasDAO.AgruparCFOPEntradas group them
 * by CFOP. Each group becomes a row of a text table, which goes to ReportManager with the period
 * text and the title.
 */
using Advanced.Reporting;
using Advanced.Repository.Estoque;
using System.Data;

namespace Advanced.Functions.ObrigacaoFiscal
{
    /// <summary>Parte de EnvioDocumentoFiscal usada por EntradasWindow: o livro fiscal de entrada do período (entradas por CFOP), em PDF.</summary>
    public partial class EnvioDocumentoFiscal
    {
        public void GerarRelatorioLivroEntrada()
        {
            // Only the dates are compared, so both ends of the period are inclusive whatever the
            // issue time.
            var entradas = EntradasDAO.Listar().Where(e => !e.IsExcluido && e.NF.DataHoraEmissao.Date >= PeriodoInicial.Date && e.NF.DataHoraEmissao.Date <= PeriodoFinal.Date).ToList();

            var dt = new DataTable();
            foreach (string coluna in new[] { "Modelo", "Serie", "Numero", "DataEmissao", "Chave", "CFOP", "Valor" })
                dt.Columns.Add(coluna);
            foreach (var item in EntradasDAO.AgruparCFOPEntradas(entradas))
                dt.Rows.Add(item.Modelo, item.Serie, item.Numero, item.DataEmissao.ToShortDateString(), item.Chave, item.RegistroCFOP, item.Valor);

            new ReportManager("Advanced.Reporting.Fiscal.rLivroFiscalEntrada.rdlc", "dsLivroFiscalEntrada", $"{PeriodoInicial:dd/MM/yyyy} a {PeriodoFinal:dd/MM/yyyy}", dt,
                title: "Livro Fiscal de Entrada").GenerateReport(true);
        }
    }
}
