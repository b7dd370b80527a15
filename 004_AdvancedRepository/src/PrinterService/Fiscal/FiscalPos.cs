/*
 * Draws the printed receipt (DANFE) for an NFC-e consumer invoice onto a System.Drawing Graphics
 * surface sized for a narrow page. The constructor stores the note, its items, its payments, the
 * QR payload, which copy this is and the page width. ImprimirCupomFiscal then draws everything top
 * to bottom: company header, item table, totals, payments, notices, access key, consumer block, QR
 * code and authorization protocol. Every row gets its Y from the AddOffsetY cursor inherited from
 * the base class, so the order of draw calls is the order on paper. GerarQRCode builds the QR
 * image, and ImprimirCupomFiscal calls it only when the payload is not blank. CA1416 is silenced
 * because System.Drawing is Windows-only.
 */
#pragma warning disable CA1416

using ConfiguracaoMin = Advanced.Domain.Entities.ConfiguracaoMin;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Utils;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using static Advanced.Domain.Entities.Parametros;

namespace Advanced.Repository.PrinterService.Fiscal;
public class FiscalPos : ImpressaoBase
{
    /// <summary>
    /// Supplies the totals adjustments, environment, contingency reason, status, number, series,
    /// access key, consumer and protocol printed on the receipt.
    /// </summary>
    private readonly NotaFiscal notaFiscal;

    /// <summary>
    /// Drawn row by row in the item table and summed for the quantity and total lines; the note's
    /// own item total is never read.
    /// </summary>
    private readonly List<NotaFiscal.Item> itens;
    private readonly List<NotaFiscal.Pagamento> formasPagamento;
    /// <summary>
    /// QR payload; when it is null or whitespace the whole QR image block is skipped.
    /// </summary>
    public readonly string qrCode;
    /// <summary>
    /// Picks the "Via Consumidor" or "Via Estabelecimento" label, which is printed only when the
    /// note has a contingency reason.
    /// </summary>
    public readonly bool IsViaConsumidor;
    /// <summary>
    /// The lists are stored as given, not copied. All column positions and centering rectangles
    /// scale from pageWidth.
    /// </summary>
    public FiscalPos(NotaFiscal notafiscal, List<NotaFiscal.Item> items, List<NotaFiscal.Pagamento> pagamentos, string qrcode, bool isViaConsumidor, float pagewidth) : base(true, "Arial", 1)
    {
        pageWidth = pagewidth;
        notaFiscal = notafiscal;
        itens = items;
        formasPagamento = pagamentos;
        qrCode = qrcode;
        IsViaConsumidor = isViaConsumidor;
    }

    /// <summary>
    /// The first separator is drawn at a fixed Y of 10; every later row takes its Y from
    /// AddOffsetY. Calls with 0 keep a value on the same row as the call before it.
    /// </summary>
    public void ImprimirCupomFiscal(Graphics graphics)
    {
        graphics.DrawString(line, regular, Brushes.Black, 0, 10);

        graphics.DrawString(Configuracao.RazaoSocial, bold, Brushes.Black, new RectangleF(0, AddOffsetY(10), pageWidth, 200), formartCenter);

        // The name rectangle is 200 tall and wraps, so longer names get more space after them: 60
        // characters adds 25, 30 adds 15 and 20 adds 10.
        if (Configuracao.RazaoSocial.Length >= 50)
            AddOffsetY(25);
        else if (Configuracao.RazaoSocial.Length < 50 && Configuracao.RazaoSocial.Length >= 25)
            AddOffsetY(15);
        else
            AddOffsetY(10);

        // The CNPJ line appears only when the unformatted value has exactly 14 characters; an
        // 11-digit CPF or an already formatted value prints nothing. The explicit cast throws
        // InvalidCastException if Configuracao is not a ConfiguracaoMin.
        if (((ConfiguracaoMin)Configuracao).CpfCnpjCliente.Length == 14)
        {
            string cpfCnpj = Formatacao.FormatarCpfCnpj(((ConfiguracaoMin)Configuracao).CpfCnpjCliente);
            string text = $"CNPJ - {cpfCnpj}";
            graphics.DrawString(text, bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height * 2), formartCenter);
        }

        AddOffsetY(10);

