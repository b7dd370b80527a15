/*
 * Draws a non-fiscal order check ("conferência") for a point-of-sale printer onto a Graphics
 * surface, from a ConferenciaComanda and the shared Configuracao settings. ImprimirConferencia
 * runs four sections in a fixed order: header, item list, totals, footer. Each section places its
 * text through the vertical cursors inherited from ImpressaoBase, so each section starts where the
 * previous one stopped. Item rows are drawn against the secondary AddOffset cursor, which
 * ListarItens syncs with the main AddOffsetY cursor around each item. Multi-line descriptions get
 * taller boxes and extra gaps chosen from their character count.
 */
using Advanced.Domain.Entities.Impressoes.Conferencia;
using System.Drawing;
using System;
using static Advanced.Domain.Entities.Parametros;
using Parametros = Advanced.Domain.Entities.Parametros;

namespace Advanced.Repository.PrinterService.Conferencia
{
    /// <summary>
    /// Lays out one check receipt. Build one instance per check, because the vertical cursors keep
    /// advancing as it draws.
    /// </summary>
    public class ConferenciaPDVPadrao : ImpressaoBase
    {
        /// <summary>
        /// Supplies every per-check value printed: document, label, attendant, items, amounts and
        /// payment details.
        /// </summary>
        private readonly ConferenciaComanda _conferencia;

        /// <summary>
        /// The dash separator has one dash per whole unit of page width, so a width of 280.7 gives
        /// 280 dashes.
        /// </summary>
        public ConferenciaPDVPadrao(ConferenciaComanda conferencia, float pageWidth) : base(false, "Arial", 1)
        {
            _conferencia = conferencia;
            this.pageWidth = pageWidth;
            this.line = new string('-', (int)pageWidth);
        }

        /// <summary>
        /// The sections must run in this order, since each continues from the cursor position the
        /// previous one left behind.
        /// </summary>
        public void ImprimirConferencia(Graphics graphics)
        {
            ImprimirCabecalho(graphics);
            ImprimirItens(graphics);
            ImprimirTotal(graphics);
            ImprimirRodape(graphics);
        }

