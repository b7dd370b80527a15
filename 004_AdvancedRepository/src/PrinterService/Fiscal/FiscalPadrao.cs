/*
 * Draws an NFC-e consumer receipt onto a Graphics surface that the caller supplies, from top to
 * bottom in a single pass. The constructor stores the note, its items, its payments, the QR
 * payload and the copy flag, and passes the font and layout choices to ImpressaoBase.
 * ImprimirCupomFiscal then draws the issuer data from Parametros.Configuracao, the item table,
 * totals, payments, status banners, access key, consumer block and QR code. Vertical placement
 * comes from successive AddOffsetY calls, so the position of each block depends on every draw
 * before it, and moving one call shifts everything below it.
 */
using Advanced.Domain.Entities;
using static Advanced.Domain.Entities.Configuracao;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Utils;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using MessagingToolkit.QRCode.Codec;

namespace Advanced.Repository.PrinterService.Fiscal
{
    public class FiscalPadrao : ImpressaoBase
    {
        private readonly NotaFiscal notaFiscal;
        /// <summary>
        /// Item rows are drawn in list order, and their quantities and prices also feed the
        /// quantity and total sums.
        /// </summary>
        private readonly List<NotaFiscal.Item> itens;
        /// <summary>
        /// Payments print one per line with their own amounts, and nothing compares them with the
        /// amount due.
        /// </summary>
        private readonly List<NotaFiscal.Pagamento> formasPagamento;
        /// <summary>
        /// When this is null, empty or whitespace, the QR image is left out, but its caption still
        /// prints.
        /// </summary>
        public readonly string qrCode;
        /// <summary>
        /// Chooses between the "Via Consumidor" and "Via Estabelecimento" captions, and either one
        /// prints only for notes that have a contingency reason.
        /// </summary>
        public readonly bool IsViaConsumidor;

        /// <summary>
        /// The base gets a flag that is true when the width is under 200, the printer font (Arial
        /// when Fonte is null), and the print model cast to int.
        /// </summary>
        public FiscalPadrao(NotaFiscal notafiscal, List<NotaFiscal.Item> items, List<NotaFiscal.Pagamento> pagamentos, string qrcode, bool isViaConsumidor, float pagewidth, Domain.Entities.Cadastros.Impressora impressora) : base(pagewidth < 200, impressora.Fonte ?? "Arial", (int)impressora.ModeloImpressao)
        {
            // Every column position and centering rectangle in ImprimirCupomFiscal is computed
            // from this width.
            pageWidth = pagewidth;
            notaFiscal = notafiscal;
            itens = items;
            formasPagamento = pagamentos;
            qrCode = qrcode;
            IsViaConsumidor = isViaConsumidor;
        }

        /// <summary>
        /// The order of the calls is the layout: each block is placed below the previous one
        /// through AddOffsetY, and AddOffsetY(0) is used to put several strings on the same row.
        /// </summary>
        public void ImprimirCupomFiscal(Graphics graphics)
        {
            // The first separator uses a fixed Y of 10, not AddOffsetY.
            graphics.DrawString(line, regular, Brushes.Black, 0, 10);

            graphics.DrawString(Parametros.Configuracao.RazaoSocial, bold, Brushes.Black, new RectangleF(0, AddOffsetY(10), pageWidth, 200), formartCenter);

            // The issuer CNPJ line prints only when the configured document has 14 characters, the
            // length of an unformatted CNPJ. Any other length, such as an 11-digit CPF, skips it.
            if (Parametros.Configuracao.CpfCnpjCliente.Length == 14)
            {
                string txtCNPJ = Formatacao.FormatarCpfCnpj(Parametros.Configuracao.CpfCnpjCliente);
                string CNPJ = $@"CNPJ - {txtCNPJ}";

                graphics.DrawString(CNPJ, bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 200), formartCenter);
            }
            AddOffsetY(10);

            string txtEndereco = ($@"{Parametros.Configuracao.Endereco}, {Parametros.Configuracao.Numero}, {Parametros.Configuracao.Bairro}, {Parametros.Configuracao.CidadePadrao.NomeCidade} - {Parametros.Configuracao.CidadePadrao.Estado}");

            graphics.DrawString(txtEndereco, bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 250), formartCenter);

            // This extra 45 leaves room for an address that wraps inside its 250-high rectangle.
            AddOffsetY(45);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

