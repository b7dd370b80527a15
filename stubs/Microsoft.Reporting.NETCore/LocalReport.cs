// Stand-in for ReportViewer Core's Microsoft.Reporting.NETCore (.rdlc report renderer; not served by NuGet here).
// Holds only what 001_Advanced's ReportManager and 004's EnvioFiscal (DANFE) call: LocalReport, ReportDataSource,
// ReportParameter, Warning, and the ReportViewer print sample's PrintReportSample.ReportPrintDocument.
// A renderer: plain stand-in. It keeps the report name, data sources and parameters; Render renders nothing
// and throws NotSupportedException, which ReportManager catches and shows as "Não foi possivel gerar relatório".
using System.Data;

namespace Microsoft.Reporting.NETCore
{
    public class LocalReport : IDisposable
    {
        public string ReportEmbeddedResource { get; set; }
        public string ReportPath { get; set; }
        public bool EnableExternalImages { get; set; }
        public List<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();
        public List<ReportParameter> Parameters { get; } = new List<ReportParameter>();

        public void SetParameters(IEnumerable<ReportParameter> parameters) => Parameters.AddRange(parameters);

        public void Refresh() { }

        public byte[] Render(string format) =>
            throw new NotSupportedException($"Stand-in: no report renderer here ({ReportEmbeddedResource ?? ReportPath}, {format}).");

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension,
            out string[] streams, out Warning[] warnings) =>
            throw new NotSupportedException($"Stand-in: no report renderer here ({ReportEmbeddedResource ?? ReportPath}, {format}).");

        public void Dispose() { }
    }

    public class Warning { }

    public class ReportDataSource
    {
        public ReportDataSource() { }

        public ReportDataSource(string name, DataTable value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public DataTable Value { get; set; }
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}

namespace PrintReportSample
{
    /// <summary>Prints a LocalReport to a printer (the ReportViewer print sample): it renders the report first, so with this stand-in it throws.</summary>
    public class ReportPrintDocument : IDisposable
    {
        private readonly Microsoft.Reporting.NETCore.LocalReport _report;

        public ReportPrintDocument(Microsoft.Reporting.NETCore.LocalReport report) => _report = report;

        public Configuracao PrinterSettings { get; } = new Configuracao();

        public void Print() => _report.Render("IMAGE");

        public void Dispose() { }

        public class Configuracao
        {
            public string PrinterName { get; set; }
        }
    }
}
