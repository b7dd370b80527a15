/*
 * Draws the header and item list of a non-fiscal check ("conferência") receipt onto a GDI+
 * Graphics surface, for derived printer classes to call. The fonts, page width, string formats and
 * the vertical offset counters come from ImpressaoBase: header code moves the position with
 * AddOffsetY, and item code moves it with AddOffset. Item loops bracket every CriarLinhaItem call
 * with EqualizeOffsetToOffsetY and EqualizeOffsetYToOffset, so the position passes between the two
 * counters. ImprimirItens picks one of three listing modes from the check's grouping settings.
 * Wrapped text is given extra vertical space by the length and font rules in DefinirAlturaTexto
 * and the HasGap family.
 */
using System.Drawing;
using System.Linq;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Impressoes.Conferencia;
using static Advanced.Domain.Entities.Parametros;

namespace Advanced.Repository.PrinterService.Conferencia
{
    /// <summary>
    /// Base for check printouts. Every drawing method writes at the current offsets and advances
    /// them, so the order in which a subclass calls ImprimirCabecalho and ImprimirItens is the
    /// order on paper.
    /// </summary>
    public abstract class ConferenciaPadrao : ImpressaoBase
    {
        /// <summary>
        /// The check data read by every drawing method. It is set once in the constructor.
        /// </summary>
        private readonly ImpressaoConferencia _conferencia;

        /// <summary>
        /// Uses "Arial" when the printer's font is null or blank, and passes ModeloImpressao to the
        /// base as an int. The impressora argument is dereferenced here, so it must not be null.
        /// </summary>
        protected ConferenciaPadrao(ImpressaoConferencia conferencia, 
                                    bool isPOS,
                                    Impressora impressora) : 
                                    base(isPOS, 
                                    string.IsNullOrWhiteSpace(impressora.Fonte) ? "Arial" : impressora.Fonte, 
                                    (int)impressora.ModeloImpressao)
        {
            _conferencia = conferencia;
        }