        private void ImprimirCabecalho(Graphics graphics)
        {
            graphics.DrawString(line, regular, Brushes.Black, 0, 0);

            AddOffset(-5);

            if (!string.IsNullOrWhiteSpace(_conferencia.Documento))
            {
                // The document text goes in a box one bold line tall, centred across the full page
                // width.
                graphics.DrawString(_conferencia.Documento, boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartCenter);
            }

            int sizeNome = boldEight.Height;

            // Client names of 50 or more characters get a box two lines tall, so wrapped text is
            // not clipped; a 49-character name keeps a single line.
            if (Configuracao.NomeCliente.Length >= 50) { sizeNome = boldEight.Height * 2; }

            graphics.DrawString(Configuracao.NomeCliente, boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, sizeNome), formartCenter);
            // The box is 100 units tall, so this notice can wrap without being cut off.
            graphics.DrawString("NÃO É DOCUMENTO FISCAL", regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 100), formartCenter);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));

            graphics.DrawString(_conferencia.Label, consolastotal, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString("Atendente: " + _conferencia.NomeUsuario, regular, Brushes.Black, 0, AddOffsetY(15));
            // The timestamp goes on the attendant's row with a zero step, starting at 48% of the
            // page width.
            graphics.DrawString(DateTime.Now.ToString(), bold, Brushes.Black, pageWidth * 0.48f, AddOffsetY(0));

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
        }
        private void ImprimirItens(Graphics graphics)
        {
            // Leaves 15 units of space before the column headings; the headings then move down a
            // further 15.
            AddOffsetY(15);
            graphics.DrawString("Qtd.", regular, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString("V. Un", regular, Brushes.Black, pageWidth * 0.3f, AddOffsetY(0));
            graphics.DrawString("Total", regular, Brushes.Black, pageWidth * 0.8f, AddOffsetY(0));

            // The rule under the headings sits 15 units below them and is drawn horizontally with
            // a zero step for its end point.
            graphics.DrawLine(Pens.Black, 0, AddOffsetY(15), 310, AddOffsetY(0));

            AddOffsetY(5);

            ListarItens(graphics);
        }
        private void CriarLinhaItem(Graphics graphics, Domain.Entities.Impressoes.Itens.ImpressaoItem item)
        {
            // The box height grows with the description's length, so long names wrap instead of
            // being clipped. For example, 45 characters gives two font heights.
            int gap = DefinirAlturaTexto(item.Descricao, regularItens);

            // The arrow icon fills a 30 by 20 box on the left; the description starts at x = 35,
            // beside it.
            graphics.DrawImage(BytesToImage(ConferenciaComanda.IconeSeta), new RectangleF(0, AddOffset(15), 30, 20));
            graphics.DrawString(item.Descricao, regularItens, Brushes.Black, new RectangleF(35, AddOffset(5), pageWidth, gap));
            // Moves the item cursor past the extra wrapped lines. For example, 45 characters adds
            // 15, 70 adds 30, and 31 or fewer adds nothing.
            DefinirGapQuebra(item.Descricao);

            if (item.IsUsaLabelTamanho)
            {
                // The size line appears only for items flagged to show a size.
                graphics.DrawString($"Tamanho: {item.TamanhoItem}", regularItens, Brushes.Black, 5, AddOffset(15));
            }
            // Quantity uses three decimals, and the price uses the current culture's currency
            // format. All of these share one row, with positions set as fractions of the page
            // width.
            graphics.DrawString($"{item.Quantidade:N3}", regularSeven, Brushes.Black, 5, AddOffset(15));
            graphics.DrawString("X", regularSeven, Brushes.Black, pageWidth * 0.25f, AddOffset(0));
            graphics.DrawString($"{item.PrecoUnitario:C2}", regularSeven, Brushes.Black, pageWidth * 0.3f, AddOffset(0));
            if (!Configuracao.isNaoImprimirValorTotalAcrescimoConferencia)
            {
                // A non-zero surcharge is shown in brackets before the line total, and the total
                // itself is price times quantity only. For example, 2 × 10.00 with a 1.50
                // surcharge prints "(+R$1.50)" and then 20.00 in currency format. A zero surcharge
                // leaves only a leading space.
                graphics.DrawString(
                    $"{(item.Acrescimo == 0 ? string.Empty : $"(+R${item.Acrescimo:N2})")} {item.PrecoUnitario * item.Quantidade:C2}",
                    regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height),
                    formartRight);
            }
            else
            {
                graphics.DrawString(
                    $"{item.PrecoUnitario * item.Quantidade + (!Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? item.Acrescimo : 0):C2}",
                    regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height),
                    formartRight);
            }
        }

        private void ListarItens(Graphics graphics)
        {
            // Before each item the item cursor is set from the main cursor. Afterwards the main
            // cursor takes the item cursor's final position and adds 15 as spacing, so wrapped
            // descriptions push the next item down.
            foreach (var item in _conferencia.Itens)
            {
                EqualizeOffsetToOffsetY();
                CriarLinhaItem(graphics, item);
                EqualizeOffsetYToOffset();
                AddOffsetY(15);
            }
        }
        private void ImprimirTotal(Graphics graphics)
        {
            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));

            //UNIDADE TOTAL
            graphics.DrawString("Valor dos Itens", regular, Brushes.Black, 5, AddOffsetY(15));
            // Each label and its right-aligned amount share a row, because the amount uses a zero
            // step.
            graphics.DrawString($"R$ {_conferencia.Subtotal:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);

            // The discount row appears only when the discount is positive and uses a larger
            // 25-unit step.
            if (_conferencia.Desconto > 0)
            {
                //DESCONTO
                graphics.DrawString("Desconto", regular, Brushes.Black, 5, AddOffsetY(25));
                graphics.DrawString($"- R$ {_conferencia.Desconto:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, bold.Height), formartRight);
            }

            //FORMA PAG
            if (!string.IsNullOrWhiteSpace(_conferencia.FormaPagamento))
            {
                graphics.DrawString("Forma Pag.:", regular, Brushes.Black, 5, AddOffsetY(15));
                graphics.DrawString(_conferencia.FormaPagamento.ToUpper() ?? "", bold, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, bold.Height), formartRight);
            }

            //OPERADORA
            if (!string.IsNullOrWhiteSpace(_conferencia.Operadora))
            {
                graphics.DrawString("Operadora:", regular, Brushes.Black, 5, AddOffsetY(15));
                graphics.DrawString(_conferencia.Operadora.ToUpper() ?? "", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
            }

            //TROCO
            if (_conferencia.ValorTroco > 0)
            {
                graphics.DrawString("Valor Troco", regular, Brushes.Black, 5, AddOffsetY(15));
                graphics.DrawString($"+ R$ {_conferencia.ValorTroco:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
            }

            //TOTAL
            graphics.DrawString("TOTAL A PAGAR", bold, Brushes.Black, 0, AddOffsetY(15));
            // The total uses the current culture's currency format in the larger total font.
            graphics.DrawString(_conferencia.Total.ToString("C2"), consolastotal, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, bold.Height), formartRight);

            if (_conferencia.ValorTroco > 0)
            {
                graphics.DrawString("(NÃO PRECISA DE TROCO)", boldEight, Brushes.Black, 5, AddOffsetY(15));
            }
        }

        private void ImprimirRodape(Graphics graphics)
        {


            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));

            // The configured footer text is printed only when it is not blank. Its 120-unit box
            // lets it wrap over several lines.
            if (!string.IsNullOrWhiteSpace(Configuracao.RodapeImpressaoConferencia))
            {
                graphics.DrawString(Configuracao.RodapeImpressaoConferencia, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
            }

            graphics.DrawString(Parametros.EMPRESA_IMPRESSAO, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
            graphics.DrawString(Parametros.CONTATO_IMPRESSAO, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));
            // After the closing rule, an empty string is drawn 15 units further down, which moves
            // the cursor past the final rule.
            graphics.DrawString("", regular, Brushes.Black, 0, AddOffsetY(15));
        }
        private float AddHeight(string item, Font font)
        {
            if (item.Length >= 95)
            {
                return font.Height * 5;
            }
            else if (item.Length > 65 && item.Length < 95)
            {
                return font.Height * 4;
            }
            else if (item.Length >= 30 && item.Length < 65)
            {
                return font.Height * 3;
            }
            else
            {
                return font.Height * 2;
            }
        }
        private int DefinirAlturaTexto(string texto, Font fonte)
        {
            if (texto.Length > 31 && texto.Length < 60)
            {
                return fonte.Height * 2;
            }
            else if (texto.Length >= 60 && texto.Length < 90)
            {
                return fonte.Height * 3;
            }
            else if (texto.Length >= 90)
            {
                return fonte.Height * 4;
            }
            else
            {
                return fonte.Height;
            }
        }

        private void DefinirOffsetPorAltura(float altura)
        {
            if (altura <= 0) return;

            if (altura >= 95)
                AddOffset(100);
            else if (altura > 65 && altura < 95)
                AddOffset(75);
            else if (altura >= 30 && altura < 65)
                AddOffset(25);
            else
                AddOffset(10);
        }

        private void DefinirGapYQuebra(string texto)
        {
            if (texto.Length > 31 && texto.Length < 60)
                AddOffsetY(15);
            else if (texto.Length >= 60 && texto.Length < 90)
                AddOffsetY(30);
            else if (texto.Length >= 90) AddOffsetY(45);
            else AddOffsetY(0);
        }
        private void DefinirGapQuebra(string texto)
        {
            if (texto.Length > 31 && texto.Length < 60)
                AddOffset(15);
            else if (texto.Length >= 60 && texto.Length < 90)
                AddOffset(30);
            else if (texto.Length >= 90) AddOffset(45);
            else AddOffset(0);
        }
    }
    }
