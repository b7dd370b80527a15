/*
 * Renders an embedded report definition to a PDF file and can then open it with the shell. The
 * constructor only stores the resource path, the filter text, the title and one or two named
 * tables. GenerateReport picks a parameter set keyed on the first data set name, binds the tables,
 * renders PDF bytes in memory and writes them to the target path, replacing any file already
 * there. GenerateAsync runs the same work on a thread-pool task. Exceptions during generation are
 * caught and reported through Auxiliar rather than rethrown.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using Microsoft.Reporting.NETCore;
using Advanced.Domain.Entities;
using Advanced.Functions;

namespace Advanced.Reporting;

public class ReportManager
{
    /// <summary>
    /// Created once in the constructor and configured inside GenerateReport.
    /// </summary>
    private readonly LocalReport _report;
    /// <summary>
    /// Built once in the constructor; each source name must match a data set name declared in the
    /// report definition for its table to be bound.
    /// </summary>
    private readonly ReportDataSource[] _sources;
    private readonly string _path;
    /// <summary>
    /// The first data set name; GetParameters switches on it to decide which report parameters are
    /// sent.
    /// </summary>
    private readonly string _dataSetName;
    /// <summary>
    /// Output file path; when null or blank at render time, GenerateReport fills it with a temp
    /// path and keeps that value afterwards.
    /// </summary>
    private string _directory;
    public string _filter;
    public string _reportName;
    public string Titulo { get; set; } = string.Empty;
    public DataTable Dados { get; set; } = new();
    public DataTable Dados2 { get; set; } = new();
    public DataTable Dados3 { get; set; } = new();
    public string NomeDataSet { get; set; } = string.Empty;
    public string NomeDataSet2 { get; set; } = string.Empty;
    public decimal ValorTotalMonofasico { get; set; }
    /// <summary>
    /// Positional values read only by some cases of GetParameters: dsPlanosContas reads indexes 0
    /// to 2 and dsConta reads index 0.
    /// </summary>
    public string[] Params { get; set; }

    /// <summary>
    /// Stores inputs only; nothing is rendered here. A blank directory leaves _directory unset so a
    /// temp path is derived later, and dt2 is used only when nomeDataSet2 is also non-empty.
    /// </summary>
    public ReportManager(string rldc, string nomeDataSet, string filter, DataTable dt, string nomeDataSet2 = "", string title = "", DataTable dt2 = null, string directory = null)
    {
        _report = new LocalReport();
        _path = rldc;
        _dataSetName = nomeDataSet;
        _sources = GetSources(nomeDataSet, dt, nomeDataSet2, dt2);
        _filter = filter;
        Titulo = title;

        if (!string.IsNullOrWhiteSpace(directory))
        {
            _directory = directory;
        }
    }

    /// <summary>
    /// Because GenerateReport handles its own errors, the returned task completes normally even
    /// when generation fails.
    /// </summary>
    public async Task GenerateAsync(bool openPDF = false)
    {
        await Task.Run(() =>
        {
            GenerateReport(openPDF);
        });
    }

    /// <summary>
    /// Returns no parameters when no report path is set. In the named cases the company name falls
    /// back to NomeCliente when RazaoSocial is blank, and pIE falls back to N/A when
    /// InscricaoEstadual is blank.
    /// </summary>
    private ReportParameter[] GetParameters()
    {
        if (string.IsNullOrWhiteSpace(_path))
        {
            return Array.Empty<ReportParameter>();
        }
        switch (_dataSetName)
        {
            case "dsPlanosContas":
                return new ReportParameter[]
                    {
                        new ReportParameter("pFiltros", _filter ?? string.Empty),
                        new ReportParameter("pNomeEmpresa", string.IsNullOrWhiteSpace(Parametros.Configuracao.RazaoSocial) ? Parametros.Configuracao.NomeCliente : Parametros.Configuracao.RazaoSocial),
                        new ReportParameter("pCNPJ", Parametros.Configuracao.CpfCnpjCliente.FormatarCpfCnpj()),
                        new ReportParameter("pIE", string.IsNullOrWhiteSpace(Parametros.Configuracao.InscricaoEstadual) ? "N/A" : Parametros.Configuracao.InscricaoEstadual),
                        new ReportParameter("pStatusPagar", Params?[0]),
                        new ReportParameter("pStatusReceber", Params?[1]),
                        new ReportParameter("pResultadoStatus", Params?[2]),
                    };
            // pNomeRelatorio is the title upper-cased; pTotalMonofasico uses decimal.ToString
            // under the current culture, so 1234.5 becomes 1234,5 in a culture with a comma
            // decimal separator.
            case "dsNotasFiscaisCFOP":
                return new ReportParameter[]
                    {
                        new ReportParameter("pFiltros", _filter ?? string.Empty),
                        new ReportParameter("pNomeEmpresa", string.IsNullOrWhiteSpace(Parametros.Configuracao.RazaoSocial) ? Parametros.Configuracao.NomeCliente : Parametros.Configuracao.RazaoSocial),
                        new ReportParameter("pCNPJ", Parametros.Configuracao.CpfCnpjCliente.FormatarCpfCnpj()),
                        new ReportParameter("pIE", string.IsNullOrWhiteSpace(Parametros.Configuracao.InscricaoEstadual) ? "N/A" : Parametros.Configuracao.InscricaoEstadual),
                        new ReportParameter("pNomeRelatorio", Titulo.ToUpper()),
                        new ReportParameter("pTotalMonofasico", ValorTotalMonofasico.ToString()),
                    };

            // The same filter text fills both pFiltros, as empty when null, and
            // pDataPosicaoEstoque, passed unchanged.
            case "dsInventarioEstoque":
            case "dsInventarioEstoqueNaoFiscal":
            case "dsInventarioPorCategoria":
            case "dsInventarioEstoqueP7":
                return new ReportParameter[]
                    {
                        new ReportParameter("pFiltros", _filter ?? string.Empty),
                        new ReportParameter("pNomeEmpresa", string.IsNullOrWhiteSpace(Parametros.Configuracao.RazaoSocial) ? Parametros.Configuracao.NomeCliente : Parametros.Configuracao.RazaoSocial),
                        new ReportParameter("pCNPJ", Parametros.Configuracao.CpfCnpjCliente.FormatarCpfCnpj()),
                        new ReportParameter("pIE", string.IsNullOrWhiteSpace(Parametros.Configuracao.InscricaoEstadual) ? "N/A" : Parametros.Configuracao.InscricaoEstadual),
                        new ReportParameter("pDataPosicaoEstoque", _filter),
                    };

            case "dsLivroFiscalSaida":
                return new ReportParameter[]
                    {
                        new ReportParameter("pFiltros", _filter ?? string.Empty),
                        new ReportParameter("pNomeEmpresa", string.IsNullOrWhiteSpace(Parametros.Configuracao.RazaoSocial) ? Parametros.Configuracao.NomeCliente : Parametros.Configuracao.RazaoSocial),
                        new ReportParameter("pCNPJ", Parametros.Configuracao.CpfCnpjCliente.FormatarCpfCnpj()),
                        new ReportParameter("pIE", string.IsNullOrWhiteSpace(Parametros.Configuracao.InscricaoEstadual) ? "N/A" : Parametros.Configuracao.InscricaoEstadual),
                        new ReportParameter("pTotalMonofasico", ValorTotalMonofasico.ToString()),
                    };
            case "dsExtratoConta":
            case "dsMercadoriasMonofasicas":
            case "dsNotasFiscaisPagamentos":
            case "dsMercadorias":
                return new ReportParameter[]
                    {
                        new ReportParameter("pFiltros", _filter ?? string.Empty),
                        new ReportParameter("pNomeEmpresa", string.IsNullOrWhiteSpace(Parametros.Configuracao.RazaoSocial) ? Parametros.Configuracao.NomeCliente : Parametros.Configuracao.RazaoSocial),
                        new ReportParameter("pCNPJ", Parametros.Configuracao.CpfCnpjCliente.FormatarCpfCnpj()),
                        new ReportParameter("pIE", string.IsNullOrWhiteSpace(Parametros.Configuracao.InscricaoEstadual) ? "N/A" : Parametros.Configuracao.InscricaoEstadual),
                    };

            case "dsHistoricoTaxaGarcom":
            case "dsEntregas":
            case "dsEntregasPorEntregador":
            case "dsHistoricoVendas":
            case "dsHistoricoVendasPorCategoria":
            case "dsHistoricoVendasPorCategoriaAgrupado":
            case "dsHistoricoVendasPorSaida":
            case "dsFormaPagamento":
                return new ReportParameter[]
                    {
                        new ReportParameter("pFiltros", _filter ?? string.Empty),
                        new ReportParameter("pNomeEmpresa", string.IsNullOrWhiteSpace(Parametros.Configuracao.RazaoSocial) ? Parametros.Configuracao.NomeCliente : Parametros.Configuracao.RazaoSocial),
                        new ReportParameter("pCNPJ", Parametros.Configuracao.CpfCnpjCliente.FormatarCpfCnpj()),
                    };
            // The filter text goes to pPeriodo here, while pFiltros comes from Params[0], or empty
            // when Params or that slot is null.
            case "dsConta":
                return new ReportParameter[]
                    {
                        new ReportParameter("pFiltros", Params?[0] ?? string.Empty),
                        new ReportParameter("pPeriodo", _filter ?? string.Empty),
                    };
            case "dsVendasPorUsuario":
            case "dsContaAgrupada":
            case "dsVendasPorPagamento":
            case "dsVendasPagamentosAgrupado":
                return new ReportParameter[]
                    {
                        new ReportParameter("pFiltros", _filter ?? string.Empty),
                        new ReportParameter("pNomeEmpresa", string.IsNullOrWhiteSpace(Parametros.Configuracao.RazaoSocial) ? Parametros.Configuracao.NomeCliente : Parametros.Configuracao.RazaoSocial),
                        new ReportParameter("pCNPJ", Parametros.Configuracao.CpfCnpjCliente.FormatarCpfCnpj()),
                    };
            // Sends no parameters at all for this data set.
            case "dsRecibo":
                return Array.Empty<ReportParameter>();
            // Any unlisted name sends only pFiltros, passed without the null-to-empty fallback
            // used by the named cases.
            default:
                return new ReportParameter[] { new ReportParameter("pFiltros", _filter) };
        }
    }
    /// <summary>
    /// Returns one source, or two when a second name and a second table are both given; a second
    /// table without a name, or a name without a table, is dropped.
    /// </summary>
    private ReportDataSource[] GetSources(string datasetName, DataTable dt, string datasetName2 = null, DataTable dt2 = null)
    {
        if (string.IsNullOrEmpty(datasetName2) || dt2 == null)
        {
            return new[] { new ReportDataSource(datasetName, dt) };
        }
        else
        {
            return new[] { new ReportDataSource(datasetName, dt), new ReportDataSource(datasetName2, dt2) };
        }
    }

    public void GenerateReport(bool openPdf = false)
    {
        try
        {
            // Parameters are built first but applied only after the definition is assigned,
            // because the engine checks them against the parameters that definition declares.
            var parameter = GetParameters();

            _report.ReportEmbeddedResource = _path;
            _report.SetParameters(parameter);

            // Binds each stored table to the report under its data set name.
            foreach (var item in _sources)
                _report.DataSources.Add(item);

            // Lets the definition load images from outside the report itself.
            _report.EnableExternalImages = true;

            _report.Refresh();

            if (string.IsNullOrWhiteSpace(_directory))
            {
                // Default location is a temp folder under the application base directory, created
                // if absent; the file is named after Titulo, so title Vendas gives
                // temp\Vendas.pdf, and an empty title gives a file named .pdf.
                var startPath = AppDomain.CurrentDomain.BaseDirectory + "temp";
                Directory.CreateDirectory(startPath);

                if (string.IsNullOrWhiteSpace(_directory))
                {
                    _directory = startPath + "\\" + Titulo + ".pdf";
                }
            }

            // The whole report is rendered to bytes before the target file is touched.
            var bytes = _report.Render("PDF");

            // An existing file at the target is deleted first, then the full byte array is written
            // with FileMode.Create.
            var previousFile = new FileInfo(_directory);
            if (previousFile.Exists)
            {
                previousFile.Delete();
            }
            var fs = new FileStream(_directory, FileMode.Create);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();

            if (openPdf)
            {
                // UseShellExecute makes the operating system open the PDF with its associated
                // viewer instead of running it as a program.
                new Process
                {
                    StartInfo = new ProcessStartInfo(_directory)
                    {
                        UseShellExecute = true
                    }
                }.Start();
            }

        }
        catch (Exception ex)
        {
            // Any failure above, such as a missing resource, an undeclared parameter or a file
            // that cannot be deleted, shows this message and passes the exception to
            // RecuperarErro; nothing reaches the caller.
            Auxiliar.ExibirMensagem("Não foi possivel gerar relatório", "Relatorio", MessageBoxTipo.OK, MessageBoxImagem.Erro);
            Auxiliar.RecuperarErro(ex);
        }
    }
}
