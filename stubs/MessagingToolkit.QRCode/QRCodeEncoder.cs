// Stand-in for the package MessagingToolkit.QRCode (not served by NuGet here); hands on to the served QRCoder.
// Holds only what 001_Advanced (ConfiguracoesWindow, table QR codes) and 004's FiscalPadrao call: QRCodeEncoder with its
// colour, character set, mode, scale, version and error-correction settings, and Encode(string) returning a Bitmap.
// Does: really encodes the text with QRCoder (byte mode in UTF-8 when CharacterSet is "UTF-8", the default here, else QRCoder
// picks the mode; version 0 = smallest that fits) and draws QRCodeScale pixels per module, quiet zone included.
// The Bitmap is System.Drawing's, which runs on Windows only.
using System.Drawing;
using QRCoder;

namespace MessagingToolkit.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }

        public enum ERROR_CORRECTION { Q, H }

        public Color QRCodeBackgroundColor { get; set; } = Color.White;
        public Color QRCodeForegroundColor { get; set; } = Color.Black;
        public string CharacterSet { get; set; } = "UTF-8";
        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;
        public int QRCodeScale { get; set; } = 4;
        public int QRCodeVersion { get; set; }
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.Q;

        public Bitmap Encode(string content)
        {
            var modulos = Modulos(content);
            var escala = Math.Max(1, QRCodeScale);
            var bitmap = new Bitmap(modulos.Count * escala, modulos.Count * escala);
            using var graphics = Graphics.FromImage(bitmap);
            using var pincel = new SolidBrush(QRCodeForegroundColor);
            graphics.Clear(QRCodeBackgroundColor);
            for (var y = 0; y < modulos.Count; y++)
                for (var x = 0; x < modulos.Count; x++)
                    if (modulos[y][x])
                        graphics.FillRectangle(pincel, x * escala, y * escala, escala, escala);
            return bitmap;
        }

        // The module matrix (true = dark), quiet zone included.
        private List<System.Collections.BitArray> Modulos(string content)
        {
            var nivel = QRCodeErrorCorrect == ERROR_CORRECTION.H ? QRCodeGenerator.ECCLevel.H : QRCodeGenerator.ECCLevel.Q;
            var utf8 = string.Equals(CharacterSet, "UTF-8", StringComparison.OrdinalIgnoreCase);
            using var gerador = new QRCodeGenerator();
            using var dados = gerador.CreateQrCode(content, nivel, utf8, false, QRCodeGenerator.EciMode.Default,
                QRCodeVersion > 0 ? QRCodeVersion : -1);
            return dados.ModuleMatrix.ToList();
        }
    }
}
