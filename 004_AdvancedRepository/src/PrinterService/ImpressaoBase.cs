/*
 * Shared base for graphic print layouts, holding their fonts, alignment formats and two vertical
 * position counters. The constructor derives one base size from the printer kind and sizes most
 * fonts from it. Subclasses draw with these members and move down the page through the offset
 * methods. Dispose releases all fonts and both formats.
 */
using System.Drawing;

namespace Advanced.Repository.PrinterService
{
    /// <summary>
    /// Base das impressões gráficas (pedido, conferências, fiscal, ticket): fontes, alinhamentos e deslocamento vertical da página
    /// </summary>
    public abstract class ImpressaoBase : IDisposable
    {
        /// <summary>
        /// Also fixes the separator length: line is made of 279 dashes.
        /// </summary>
        protected float pageWidth = 279;
        protected string line;

        protected Font regular, bold, boldEight, regularSeven, regularItens, consolastotal, ticket10, ticket10b, ticket13b;

        protected StringFormat formartCenter = new() { Alignment = StringAlignment.Center };
        protected StringFormat formartRight = new() { Alignment = StringAlignment.Far };

        /// <summary>
        /// Two separate running positions; the Add methods return the new total so it can be used
        /// directly as the next y, and the Equalize methods copy one onto the other to resync them.
        /// </summary>
        private int offset;
        private int offsetY;

        /// <param name="isPos">impressora estreita (fontes reduzidas)</param>
        /// <param name="fonte">nome da fonte da impressora</param>
        /// <param name="modelo">Impressora.TipoImpressao (Padrao, Reduzida, Ampliada)</param>
        protected ImpressaoBase(bool isPos, string fonte, int modelo)
        {
            // Narrow printers and Reduzida give 8, Ampliada gives 11, anything else gives 9. With
            // 9, regular and regularItens are 8, bold is 9 and consolastotal is 11. boldEight,
            // regularSeven and the ticket fonts ignore this size.
            var tamanho = isPos || modelo == (int)Domain.Entities.Cadastros.Impressora.TipoImpressao.Reduzida ? 8
                : modelo == (int)Domain.Entities.Cadastros.Impressora.TipoImpressao.Ampliada ? 11 : 9;

            regular = new Font(fonte, tamanho - 1);
            bold = new Font(fonte, tamanho, FontStyle.Bold);
            boldEight = new Font(fonte, 8, FontStyle.Bold);
            regularSeven = new Font(fonte, 7);
            regularItens = new Font(fonte, tamanho - 1);
            consolastotal = new Font("Consolas", tamanho + 2, FontStyle.Bold);
            ticket10 = new Font(fonte, 10);
            ticket10b = new Font(fonte, 10, FontStyle.Bold);
            ticket13b = new Font(fonte, 13, FontStyle.Bold);
            line = new string('-', (int)pageWidth);
        }

        protected int AddOffsetY(int valor) => offsetY += valor;

        protected int AddOffset(int valor) => offset += valor;

        protected void EqualizeOffsetToOffsetY() => offset = offsetY;

        protected void EqualizeOffsetYToOffset() => offsetY = offset;

        /// <summary>
        /// The MemoryStream stays open because GDI+ needs the source stream for as long as the
        /// Image is used.
        /// </summary>
        protected static Image BytesToImage(byte[] bytes) => Image.FromStream(new MemoryStream(bytes));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            // Null checks let disposal proceed even if some font was never created; the formats
            // come from field initializers and always exist.
            foreach (var font in new[] { regular, bold, boldEight, regularSeven, regularItens, consolastotal, ticket10, ticket10b, ticket13b })
                font?.Dispose();
            formartCenter.Dispose();
            formartRight.Dispose();
        }
    }
}
