// Stand-in for iText 7 (package itext7, not served by NuGet here). Holds only what EnvioFiscal.ImprimirModeloDetalhado
// calls to join DANFE PDFs into one report: PdfDocument over a PdfWriter/PdfReader, CopyPagesTo, Document, PageSize.A4.
// The work is handed on to PDFsharp; as in iText, closing a written document with no pages fails.
using PdfSharp.Pdf.IO;

namespace iText.Kernel.Pdf
{
    public class PdfWriter
    {
        public PdfWriter(string filename) => Caminho = filename;
        internal string Caminho { get; }
    }

    public class PdfReader
    {
        public PdfReader(string filename) => Caminho = filename;
        internal string Caminho { get; }
    }

    public class PdfDocument : IDisposable
    {
        private readonly PdfSharp.Pdf.PdfDocument _documento;
        private readonly PdfWriter _writer;
        private bool _fechado;

        public PdfDocument(PdfWriter writer)
        {
            _writer = writer;
            _documento = new PdfSharp.Pdf.PdfDocument();
        }

        public PdfDocument(PdfReader reader) => _documento = PdfSharp.Pdf.IO.PdfReader.Open(reader.Caminho, PdfDocumentOpenMode.Import);

        public int GetNumberOfPages() => _documento.PageCount;

        public void CopyPagesTo(int pageFrom, int pageTo, PdfDocument toDocument)
        {
            for (int i = pageFrom; i <= pageTo; i++)
                toDocument._documento.AddPage(_documento.Pages[i - 1]);
        }

        public void Close()
        {
            if (_fechado)
                return;
            _fechado = true;
            if (_writer != null)
                _documento.Save(_writer.Caminho);
            _documento.Dispose();
        }

        public void Dispose() => Close();
    }
}

namespace iText.Kernel.Geom
{
    public class PageSize
    {
        public static readonly PageSize A4 = new PageSize(595, 842);
        public PageSize(float width, float height) => (Width, Height) = (width, height);
        public float Width { get; }
        public float Height { get; }
    }
}

namespace iText.Layout
{
    public class Document
    {
        private readonly Kernel.Pdf.PdfDocument _pdf;
        public Document(Kernel.Pdf.PdfDocument pdfDoc, Kernel.Geom.PageSize pageSize) => _pdf = pdfDoc;
        public void Close() => _pdf.Close();
    }
}
