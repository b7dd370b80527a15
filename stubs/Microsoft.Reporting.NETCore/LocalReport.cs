// Stand-in for ReportViewer Core's Microsoft.Reporting.NETCore (.rdlc report renderer; not served by NuGet here).
// Holds only what 001_Advanced's ReportManager and 004's EnvioFiscal (DANFE) call: LocalReport, ReportDataSource,
// ReportParameter, Warning, and the ReportViewer print sample's PrintReportSample.ReportPrintDocument.
// A renderer: plain stand-in. Render reads the report definition (ReportEmbeddedResource from the assembly that set it,
// or the file ReportPath) and, as the real renderer, fails on a missing definition or on a dataset the definition names
// that no data source supplies. It renders the body's items in order, plainly: each textbox with its parameters
// (=Parameters!p.Value) and each table as "column: value" lines for each row of its dataset (=Fields!f.Value).
// "PDF" is written with PDFsharp, "IMAGE" is a PNG drawn with System.Drawing; ReportPrintDocument prints that drawing.
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace Microsoft.Reporting.NETCore
{
    public class LocalReport : IDisposable
    {
        private string _recurso;
        private Assembly _assembly;

        public string ReportEmbeddedResource
        {
            get => _recurso;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => (_recurso, _assembly) = (value, Assembly.GetCallingAssembly());
        }
        public string ReportPath { get; set; }
        public bool EnableExternalImages { get; set; }
        public List<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();
        public List<ReportParameter> Parameters { get; } = new List<ReportParameter>();

        public void SetParameters(IEnumerable<ReportParameter> parameters) => Parameters.AddRange(parameters);

        public void Refresh() { }

        public byte[] Render(string format) => Render(format, null, out _, out _, out _, out _, out _);

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension,
            out string[] streams, out Warning[] warnings)
        {
            (encoding, streams, warnings) = (null, Array.Empty<string>(), Array.Empty<Warning>());
            var linhas = Linhas();
            using var saida = new MemoryStream();
            if (string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
            {
                (mimeType, fileNameExtension) = ("application/pdf", "pdf");
                GlobalFontSettings.FontResolver ??= new Fontes();
                using var pdf = new PdfSharp.Pdf.PdfDocument();
                (pdf.Options.NoCompression, pdf.Options.CompressContentStreams) = (true, false); // plain streams: PDFsharp's deflate leaves no valid zlib trailer
                var fonte = new XFont("Arial", 9);
                XGraphics g = null;
                double y = 0;
                foreach (string linha in linhas.SelectMany(l => l.Length == 0 ? new[] { l } : l.Chunk(95).Select(c => new string(c))))
                {
                    if (g == null || y > 800)
                    {
                        g?.Dispose();
                        (g, y) = (XGraphics.FromPdfPage(pdf.AddPage()), 40);
                    }
                    g.DrawString(linha, fonte, XBrushes.Black, 30, y += 12);
                }
                g?.Dispose();
                pdf.Save(saida);
            }
            else if (string.Equals(format, "IMAGE", StringComparison.OrdinalIgnoreCase))
            {
                (mimeType, fileNameExtension) = ("image/png", "png");
                using var imagem = new Bitmap(800, 40 + 16 * linhas.Count);
                using (var g = Graphics.FromImage(imagem))
                {
                    g.Clear(Color.White);
                    Desenhar(g, linhas, 0, 10000);
                }
                imagem.Save(saida, System.Drawing.Imaging.ImageFormat.Png);
            }
            else
                throw new LocalProcessingException($"Specified argument was out of the range of valid values. Parameter name: format ({format})");
            return saida.ToArray();
        }

        /// <summary>Draws the lines from <paramref name="inicio"/> down to <paramref name="altura"/>; returns the next line to draw.</summary>
        internal static int Desenhar(Graphics g, List<string> linhas, int inicio, float altura)
        {
            using var fonte = new Font("Arial", 9);
            float y = 10;
            int i = inicio;
            for (; i < linhas.Count && y < altura - 30; i++, y += fonte.GetHeight(g))
                g.DrawString(linhas[i], fonte, Brushes.Black, 10, y);
            return i;
        }

        /// <summary>The report definition read and its body rendered as plain lines.</summary>
        internal List<string> Linhas()
        {
            string nome = ReportEmbeddedResource ?? ReportPath;
            Stream definicao = !string.IsNullOrEmpty(ReportEmbeddedResource) ? _assembly?.GetManifestResourceStream(ReportEmbeddedResource)
                : File.Exists(ReportPath ?? string.Empty) ? File.OpenRead(ReportPath) : null;
            if (definicao == null)
                throw new LocalProcessingException($"The report definition for report '{nome}' has not been specified");
            XDocument rdlc;
            using (definicao)
                rdlc = XDocument.Load(definicao);

            foreach (var dataSet in rdlc.Descendants().Where(e => e.Name.LocalName == "DataSet"))
                if (!DataSources.Any(d => d.Name == (string)dataSet.Attribute("Name")))
                    throw new LocalProcessingException($"A data source instance has not been supplied for the data source '{(string)dataSet.Attribute("Name")}'.");

            string Valor(XElement textbox, DataRow linha) => string.Concat(textbox.Descendants().Where(e => e.Name.LocalName == "Value").Select(v => v.Value switch
            {
                var p when p.StartsWith("=Parameters!") => Parameters.FirstOrDefault(r => r.Name == p[12..^6])?.Value,
                var f when f.StartsWith("=Fields!") => linha?.Table.Columns.Contains(f[8..^6]) == true ? Convert.ToString(linha[f[8..^6]]) : string.Empty,
                var texto => texto
            }));

            var linhas = new List<string>();
            var corpo = rdlc.Descendants().First(e => e.Name.LocalName == "ReportItems").Elements();
            foreach (var item in corpo)
            {
                if (item.Name.LocalName == "Textbox")
                    linhas.Add(Valor(item, null));
                else if (item.Name.LocalName == "Tablix")
                {
                    var rows = item.Descendants().Where(e => e.Name.LocalName == "TablixRow").Select(r => r.Descendants().Where(e => e.Name.LocalName == "Textbox").ToList()).ToList();
                    var dados = DataSources.First(d => d.Name == item.Elements().First(e => e.Name.LocalName == "DataSetName").Value).Value;
                    linhas.Add(string.Empty);
                    foreach (DataRow linha in dados.Rows)
                    {
                        for (int c = 0; c < rows[^1].Count; c++)
                            if (Valor(rows[^1][c], linha) is { Length: > 0 } valor)
                                linhas.Add($"{Valor(rows[0][c], null)}: {valor}");
                        linhas.Add(string.Empty);
                    }
                }
            }
            return linhas;
        }

        public void Dispose() { }

        /// <summary>PDFsharp's own fonts (Segoe WP) for every family: the PDF does not depend on the fonts of the machine.</summary>
        private sealed class Fontes : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new FontResolverInfo(isBold ? "SegoeWP-Bold" : "SegoeWP");
            public byte[] GetFont(string faceName) => faceName == "SegoeWP-Bold" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
        }
    }

    /// <summary>The real renderer's error for a report it can't process.</summary>
    public class LocalProcessingException : Exception
    {
        public LocalProcessingException(string message) : base("An error occurred during local report processing.", new Exception(message)) { }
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
    /// <summary>Prints a LocalReport to a printer (the ReportViewer print sample): the report's IMAGE drawing, page by page.</summary>
    public class ReportPrintDocument : IDisposable
    {
        private readonly Microsoft.Reporting.NETCore.LocalReport _report;

        public ReportPrintDocument(Microsoft.Reporting.NETCore.LocalReport report) => _report = report;

        public Configuracao PrinterSettings { get; } = new Configuracao();

        public void Print()
        {
            var linhas = _report.Linhas();
            int proxima = 0;
            using var documento = new System.Drawing.Printing.PrintDocument();
            documento.PrinterSettings.PrinterName = PrinterSettings.PrinterName;
            documento.PrintPage += (sender, e) =>
            {
                e.Graphics.PageUnit = System.Drawing.GraphicsUnit.Point; // the page in points (PageBounds: hundredths of an inch)
                proxima = Microsoft.Reporting.NETCore.LocalReport.Desenhar(e.Graphics, linhas, proxima, e.PageBounds.Height * 72f / 100);
                e.HasMorePages = proxima < linhas.Count;
            };
            documento.Print();
        }

        public void Dispose() { }

        public class Configuracao
        {
            public string PrinterName { get; set; }
        }
    }
}