        /// <summary>
        /// Draws, top to bottom: separator, optional document text, store name, the non-fiscal
        /// notice, separator, label with timestamp, optional attendant and customer, and a closing
        /// separator. Many spacings depend on whether bold.Size is 8.
        /// </summary>
        protected void ImprimirCabecalho(Graphics graphics)
        {
            graphics.DrawString(line, regular, Brushes.Black, 0, 0);
            // Pulls the item-side counter back by 5 right after the first separator line is drawn
            // at y 0.
            AddOffset(-5);

            if (!string.IsNullOrWhiteSpace(_conferencia.Documento))
            {
                graphics.DrawString(_conferencia.Documento, boldEight, Brushes.Black,
                                    new RectangleF(0,
                                    AddOffsetY(0),
                                    pageWidth,
                                    boldEight.Height),
                                    formartCenter);
            }

            // Store names of 50 or more characters get a two-line box so the centered text can
            // wrap instead of being clipped.
            var alturaNomeCliente = boldEight.Height;
            if (Configuracao.NomeCliente.Length >= 50)
            {
                alturaNomeCliente = boldEight.Height * 2;
            }

            graphics.DrawString(Configuracao.NomeCliente, 
                                boldEight, 
                                Brushes.Black,
                                new RectangleF(0,
                                AddOffsetY(15),
                                pageWidth,
                                alturaNomeCliente),
                                formartCenter);

            graphics.DrawString("NÃO É DOCUMENTO FISCAL", regular, Brushes.Black,
                                new RectangleF(0,
                                AddOffsetY(15),
                                pageWidth,
                                100),
                                formartCenter);

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
            graphics.DrawString(_conferencia.Label,
                                consolastotal,
                                Brushes.Black,
                                0,
                                AddOffsetY(bold.Size == 8 ? 15 : 10));

            // With bold size 8 the timestamp shares the label's line, right-aligned (offset 0). A
            // 10-unit step follows later to clear that line.
            if (bold.Size == 8)
            {
                graphics.DrawString(_conferencia.DataHoraImpressao.ToString("dd/MM/yyyy HH:mm:ss"), bold, Brushes.Black,
                       new RectangleF(0,
                       AddOffsetY(0),
                       pageWidth,
                       bold.Height),
                       formartRight);
            }
            else
            {
                // For other bold sizes, a label containing this text (case-insensitive) moves the
                // timestamp 15 units down onto its own line. Any other label keeps it on the
                // label's line.
                if (_conferencia.Label.Contains("vellavik", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    graphics.DrawString(_conferencia.DataHoraImpressao.ToString("dd/MM/yyyy HH:mm:ss"), bold, Brushes.Black,
                        new RectangleF(0,
                        AddOffsetY(15),
                        pageWidth,
                        bold.Height),
                        formartRight);
                }
                else
                {
                    graphics.DrawString(_conferencia.DataHoraImpressao.ToString("dd/MM/yyyy HH:mm:ss"), bold, Brushes.Black,
                        new RectangleF(0,
                        AddOffsetY(0),
                        pageWidth,
                        bold.Height),
                        formartRight);
                }
            }

            if (bold.Size == 8)
            {
                AddOffsetY(10);
            }

            if (!string.IsNullOrWhiteSpace(_conferencia.NomeUsuario))
            {
                graphics.DrawString("Atendente: " + _conferencia.NomeUsuario, bold, Brushes.Black,
                                    0,
                                    AddOffsetY(15));
            }

            // The customer line is printed only when a name is present and the check is not a
            // delivery.
            if (!string.IsNullOrWhiteSpace(_conferencia.NomeCliente))
            {
                if (!_conferencia.IsDelivery)
                {
                    var alturaTexto = DefinirAlturaTexto(_conferencia.NomeCliente, bold);

                    graphics.DrawString("CLIENTE: " + _conferencia.NomeCliente, regular, Brushes.Black,
                                        new RectangleF(0,
                                        AddOffsetY(bold.Size == 8 ? 15 : 15),
                                        pageWidth,
                                        alturaTexto));

                    // Advances OffsetY by 15, 30 or 45 when the customer line wraps, so the
                    // closing separator lands below the wrapped text.
                    DefinirGapYQuebra("CLIENTE: " + _conferencia.NomeCliente, regular);
                }
            }

            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(bold.Size == 8 ? 15 : 10));
        }

        /// <summary>
        /// Always prints the "ITENS CONSUMIDOS" title, then either the empty-state message or one
        /// listing mode.
        /// </summary>
        protected void ImprimirItens(Graphics graphics)
        {
            graphics.DrawString("ITENS CONSUMIDOS", boldEight, Brushes.Black,
                                new RectangleF(0,
                                AddOffsetY(15),
                                pageWidth,
                                boldEight.Height),
                                formartCenter);

            // The empty test needs all three lists (Itens, ItensBebidas, ItensProdutos) to be
            // empty. Each listing mode below reads only its own lists.
            if (!_conferencia.Itens.Any() && !_conferencia.ItensBebidas.Any() && !_conferencia.ItensProdutos.Any())
            {
                graphics.DrawString("NENHUM ITEM CONSUMIDO", regular, Brushes.Black,
                                   new RectangleF(0,
                                   AddOffsetY(25),
                                   pageWidth,
                                   100),
                                   formartCenter);

                // Both y arguments are evaluated left to right: the first moves down 15 and the
                // second adds 0, so both ends share one y and the line is horizontal.
                graphics.DrawLine(Pens.Black,
                                    0,
                                    AddOffsetY(15),
                                    pageWidth,
                                    AddOffsetY(0));

                return;
            }

            // TipoAgrupamento 1 takes priority over AgruparProduto. With neither set, the flat
            // Itens list is printed.
            if (_conferencia.TipoAgrupamento == 1)
            {
                ExibirItensAgrupados(graphics);
            }
            else if (_conferencia.AgruparProduto)
            {
                ListarItensAgrupadosAlimentos(graphics);
                ListarItensAgrupadoBebidas(graphics);
            }
            else
            {
                ListarItens(graphics);
            }
        }