        // Company address on one centered line; addresses longer than 50 characters get an extra
        // 25 of space after the fixed 25, because they wrap.
        var endereco = $"{Configuracao.Endereco}, {Configuracao.Numero}, {Configuracao.Bairro}, {Configuracao.CidadePadrao.NomeCidade} - {Configuracao.CidadePadrao.Estado}";
        graphics.DrawString(endereco, bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 300), formartCenter);

        AddOffsetY(25);
        if (endereco.Length > 50)
            AddOffsetY(25);

        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

        graphics.DrawString("DANFE NFC-e Documento Auxiliar da Nota Fiscal de Consumidor Eletrônica", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height * 3), formartCenter);

        AddOffsetY(50);
        graphics.DrawString("Não permite aproveitamento de crédito de ICMS", regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, regular.Height * 2), formartCenter);

        AddOffsetY(10);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));

        graphics.DrawString("DETALHE DA VENDA", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 25), formartCenter);

        AddOffsetY(15);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

        // The header spans two rows: CÓDIGO and DESCRIÇÃO, then QTD, UN, VAL UNIT and VAL TOT 15
        // lower. Item rows follow the same two-row pattern, but with slightly different X
        // fractions.
        graphics.DrawString("CÓDIGO", boldEight, Brushes.Black, 0, AddOffsetY(10));
        graphics.DrawString("DESCRIÇÃO", boldEight, Brushes.Black, pageWidth * .3f, AddOffsetY(0));
        graphics.DrawString("QTD", boldEight, Brushes.Black, pageWidth * .1f, AddOffsetY(15));
        graphics.DrawString("UN", boldEight, Brushes.Black, pageWidth * .25f, AddOffsetY(0));
        graphics.DrawString("VAL UNIT", boldEight, Brushes.Black, pageWidth * .38f, AddOffsetY(0));
        graphics.DrawString("VAL TOT", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);
        AddOffsetY(10);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

        // quantidade adds up the item quantities rather than counting lines, so items of 1.5 and 2
        // print 3.5. It is shown with the default ToString.
        decimal quantidade = 0;
        decimal totalItens = 0;

        foreach (var item in itens)
        {
            graphics.DrawString(item.Mercadoria.CodigoMercadoria.ToString(), regular, Brushes.Black, 0, AddOffsetY(10));
            graphics.DrawString(item.NomeMercadoriaAgrupamento, regular, Brushes.Black, pageWidth * .15f, AddOffsetY(0));
            graphics.DrawString(item.Quantidade.ToString("N3"), regular, Brushes.Black, pageWidth * .1f, AddOffsetY(15));
            graphics.DrawString(item.Mercadoria.Unidade.CodigoUnidade, regular, Brushes.Black, pageWidth * .3f, AddOffsetY(0));
            graphics.DrawString(item.Preco.ToString("N3"), regular, Brushes.Black, pageWidth * .46f, AddOffsetY(0));
            graphics.DrawString((item.Preco * item.Quantidade).ToString("N3"), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);
            // When an item has a surcharge, two extra rows show it and the net line value. For
            // example, 2 × 3.50 + 1.00 prints 8.000. The running total below still adds only Preco
            // × Quantidade.
            if (item.Outro > 0)
            {
                AddOffsetY(15);
                graphics.DrawString($"Acréscimo", boldEight, Brushes.Black, pageWidth * .35f, AddOffsetY(15));
                graphics.DrawString($"+ {item.Outro:N}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);

                graphics.DrawString($"Valor Líquido", boldEight, Brushes.Black, pageWidth * .35f, AddOffsetY(15));
                graphics.DrawString((item.Preco * item.Quantidade+item.Outro).ToString("N3"), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
            }
            quantidade += item.Quantidade;
            totalItens += (item.Quantidade * item.Preco);
        }

        AddOffsetY(10);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

        graphics.DrawString("Quantidade de Itens", boldEight, Brushes.Black, 0, AddOffsetY(15));
        graphics.DrawString(quantidade.ToString(), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

        graphics.DrawString("Valor Total (R$)", boldEight, Brushes.Black, 0, AddOffsetY(15));
        graphics.DrawString(totalItens.ToString("N"), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

        // Discount and surcharge come from the note header, not from the items, and each row
        // appears only when its value is positive.
        if (notaFiscal.ValorDesconto > 0)
        {
            graphics.DrawString("Valor Desconto (R$)", boldEight, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString($"- {notaFiscal.ValorDesconto:N}", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

        }

        if (notaFiscal.ValorOutros > 0)
        {
            graphics.DrawString("Valor Acréscimo (R$)", boldEight, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString($"+ {notaFiscal.ValorOutros:N}", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

        }

        // The payable row appears only when there is a discount or a surcharge. For example,
        // 100.00 − 5.00 + 2.00 prints 97.00. The label rectangle has no format, so it uses default
        // left alignment.
        if (notaFiscal.ValorDesconto > 0 || notaFiscal.ValorOutros > 0)
        {
            graphics.DrawString($"Valor a Pagar (R$)", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height));
            graphics.DrawString((totalItens - notaFiscal.ValorDesconto + notaFiscal.ValorOutros).ToString("N"), boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);
        }

        AddOffsetY(15);
        graphics.DrawString("Forma Pagamento ", boldEight, Brushes.Black, 0, AddOffsetY(15));
        graphics.DrawString("Valor Pago(R$)", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

        AddOffsetY(10);

        // One row per payment, 10 apart; amounts use three decimals, unlike the two-decimal totals
        // above.
        foreach (var pgto in formasPagamento)
        {
            graphics.DrawString($"{pgto.FormaPagamento.NomeFormaPagamento}", regular, Brushes.Black, 0, AddOffsetY(10));
            graphics.DrawString($"{pgto.Valor:N3}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);
        }

        AddOffsetY(15);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

        // The tax percentage is fixed text and is not computed from the items.
        graphics.DrawString("Informação dos Tributos Totais Incidentes (Lei Federal 12.741/2012) - Total: 4,81%", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth * .95f, boldEight.Height * 3), formartCenter);

        AddOffsetY(15);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));


        // Homologation notes get a centered warning line with 15 of spacing above and below.
        if (notaFiscal.Ambiente == Domain.Entities.Configuracao.Ambiente.Homologacao)
        {
            AddOffsetY(15);
            graphics.DrawString("EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 200), formartCenter);
            AddOffsetY(15);
        }

        // The contingency banner needs both a non-blank MotivoContingencia and a Status other than
        // 100.
        if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) && notaFiscal.Status != 100)
        {
            AddOffsetY(15);
            graphics.DrawString("EMITIDA EM CONTINGÊNCIA", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth * 0.9f, bold.Height * 2), formartCenter);
            AddOffsetY(25);
        }

        graphics.DrawString($"Número: {notaFiscal.Numero} | Série: {notaFiscal.Serie}", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);

        // A copy label is printed only in contingency; otherwise no label row is drawn and no
        // offset is added.
        if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) && IsViaConsumidor)
            graphics.DrawString("Via Consumidor", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 200), formartCenter);
        else if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) && !IsViaConsumidor)
            graphics.DrawString("Via Estabelecimento", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 200), formartCenter);

        // The date uses DateTime.ToString() with no format, so its layout follows the current
        // culture.
        graphics.DrawString(notaFiscal.DataHoraEmissao.ToString(), boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 200), formartCenter);

        AddOffsetY(15);
        graphics.DrawString("Consulte pela Chave de Acesso em:", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth * 0.9f, boldEight.Height * 2), formartCenter);
        // The lookup link comes from the configuration and is centered in 90% of the width, with
        // room for three wrapped lines.
        graphics.DrawString(Configuracao.LinkQRCode, boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(25), pageWidth * .9f, boldEight.Height * 3), formartCenter);

        AddOffsetY(15);
        graphics.DrawString("CHAVE DE ACESSO", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height), formartCenter);

        // Inserts a space before every fourth character after the first, so "12345678" becomes
        // "1234 5678".
        var chave = new StringBuilder();

        for (int i = 0; i < notaFiscal.Chave.Length; i++)
        {
            if (i != 0 && i % 4 == 0)
                chave.Append($" {notaFiscal.Chave[i]}");
            else
                chave.Append($"{notaFiscal.Chave[i]}");
        }

        graphics.DrawString(chave.ToString(), boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height * 2), formartCenter);
        AddOffsetY(15);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));

        graphics.DrawString("CONSUMIDOR", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);

        // The consumer counts as unidentified only when both the code is 0 and the document is
        // blank. Otherwise the name, the formatted document and any known address parts are
        // printed.
        if (notaFiscal.Entidade.CodigoEntidade == 0 && string.IsNullOrWhiteSpace(notaFiscal.Entidade.CpfCnpj))
        {
            graphics.DrawString("Consumidor não identificado", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth * .9f, bold.Height * 2), formartCenter);
            AddOffsetY(15);
        }
        else
        {
            graphics.DrawString(notaFiscal.Entidade.NomeEntidade, bold, Brushes.Black, 0, AddOffsetY(15));

            graphics.DrawString("CPF/CNPJ: " + Formatacao.FormatarCpfCnpj(notaFiscal.Entidade.CpfCnpj), bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);

            // Each non-blank part is appended with ", ", and the last two characters are cut off
            // once something was added. For example, "Rua A, 10, " becomes "Rua A, 10"; with no
            // parts, no address row is drawn.
            string end = "";

            if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.NomeEndereco))
                end += notaFiscal.Entidade.Endereco.NomeEndereco + ", ";

            if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Numero))
                end += notaFiscal.Entidade.Endereco.Numero + ", ";

            if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Bairro))
                end += notaFiscal.Entidade.Endereco.Bairro + ", ";

            if (end.Length > 0)
            {
                end = end[..^2];
                graphics.DrawString(end, bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);
            }


            // Both the city and the state must be non-blank, but only the city name is printed.
            if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Cidade.NomeCidade) && !string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Cidade.Estado))
                graphics.DrawString(notaFiscal.Entidade.Endereco.Cidade.NomeCidade ?? "", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);
        }

        AddOffsetY(10);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));
        graphics.DrawString("Consulta via leitor de QR Code", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);

        // The image is placed at 15% of the page width. The cursor then moves by the image height,
        // so later text starts below the code.
        if (!string.IsNullOrWhiteSpace(qrCode))
        {
            AddOffsetY(15);
            var imageQrCode = GerarQRCode();
            graphics.DrawImage(imageQrCode, new RectangleF(pageWidth * 0.15f, AddOffsetY(15), imageQrCode.Width, imageQrCode.Height));
            AddOffsetY(imageQrCode.Height);
            AddOffsetY(15);
        }

        // The protocol is printed as is, even when it is empty, followed by a final separator.
        graphics.DrawString("Protocolo de Autorização: " + notaFiscal.ProtocoloAutorizacao, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, regular.Height), formartCenter);
        AddOffsetY(10);
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));
    }

    /// <summary>
    /// Encodes qrCode as a 150×150 QR with zero margin and copies ZXing's raw pixels into a 32-bit
    /// bitmap. It returns an image re-read from a BMP in memory, so the result does not depend on
    /// the bitmap disposed by the using declaration. The stream is left open because
    /// Image.FromStream needs it for the image's lifetime.
    /// </summary>
    public Image GerarQRCode()
    {
        var margin = 0;

        var qrCodeWriter = new BarcodeWriterPixelData
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Height = 150,
                Width = 150,
                Margin = margin
            }
        };

        var pixelData = qrCodeWriter.Write(qrCode);

        // creating a bitmap from the raw pixel data; if only black and white colors are used it makes no difference
        // that the pixel data ist BGRA oriented and the bitmap is initialized with RGB
        using var bitmap = new Bitmap(pixelData.Width, pixelData.Height, PixelFormat.Format32bppRgb);
        MemoryStream ms = new();

        // Locks the full bitmap for writing so the pixel buffer can be copied straight into its
        // memory.
        var bitmapData = bitmap.LockBits(new Rectangle(0, 0, pixelData.Width, pixelData.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);

        // Copies the pixel bytes into the locked scan lines; finally unlocks the bits even if the
        // copy throws, which Save below needs.
        try
        {
            // we assume that the row stride of the bitmap is aligned to 4 byte multiplied by the width of the image   
            Marshal.Copy(pixelData.Pixels, 0, bitmapData.Scan0, pixelData.Pixels.Length);
        }
        finally
        {
            bitmap.UnlockBits(bitmapData);
        }

        // The stream is rewound to 0 after saving, so FromStream reads the BMP from its header.
        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
        ms.Position = 0;
        return Image.FromStream(ms);
    }
}

#pragma warning restore CA1416
