using System.Drawing;
using System.Drawing.Printing;

namespace Advanced.Repository.Handlers.Impressoes
{
    /// <summary>
    /// Base das impressões gráficas: manda a página à impressora cujo nome está em PortaImpressora
    /// </summary>
    public abstract class ImpressaoHandler : IDisposable
    {
        /// <summary>
        /// Prints one page to the printer named in PortaImpressora, then calls
        /// IncluirDetalheImpressaoPedido. When IsImpressaoInvalida is true, neither happens.
        /// </summary>
        protected void Imprimir(Domain.Entities.Cadastros.Impressora impressora)
        {
            if (IsImpressaoInvalida(impressora))
                return;

            using var documento = new PrintDocument();
            documento.PrinterSettings.PrinterName = impressora.PortaImpressora;
            documento.PrintPage += (sender, e) =>
            {
                // o centésimo de polegada da impressora dito em pontos (no Windows, o mesmo que Display): o libgdiplus escreve o
                // texto da página PostScript sempre em pontos, e em Display recortava-o pelo retângulo noutra escala (linhas sumiam)
                (e.Graphics.PageUnit, e.Graphics.PageScale) = (GraphicsUnit.Point, 72f / 100f);
                // PrintableArea is in hundredths of an inch, the same unit the scale above sets,
                // so pageWidth needs no conversion.
                GerarImpressao(e.Graphics, e.PageSettings.PrintableArea.Width, impressora);
            };
            documento.Print();

            // Runs only after Print returns without throwing.
            IncluirDetalheImpressaoPedido();
        }

        protected abstract void GerarImpressao(Graphics graphics, float pageWidth, Domain.Entities.Cadastros.Impressora impressora);

        protected abstract bool IsImpressaoInvalida(Domain.Entities.Cadastros.Impressora impressora);

        protected abstract void IncluirDetalheImpressaoPedido();

        /// <summary>
        /// Releases nothing; it only stops finalization.
        /// </summary>
        public void Dispose() => GC.SuppressFinalize(this);
    }
}