        /// <summary>
        /// Groups Itens by customer name in alphabetical order. For each customer it prints the
        /// name, the right-aligned subtotal sum and a separator, then each of that customer's
        /// items.
        /// </summary>
        protected void ExibirItensAgrupados(Graphics graphics)
        {
            var clientesGroup = _conferencia.Itens.OrderBy(obj => obj.NomeCliente)
                                                  .GroupBy(obj => obj.NomeCliente);

            foreach (var item in clientesGroup.Select(grp => grp.Key))
            {
                // Sums Subtotal over the items with exactly this name. For example, items of 10.00
                // and 5.50 for one customer print 15.50 in currency format. A null key matches
                // null names because == on strings treats two nulls as equal.
                var valorTotalItens = _conferencia.Itens.Where(i => i.NomeCliente == item)
                                                        .ToList()
                                                        .Sum(i => i.Subtotal);

                // Customers with a null or blank name are shown under a placeholder title instead
                // of an empty line.
                var nomeCliente = string.IsNullOrWhiteSpace(item) ? "* Cliente Não Definido *" : item;
                graphics.DrawString(nomeCliente, regular, Brushes.Black, 0, AddOffsetY(15));
                // Offset 0 puts the right-aligned total on the same line as the customer name.
                graphics.DrawString(valorTotalItens.ToString("C2"), boldEight, Brushes.Black,
                                    new RectangleF(0,
                                    AddOffsetY(0),
                                    pageWidth,
                                    100),
                                    formartRight);

                graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
                foreach (var itemCliente in _conferencia.Itens.Where(i => i.NomeCliente == item))
                {
                    EqualizeOffsetToOffsetY();
                    CriarLinhaItem(graphics, itemCliente);
                    EqualizeOffsetYToOffset();
                }

                // Adds 5 units of space on the item counter after each customer's block.
                AddOffset(5);
            }
        }

        /// <summary>
        /// Prints a drink icon and heading 40 units below the current position, then every item in
        /// ItensBebidas. This list is drawn after the food list.
        /// </summary>
        protected void ListarItensAgrupadoBebidas(Graphics graphics)
        {
            graphics.DrawImage(BytesToImage(ImpressaoConferencia.IconeBebida),
                                new Rectangle(10, AddOffsetY(40), 20, 20));

            graphics.DrawString("Bebidas", bold, Brushes.Black, 35, AddOffsetY(0));
            AddOffsetY(10);

            foreach (var item in _conferencia.ItensBebidas)
            {
                EqualizeOffsetToOffsetY();
                CriarLinhaItem(graphics, item);
                EqualizeOffsetYToOffset();
            }
        }

        /// <summary>
        /// Same layout as the drinks list but starts 25 units down. It adds the extra 10 units
        /// under the heading only when bold size is 8.
        /// </summary>
        protected void ListarItensAgrupadosAlimentos(Graphics graphics)
        {
            graphics.DrawImage(BytesToImage(ImpressaoConferencia.IconeAlimento),
                                new Rectangle(10, AddOffsetY(25), 20, 20));

            graphics.DrawString("Alimentos", bold, Brushes.Black, 35, AddOffsetY(0));
            if (bold.Size == 8)
                AddOffsetY(10);

            foreach (var item in _conferencia.ItensProdutos)
            {
                EqualizeOffsetToOffsetY();
                CriarLinhaItem(graphics, item);
                EqualizeOffsetYToOffset();
            }
        }