            // header
            graphics.DrawString("DANFE NFC-e Documento Auxiliar da Nota Fiscal de Consumidor Eletrônica", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height * 3), formartCenter);

            // This spacing lets the long DANFE title wrap over up to three lines of bold text.
            AddOffsetY(45);

            graphics.DrawString(@"Não permite aproveitamento de crédito de ICMS", regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, regular.Height * 2), formartCenter);

            AddOffsetY(10);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));

            graphics.DrawString("DETALHE DA VENDA", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 25), formartCenter);

            AddOffsetY(15);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

            // The header has two rows. Code and description share one Y, and quantity, unit, unit
            // price and total sit 15 lower, which matches the two rows drawn for each item.
            graphics.DrawString("CÓDIGO", boldEight, Brushes.Black, 0, AddOffsetY(10));
            graphics.DrawString("DESCRIÇÃO", boldEight, Brushes.Black, pageWidth * 0.25f, AddOffsetY(0));
            graphics.DrawString("QTD", boldEight, Brushes.Black, pageWidth * 0.1f, AddOffsetY(15));
            graphics.DrawString("UN", boldEight, Brushes.Black, pageWidth * 0.25f, AddOffsetY(0));
            graphics.DrawString("VAL UNIT", boldEight, Brushes.Black, pageWidth * 0.6f, AddOffsetY(0));
            graphics.DrawString("VAL TOT", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

            AddOffsetY(10);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

            // This sums quantities, not rows: items with quantities 2 and 0.5 print 2.5 as
            // "Quantidade de Itens".
            decimal qdademercadoria = 0;
            decimal total = 0;

            foreach (var item in itens)
            {
                graphics.DrawString(item.Mercadoria.CodigoMercadoria.ToString(), regular, Brushes.Black, 0, AddOffsetY(10));
                graphics.DrawString(item.NomeMercadoriaAgrupamento, regular, Brushes.Black, pageWidth * 0.15f, AddOffsetY(0));
                graphics.DrawString(item.Quantidade.ToString(), regular, Brushes.Black, pageWidth * 0.1f, AddOffsetY(15));
                graphics.DrawString(item.Mercadoria.Unidade.CodigoUnidade, regular, Brushes.Black, pageWidth * 0.25f, AddOffsetY(0));
                graphics.DrawString((item.Preco.ToString("N")), regular, Brushes.Black, pageWidth * 0.6f, AddOffsetY(0));
                // The line total is price times quantity, formatted with "N" (current culture, two
                // decimals) and right-aligned across the full width.
                graphics.DrawString((item.Preco * item.Quantidade).ToString("N"), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

                // A per-item surcharge adds two more rows. For example, price 2.50 times quantity
                // 3 gives 7.50, and Outro 1.00 makes Valor Líquido 8.50.
                if (item.Outro > 0)
                {
                    graphics.DrawString("Acréscimo", boldEight, Brushes.Black, pageWidth * 0.55f, AddOffsetY(15));
                    graphics.DrawString($"+ {item.Outro:N}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
                    graphics.DrawString("Valor Líquido", boldEight, Brushes.Black, pageWidth * 0.5f, AddOffsetY(15));
                    graphics.DrawString(((item.Preco * item.Quantidade) + item.Outro).ToString("N"), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
                    AddOffsetY(10);
                }

                qdademercadoria += item.Quantidade;
                // The running total uses only price times quantity, so per-item Outro amounts are
                // not included; in the example above 7.50 is added, not 8.50.
                total += item.Quantidade * item.Preco;
            }

            AddOffsetY(10);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

            graphics.DrawString("Quantidade de Itens", boldEight, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString(qdademercadoria.ToString(), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

            graphics.DrawString("Valor Total (R$)", boldEight, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString(total.ToString("N"), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

            // Each note-level adjustment line prints only when its amount is positive.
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

            // The amount due appears only when a note-level discount or surcharge exists. For
            // example, total 100.00 with ValorDesconto 10.00 and ValorOutros 5.00 prints 95.00;
            // otherwise Valor Total is the last figure shown.
            if (notaFiscal.ValorDesconto > 0 || notaFiscal.ValorOutros > 0)
            {
                graphics.DrawString("Valor a Pagar (R$)", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height));
                graphics.DrawString((total - notaFiscal.ValorDesconto + notaFiscal.ValorOutros).ToString("N"), boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);
            }

            AddOffsetY(15);

            graphics.DrawString("Forma de Pagamento", boldEight, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString("Valor Pago (R$)", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);

            AddOffsetY(10);

            // Each payment row moves down 10 and puts its value right-aligned on the same Y.
            foreach (var nfPagamento in formasPagamento)
            {
                graphics.DrawString(nfPagamento.FormaPagamento.NomeFormaPagamento, regular, Brushes.Black, 0, AddOffsetY(10));
                graphics.DrawString($"{nfPagamento.Valor:N}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);
            }

            AddOffsetY(15);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

            // The tax percentage is fixed text and is not computed from the items.
            graphics.DrawString("Informação dos Tributos Totais Incidentes (Lei Federal 12.741/2012) - Total: 4,81%", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height * 2), formartCenter);

            AddOffsetY(15);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));

            // The homologation banner uses a 250-high rectangle so the long text can wrap,
            // followed by 30 of spacing.
            if (notaFiscal.Ambiente == Ambiente.Homologacao)
            {
                AddOffsetY(15);
                graphics.DrawString("EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 250), formartCenter);
                AddOffsetY(30);
            }
            // The contingency banner needs both a non-blank MotivoContingencia and a Status other
            // than 100, so a note with a reason but Status 100 shows no banner.
            if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) && notaFiscal.Status != 100)
            {
                AddOffsetY(15);
                graphics.DrawString("EMITIDA EM CONTINGÊNCIA", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);
                AddOffsetY(15);
            }
            graphics.DrawString($"Número: {notaFiscal.Numero} | Série: {notaFiscal.Serie}", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);

            // The copy caption depends on the contingency reason; without a reason, neither
            // caption prints, whatever IsViaConsumidor holds.
            if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) && IsViaConsumidor)
            {
                graphics.DrawString("Via Consumidor", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 200), formartCenter);
            }
            else if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) && !IsViaConsumidor)
            {
                graphics.DrawString("Via Estabelecimento", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 200), formartCenter);
            }

            // ToString() without a format uses the current culture's date and time pattern.
            graphics.DrawString(notaFiscal.DataHoraEmissao.ToString(), boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 200), formartCenter);

            AddOffsetY(15);

            graphics.DrawString("Consulte pela Chave de Acesso em:", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height), formartCenter);

            graphics.DrawString(Parametros.Configuracao.LinkQRCode, boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height), formartCenter);

            AddOffsetY(15);

            graphics.DrawString("CHAVE DE ACESSO", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height), formartCenter);

            StringBuilder chaveAcesso = new StringBuilder();

            // A space goes before each character whose index is a nonzero multiple of 4, so the
            // key is grouped in fours: "123456789" becomes "1234 5678 9".
            for (int i = 0; i < notaFiscal.Chave.Length; i++)
            {
                if (i != 0 && (i % 4) == 0)
                {
                    chaveAcesso.Append($" {notaFiscal.Chave[i]}");
                }
                else
                {
                    chaveAcesso.Append($"{notaFiscal.Chave[i]}");
                }
            }

            // The rectangle is two lines high so a long grouped key can wrap.
            graphics.DrawString(chaveAcesso.ToString(), boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height * 2), formartCenter);

            AddOffsetY(15);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));

            graphics.DrawString("CONSUMIDOR", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);

            // A consumer counts as unidentified only when the code is 0 and CpfCnpj is blank; if
            // either one is present, the name and formatted document are printed.
            if (notaFiscal.Entidade.CodigoEntidade == 0 && string.IsNullOrWhiteSpace(notaFiscal.Entidade.CpfCnpj))
            {
                graphics.DrawString("Consumidor não identificado", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);
            }
            else
            {
                graphics.DrawString(notaFiscal.Entidade.NomeEntidade, bold, Brushes.Black, 0, AddOffsetY(15));
                graphics.DrawString("CPF/CNPJ: " + Formatacao.FormatarCpfCnpj(notaFiscal.Entidade.CpfCnpj), bold, Brushes.Black, 0, AddOffsetY(15));

                // Each address part that is present is appended with a trailing ", ", and blank
                // parts are skipped.
                string? linhaendereco = "";
                if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.NomeEndereco))
                {
                    linhaendereco = notaFiscal.Entidade.Endereco.NomeEndereco + ", ";
                }

                if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Numero))
                {
                    linhaendereco += notaFiscal.Entidade.Endereco.Numero + ", ";
                }

                if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Bairro))
                {
                    linhaendereco += notaFiscal.Entidade.Endereco.Bairro + ", ";
                }

                if (linhaendereco.Length > 0)
                {
                    // This cuts off the last ", ": "Rua A, 10, " becomes "Rua A, 10". Every
                    // appended part ends in those two characters, so a non-zero length means the
                    // cut is always in range.
                    linhaendereco = linhaendereco[..^2];
                    graphics.DrawString(linhaendereco, bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);
                }

                // Both city name and state must be non-blank, but only the city name is printed.
                if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Cidade.NomeCidade) && !string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Cidade.Estado))
                {
                    graphics.DrawString(notaFiscal.Entidade.Endereco.Cidade.NomeCidade ?? "", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);
                }
            }

            AddOffsetY(10);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

            graphics.DrawString("Consulta via leitor de QR Code", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height), formartCenter);

            if (!string.IsNullOrWhiteSpace(qrCode))
            {
                AddOffsetY(15);
                // The encoder uses error correction level H and module scale 2, so the image size
                // follows from the payload length, not from the page width.
                var img = new QRCodeEncoder
                {
                    QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.H,
                    QRCodeScale = 2
                }.Encode(qrCode);

                // The image's right edge sits at 69% of the page width; for example, pageWidth 280
                // and a 100-wide image start at X 93.2. The top is 15 below the current offset.
                graphics.DrawImage(img, new RectangleF(pageWidth * 0.69f - img.Width, AddOffsetY(0) + 15, img.Width, img.Height));

                // Moving down by the image height keeps the protocol line from overlapping the QR
                // code.
                AddOffsetY(img.Height);
                AddOffsetY(15);
            }

            // The protocol line prints even when ProtocoloAutorizacao is empty, leaving only the
            // label.
            graphics.DrawString("Protocolo de Autorização: " + notaFiscal.ProtocoloAutorizacao, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, regular.Height), formartCenter);

            AddOffsetY(10);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));
        }
    }
}