        /// <summary>
        /// Draws one item on the AddOffset counter: an arrow icon, the wrapped description, an
        /// optional size line, then a row with quantity, "X", unit price and right-aligned total,
        /// followed by details.
        /// </summary>
        protected void CriarLinhaItem(Graphics graphics, Domain.Entities.Impressoes.Itens.ImpressaoItem item)
        {
            // The box height for the description comes from its character count. DefinirGapQuebra
            // then moves the counter down by the matching number of wrapped lines.
            var alturaTexto = DefinirAlturaTexto(item.Descricao, regularItens);

            graphics.DrawImage(BytesToImage(ImpressaoConferencia.IconeSeta), new RectangleF(0, AddOffset(0 + 15), 30, 20));
            graphics.DrawString(item.Descricao, regularItens, Brushes.Black,
                               new RectangleF(bold.Size == 8 ? 30 : 35,
                                              AddOffset(bold.Size == 8 ? 10 : 5),
                                              pageWidth,
                                              alturaTexto));

            DefinirGapQuebra(item.Descricao, regularItens);
            if (item.IsUsaLabelTamanho)
            {
                graphics.DrawString("Tamanho: " + item.TamanhoItem, regularItens, Brushes.Black,
                                        0 + (bold.Size == 8 ? 10 : 5),
                                        AddOffset(0 + 15));
            }

            // Quantity is shown with three decimals. The "X" sits at 25% of the page width and the
            // unit price at 30%, all on this row (offset 0).
            graphics.DrawString(item.Quantidade.ToString("N3"),
                                regularSeven, Brushes.Black,
                                0 + (bold.Size == 8 ? 10 : 5),
                                AddOffset(0 + 15));

            graphics.DrawString("X", regularSeven, Brushes.Black, pageWidth * 0.25f, AddOffset(0));
            graphics.DrawString(item.PrecoUnitario.ToString("C2"), regularSeven, Brushes.Black, pageWidth * 0.30f, AddOffset(0));

            if (!Configuracao.isNaoImprimirValorTotalAcrescimoConferencia)
            {
                // When an addition exists it is shown before the subtotal. For example, Acrescimo
                // 2 and Subtotal 12 print "(+R$2.00)" or "(+R$2,00)" (depending on culture)
                // followed by the currency-formatted 12.
                var porta = item.Acrescimo == decimal.Zero ? string.Empty : $"(+R${item.Acrescimo:N2})";
                var texto = $"{porta} {item.Subtotal:C2}";
                graphics.DrawString(texto, regularSeven, Brushes.Black,
                                    new RectangleF(0,
                                    AddOffset(0),
                                    pageWidth,
                                    regularSeven.Height),
                                    formartRight);
            }
            else
            {
                // Imprimir só o valor total do produto
                var total = item.PrecoUnitario * item.Quantidade + (Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? 0 : item.Acrescimo);
                // Inside this branch the flag is set, so the conditional adds zero and the total
                // is price times quantity. For example, 2.500 × 4.00 prints 10.00.
                graphics.DrawString($"{total:C2}", regularSeven, Brushes.Black,
                                    new RectangleF(0,
                                    AddOffset(0),
                                    pageWidth,
                                    regularSeven.Height),
                                    formartRight);
            }

            ExibirDetalhesItem(graphics, item);
        }

        /// <summary>
        /// Prints complements, observations and additional information under an item. It prints
        /// nothing at all unless isImprimirDescricaoAcrescimoConferencia is set.
        /// </summary>
        protected void ExibirDetalhesItem(Graphics graphics, Domain.Entities.Impressoes.Itens.ImpressaoItem item)
        {
            if (!Configuracao.isImprimirDescricaoAcrescimoConferencia)
                return;

            // COMPLEMENTOS
            if ((item.TiposComplementos?.Any() ?? false) || (item.Observacoes?.Any() ?? false))
            {
                // The outer test also accepts observations, but the COMPLEMENTOS block itself
                // needs at least one complement type. Null lists count as empty.
                if (item.TiposComplementos?.Any() ?? false)
                {
                    graphics.DrawString("COMPLEMENTOS", regular, Brushes.Black,
                                        new RectangleF(15, AddOffset(0 + 15), pageWidth, regular.Height));

                    foreach (var tipoComp in item.TiposComplementos)
                    {
                        graphics.DrawString(tipoComp.NomeTipoComplemento, boldEight, Brushes.Black,
                                            new RectangleF(20, AddOffset(0 + 15), pageWidth, boldEight.Height));

                        foreach (var comp in tipoComp.Complementos)
                        {
                            // Uses the culture's default ToString and looks for a comma. For
                            // example, "2,000" becomes "2" and prints with N0, while "1,5" keeps
                            // its comma and prints as N3 "1,500". The test relies on a comma
                            // decimal separator.
                            var complementoFormatado = !comp.Quantidade.ToString().Replace(",000", string.Empty).Contains(",") ?
                                           comp.Quantidade.ToString("N0") :
                                           comp.Quantidade.ToString("N3");

                            var linhaComplemento = $" {comp.ComplementSymbol} {complementoFormatado} {comp.NomeComplemento}";
                            // The height uses the fixed length thresholds of DefinirAlturaTexto.
                            // No gap call follows, so each complement line advances only the fixed
                            // 15 units.
                            var alturaTexto = DefinirAlturaTexto(linhaComplemento, bold);

                            graphics.DrawString(linhaComplemento, bold, Brushes.Black,
                                                new RectangleF(25, AddOffset(0 + 15), pageWidth, alturaTexto));
                        }
                    }
                }
            }

            // OBSERVAÇÕES
            if ((item.Observacoes?.Count() > 0) || !string.IsNullOrWhiteSpace(item.InformacaoAdicional))
            {
                if (item.Observacoes?.Count() > 0)
                {
                    graphics.DrawString("OBSERVAÇÕES", regular, Brushes.Black,
                                        new RectangleF(15, AddOffset(0 + 15), pageWidth, regular.Height));

                    foreach (var observacao in item.Observacoes)
                    {
                        graphics.DrawString($" {'\u02C3'} {observacao.Observacao}", bold, Brushes.Black,
                                            new RectangleF(20, AddOffset(0 + 15), pageWidth, 100));
                    }
                }

                // Additional information is printed even when there are no observations, with its
                // own heading and a 100-unit-high box.
                if (!string.IsNullOrWhiteSpace(item.InformacaoAdicional))
                {
                    graphics.DrawString("INFORMAÇÕES ADICIONAIS", regular, Brushes.Black,
                                        new RectangleF(15, AddOffset(0 + 15), pageWidth, regular.Height));

                    graphics.DrawString("> " + item.InformacaoAdicional, bold, Brushes.Black,
                                        new RectangleF(20, AddOffset(0 + 10), pageWidth, 100));
                }
            }
        }

        /// <summary>
        /// Flat mode: every item in Itens, in list order, without headings.
        /// </summary>
        protected void ListarItens(Graphics graphics)
        {
            foreach (var item in _conferencia.Itens)
            {
                EqualizeOffsetToOffsetY();
                CriarLinhaItem(graphics, item);
                EqualizeOffsetYToOffset();
            }
        }

        /// <summary>
        /// Maps character count to a box height in font lines, regardless of font: up to 31 is 1
        /// line, 32–59 is 2, 60–89 is 3, and 90 or more is 4. For example, 45 characters give
        /// fonte.Height × 2. A null texto throws.
        /// </summary>
        protected int DefinirAlturaTexto(string texto, Font fonte)
        {
            if (texto.Length > 31 && texto.Length < 60) return fonte.Height * 2;
            if (texto.Length >= 60 && texto.Length < 90) return fonte.Height * 3;
            if (texto.Length >= 90) return fonte.Height * 4;
            return fonte.Height;
        }

        /// <summary>
        /// Moves OffsetY down by 15, 30 or 45 for one, two or three extra wrapped lines, checked in
        /// that order. The first match wins, so at most one step is applied. Fonts not in the
        /// tables get no extra space.
        /// </summary>
        protected void DefinirGapYQuebra(string texto, Font fonte)
        {
            if (HasGap(fonte, texto.Length)) { AddOffsetY(15); return; }
            if (HasDoubleGap(fonte, texto.Length)) { AddOffsetY(30); return; }
            if (HasTripleGap(fonte, texto.Length)) { AddOffsetY(45); return; }

            AddOffsetY(0);
        }

        /// <summary>
        /// Same rule as DefinirGapYQuebra, applied to the item counter through AddOffset. For
        /// example, a regular size-8 text of 120 characters misses HasGap (57–113), hits
        /// HasDoubleGap (114–170) and adds 30.
        /// </summary>
        protected void DefinirGapQuebra(string texto, Font fonte)
        {
            if (HasGap(fonte, texto.Length)) { AddOffset(15); return; }
            if (HasDoubleGap(fonte, texto.Length)) { AddOffset(30); return; }
            if (HasTripleGap(fonte, texto.Length)) { AddOffset(45); return; }

            AddOffset(0);
        }

        /// <summary>
        /// True when the text spans exactly two lines for a known font. Each threshold acts as a
        /// characters-per-line figure, such as 30 for bold 11 or 57 for regular 8. Font.Size is
        /// compared exactly, so sizes like 10 or 8.5 never match.
        /// </summary>
        protected static bool HasGap(Font font, int textSize)
        {
            if (font.Size == 11 && font.Bold && (textSize >= 30 && textSize < 60)) { return true; }
            if (font.Size == 9 && font.Bold && (textSize >= 32 && textSize < 64)) { return true; }
            if (font.Size == 9 && !font.Bold && (textSize >= 40 && textSize < 80)) { return true; }
            if (font.Size == 8 && font.Bold && (textSize >= 46 && textSize < 92)) { return true; }
            if (font.Size == 8 && !font.Bold && (textSize >= 57 && textSize < 114)) { return true; }
            if (font.Size == 7 && !font.Bold && (textSize >= 61 && textSize < 122)) { return true; }
            if (font.Size == 6 && font.Bold && (textSize >= 61 && textSize < 122)) { return true; }

            return false;
        }

        /// <summary>
        /// Two extra lines: lengths from two to three times each font's per-line figure. For bold 9
        /// that is 64–95 characters.
        /// </summary>
        protected static bool HasDoubleGap(Font font, int textSize)
        {
            if (font.Size == 11 && font.Bold && (textSize >= 60 && textSize < 90)) { return true; }
            if (font.Size == 9 && font.Bold && (textSize >= 64 && textSize < 96)) { return true; }
            if (font.Size == 9 && !font.Bold && (textSize >= 80 && textSize < 120)) { return true; }
            if (font.Size == 8 && font.Bold && (textSize >= 92 && textSize < 138)) { return true; }
            if (font.Size == 8 && !font.Bold && (textSize >= 114 && textSize < 171)) { return true; }
            if (font.Size == 7 && !font.Bold && (textSize >= 122 && textSize < 183)) { return true; }
            if (font.Size == 6 && font.Bold && (textSize >= 122 && textSize < 183)) { return true; }

            return false;
        }

        /// <summary>
        /// Three extra lines for anything at or beyond three times the per-line figure. Longer
        /// texts get no more than this, so the spacing stays at 45.
        /// </summary>
        protected static bool HasTripleGap(Font font, int textSize)
        {
            if (font.Size == 11 && font.Bold && textSize >= 90) { return true; }
            if (font.Size == 9 && font.Bold && textSize >= 96) { return true; }
            if (font.Size == 9 && !font.Bold && textSize >= 120) { return true; }
            if (font.Size == 8 && font.Bold && textSize >= 138) { return true; }
            if (font.Size == 8 && !font.Bold && textSize >= 171) { return true; }
            if (font.Size == 7 && !font.Bold && textSize >= 183) { return true; }
            if (font.Size == 6 && font.Bold && textSize >= 183) { return true; }

            return false;
        }
    }
}
