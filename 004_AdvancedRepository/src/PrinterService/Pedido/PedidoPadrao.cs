/*
 * Draws one order ticket onto a GDI+ Graphics surface using fonts, formats and a vertical offset
 * inherited from ImpressaoBase. The constructor fixes a 279-unit page width and builds the dashed
 * separator. ImprimirPedido then draws the header, the client and delivery data, and each item
 * with its size, quantity, subtotal, technical sheet, complements, observations and additional
 * information. Each y coordinate comes from AddOffsetY, so the drawing order fixes the vertical
 * layout. The helpers at the end estimate a text block's height and the extra vertical gap that
 * wrapped text needs, based on text length, font size and weight.
 */
using Advanced.Domain.Entities.Impressoes;
using System.Drawing;
using System.Drawing.Text;
using static Advanced.Domain.Entities.Parametros;

namespace Advanced.Repository.PrinterService.Pedido;

public class PedidoPadrao : ImpressaoBase
{
    private readonly ImpressaoPedido _impressaoPedido;
    private readonly bool _isDelivery;

    /// <summary>
    /// Falls back to "Arial" when the printer has no font set, and passes the printer's print model
    /// to the base as an int.
    /// </summary>
    public PedidoPadrao(ImpressaoPedido impressaoPedido, float width, bool isDelivery,
        Domain.Entities.Cadastros.Impressora impressora) : base(
        false, string.IsNullOrWhiteSpace(impressora.Fonte) ? "Arial" : impressora.Fonte,
        (int)impressora.ModeloImpressao)
    {
        // Replaces any width passed in: the width argument is not used, and both the layout
        // rectangles and the separator length depend on this value.
        pageWidth = 279;
        // The separator has one dash per width unit (279 dashes) and is reused for every divider
        // line.
        line = new string('-', (int)pageWidth);
        _impressaoPedido = impressaoPedido;
        _isDelivery = isDelivery;
    }

    public void ImprimirPedido(Graphics graphics)
    {
        var index = 0;

        // The printer name is centred in a rectangle one regularSeven line high at the top of the
        // page.
        graphics.DrawString(_impressaoPedido.NomeImpressora, regularSeven, Brushes.Black,
            new RectangleF(0, 0, pageWidth, regularSeven.Height), formartCenter);

        graphics.DrawString(line, regular, Brushes.Black, 0, 10);
        // The label moves down 13 for an 8-point bold font and 10 for any other size.
        graphics.DrawString(_impressaoPedido.Label, bold, Brushes.Black, 0,
            AddOffsetY(bold.Size == 8 ? 13 : 10));

        // For most bold sizes the timestamp uses AddOffsetY(0), so it shares the label's line and
        // is right-aligned; at size 14 it drops 15 units to its own line and is left-aligned.
        if (bold.Size != 14)
        {
            graphics.DrawString(_impressaoPedido.DataHoraImpressao.ToString("dd/MM/yyyy HH:mm:ss"), bold, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, bold.Height), formartRight);
        }
        else
        {
            graphics.DrawString(_impressaoPedido.DataHoraImpressao.ToString("dd/MM/yyyy HH:mm:ss"), bold, Brushes.Black,
                new RectangleF(0, AddOffsetY(15), pageWidth, bold.Height)); 
        }
        

        // The deleting user is shown only for cancellation tickets that have a non-blank name.
        if (_impressaoPedido.IsExclusao && !string.IsNullOrWhiteSpace(_impressaoPedido.UsuarioExclusao))
        {
            graphics.DrawString("Atendente: " + _impressaoPedido.UsuarioExclusao, regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(15), pageWidth, 100));
        }

        if (!string.IsNullOrWhiteSpace(_impressaoPedido.NomeUsuario))
        {
            graphics.DrawString("Atendente: " + _impressaoPedido.NomeUsuario, bold, Brushes.Black, 0,            
                AddOffsetY(15));
        }

        if (!string.IsNullOrWhiteSpace(_impressaoPedido.NomeCliente))
        {
            // The rectangle height is estimated from the name alone with the bold font, while the
            // text is drawn with the regular font and a "CLIENTE: " prefix.
            var heightPerToTexto = DefinirAlturaTexto(_impressaoPedido.NomeCliente, bold);

            graphics.DrawString("CLIENTE: " + _impressaoPedido.NomeCliente, regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(bold.Size == 8 ? 15 : 15), pageWidth, heightPerToTexto));

            DefinirGapYQuebra("CLIENTE: " + _impressaoPedido.NomeCliente, regular);
        }

        if (_isDelivery)
        {
            // The delivery time needs three things: a delivery order, a non-null DataHoraEntrega,
            // and the isUtilizarAbatimentoDelivery setting switched on.
            if (_impressaoPedido.DataHoraEntrega != null && Configuracao.isUtilizarAbatimentoDelivery)
            {
                graphics.DrawString($"DATA HORA DE ENTREGA: {_impressaoPedido.DataHoraEntrega:dd/MM/yyyy HH:mm:ss}",regular, Brushes.Black,new RectangleF(0, AddOffsetY(25), pageWidth, 100));
                
            }
            
        }

        graphics.DrawString(line, regular, Brushes.Black, 0,
            AddOffsetY(bold.Size == 8 ? 13 : 10));

        // The section heading shows whether the ticket cancels items or lists them.
        if (_impressaoPedido.IsExclusao)
        {
            graphics.DrawString("( CANCELAMENTO DE ITENS )", ticket13b, Brushes.Black,
                new RectangleF(0, AddOffsetY(15), pageWidth, 100), formartCenter);
        }
        else
        {
            graphics.DrawString("ITENS", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 100),
                formartCenter);
        }

        // The index counts items so that the last item can skip the trailing separator.
        foreach (var item in _impressaoPedido.Itens)
        {
            // A client name per item is printed only when the order itself has no client name.
            if (!string.IsNullOrWhiteSpace(item.NomeCliente) && string.IsNullOrWhiteSpace(_impressaoPedido.NomeCliente))
            {
                var smallText = DefinirAlturaTexto(item.NomeCliente, bold);

                graphics.DrawString("CLIENTE: " + item.NomeCliente, regular, Brushes.Black,
                    new RectangleF(0, AddOffsetY(15), pageWidth, smallText));

                DefinirGapYQuebra(item.NomeCliente, regular);
            }

            // Split descriptions are drawn one fraction per line. For "1/2 Calabresa 1/2
            // Mussarela", Split gives "", "2 Calabresa " and "2 Mussarela ". The empty part is
            // skipped, and each other part gets its "1/" prefix back.
            if (item.Descricao?.Contains("1/") ?? false)
            {
                var descriptions = item.Descricao?.Split("1/");
                
                var descr = string.Empty;
                foreach (var i in descriptions ?? Array.Empty<string>())
                {
                    if (string.IsNullOrEmpty(i.Trim())) continue;
                    
                    descr = "1/" + i;
                    var smallText =  DefinirAlturaTexto(descr, bold);
                    
                    graphics.DrawString(descr, bold, Brushes.Black,
                        new RectangleF(0, AddOffsetY(15), pageWidth * 1.05f, smallText));
                    
                    DefinirGapYQuebra(descr, bold);
                }
            }
            else
            {
                var smallText = DefinirAlturaTexto(item.Descricao ?? string.Empty, bold);

                graphics.DrawString(item.Descricao ?? string.Empty, bold, Brushes.Black,
                    new RectangleF(0, AddOffsetY(15), pageWidth * 1.05f, smallText));

                DefinirGapYQuebra(item.Descricao ?? string.Empty, bold);
            }

            if (!string.IsNullOrEmpty(item.TamanhoItem) && item.IsUsaLabelTamanho)
            {
                graphics.DrawString("TAMANHO: " + item.TamanhoItem, bold, Brushes.Black,
                    new RectangleF(15, AddOffsetY(15), pageWidth, bold.Height));
            }

            // Descriptions longer than 60 characters get another 10 units before the quantity
            // line, on top of the wrap gap.
            if (item.Descricao?.Length > 60)
                AddOffsetY(10);

            // The default ToString output is read as comma-decimal text. "2,000" becomes "2" and
            // is shown with N0. "1,500" still has a comma after the replace and is shown with N3.
            var quantidade = !item.Quantidade.ToString().Replace(",000", string.Empty).Contains(",")
                ? item.Quantidade.ToString("N0")
                : item.Quantidade.ToString("N3");

            graphics.DrawString("QTD: " + quantidade, bold, Brushes.Black,
                new RectangleF(15, AddOffsetY(15), pageWidth, bold.Height));

            if (Configuracao.isExibirSubTotalPedido)
            {
                // The label and the value share one line: the value uses AddOffsetY(0) and starts
                // at x 210, after the label at x 100.
                graphics.DrawString("SubTotal: ", boldEight, Brushes.Black, 100, AddOffsetY(15));
                graphics.DrawString($"{item.Subtotal:C2}", bold, Brushes.Black, 210, AddOffsetY(0));
            }

            if (item.ImprimirInsumos)
            {
                // The technical sheet is fetched once per item that asks for it, keyed by product
                // code and size, while the ticket is being drawn.
                var insumos =
                    Cadastros.MercadoriasDAO.ListarFichaTecnicaPorMercadoria(item.CodigoMercadoria,
                        item.TamanhoItem);
                
                if (insumos.Count > 0)
                {
                    AddOffset(15);
                    graphics.DrawString("FICHA TÉCNICA", bold, Brushes.Black,
                        new RectangleF(0, AddOffsetY(15), pageWidth, 100), formartCenter);

                    graphics.DrawString(line, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 100));

                    foreach (var insumo in insumos)
                    {
                        var nomeUnidade = string.Empty;
                        if (!string.IsNullOrWhiteSpace(insumo.Unidade.NomeUnidade))
                            nomeUnidade = " " + insumo.Unidade.NomeUnidade;

                        // NomeMercadoria is read through a cast to MercadoriaMin.
                        var nomeMercadoria = ((Domain.Entities.Cadastros.MercadoriaMin)insumo).NomeMercadoria;
                        
                        // A size registered for the ingredient is added in parentheses after its
                        // name.
                        if (!string.IsNullOrWhiteSpace(insumo.RegistroTamanhoInsumo))
                            nomeMercadoria = nomeMercadoria + " (" +insumo.RegistroTamanhoInsumo + ")";

                        graphics.DrawString($"{insumo.Quantidade}{nomeUnidade} {nomeMercadoria};", regular,
                            Brushes.Black,
                            new RectangleF(0, AddOffsetY(15), pageWidth, 100));
                    }
                }
            }


            // Entered when there are complements or observations, but only complements are drawn
            // here; observations are handled in the next block.
            if (!(item.TiposComplementos == null || !item.TiposComplementos.Any()) ||
                !(item.Observacoes == null || !item.Observacoes.Any()))
            {
                if (item.TiposComplementos != null && item.TiposComplementos.Any())
                {
                    graphics.DrawString("COMPLEMENTOS", regular, Brushes.Black,
                        new RectangleF(15, AddOffsetY(15), pageWidth, regular.Height));

                    foreach (var itemComplemento in item.TiposComplementos)
                    {
                        graphics.DrawString(itemComplemento.NomeTipoComplemento, boldEight, Brushes.Black,
                            new RectangleF(20, AddOffsetY(15), pageWidth, boldEight.Height));

                        foreach (var complemento in itemComplemento.Complementos)
                        {
                            // Applies the same comma rule as the item quantity: whole values use
                            // N0, fractional ones use N3.
                            var quantidadeComplement = !complemento.Quantidade.ToString().Replace(",000", string.Empty)
                                .Contains(",")
                                ? complemento.Quantidade.ToString("N0")
                                : complemento.Quantidade.ToString("N3");

                            // Each complement is indented to x 25, under its type name at x 20.
                            var str = $" {complemento.ComplementSymbol} {quantidadeComplement} {complemento.NomeComplemento}";
                            var heightPerToTexto = DefinirAlturaTexto(str, bold);

                            graphics.DrawString(str, bold, Brushes.Black,
                                new RectangleF(25, AddOffsetY(15), pageWidth,
                                    heightPerToTexto));
                        }
                    }
                }
            }


            if ((item.Observacoes != null && item.Observacoes.Count() > 0) ||
                !string.IsNullOrWhiteSpace(item.InformacaoAdicional))
            {
                if (item.Observacoes != null && item.Observacoes.Count() > 0)
                {
                    graphics.DrawString("OBSERVAÇÕES", regular, Brushes.Black,
                        new RectangleF(15, AddOffsetY(15), pageWidth, regular.Height));

                    foreach (var itemObs in item.Observacoes)
                    {
                        const char seta = '˃';

                        graphics.DrawString($" {seta} {itemObs.Observacao}", bold, Brushes.Black,
                            new RectangleF(20, AddOffsetY(15), pageWidth, 100));
                    }
                }

                if (!string.IsNullOrWhiteSpace(item.InformacaoAdicional))
                {
                    graphics.DrawString("INFORMAÇÕES ADICIONAIS", regular, Brushes.Black,
                        new RectangleF(15, AddOffsetY(15), pageWidth, regular.Height));
                    graphics.DrawString("> " + item.InformacaoAdicional, bold, Brushes.Black,
                        new RectangleF(20, AddOffsetY(15), pageWidth, 100));

                    // Leaves an extra 15 units after the additional-information text.
                    AddOffsetY(15);
                }
            }

            // Count() runs on every pass. The separator is drawn only between items, so none
            // follows the last one.
            if (index < _impressaoPedido.Itens.Count() - 1)
            {
                graphics.DrawString(line, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth,
                    regular.Height));
                AddOffsetY(10);
            }

            index++;
        }
    }

    #region Regras para criacao de gap entre as linhas, imita caixa de texto

    /// <summary>
    /// The heights are multiples of the font's line height. With Height 15, a 40-character text
    /// gets 45 and a 70-character text gets 60. Texts of 31 characters or fewer, including exactly
    /// 31, get one line.
    /// </summary>
    private int DefinirAlturaTexto(string texto, Font fonte)
    {
        return texto.Length switch
        {
            > 31 and < 60 => fonte.Height * 3,
            >= 60 and < 90 => fonte.Height * 4,
            >= 90 => (int)(fonte.Height * 4.5),
            _ => fonte.Height
        };
    }

    /// <summary>
    /// The checks run in order (single, then double, then triple gap), and the first match adds 15,
    /// 30 or 45. Fonts whose size and weight appear in none of the lists get 0. Example: bold
    /// 9-point text of 70 characters misses the 32–63 single range and matches the 64–95 double
    /// range, so 30 is added.
    /// </summary>
    protected void DefinirGapYQuebra(string texto, Font fonte)
    {
        if (HasGap(fonte, texto.Length))
            AddOffsetY(15);
        else if (HasDoubleGap(fonte, texto.Length))
            AddOffsetY(30);
        else if (HasTripleGap(fonte, texto.Length))
            AddOffsetY(45);
        else
            AddOffsetY(0);
    }
    
    /// <summary>
    /// Each font's range starts at roughly one line's worth of characters and ends before twice
    /// that number. For example, bold 11-point text gets one gap for lengths 30 to 59.
    /// </summary>
    protected static bool HasGap(Font font, int textSize)
    {
        return (font.Size == 11 && font.Bold && textSize >= 30 && textSize < 60) ||
               (font.Size == 9 && font.Bold && textSize >= 32 && textSize < 64) ||
               (font.Size == 9 && !font.Bold && textSize >= 36 && textSize < 72) ||
               (font.Size == 8 && font.Bold && textSize >= 46 && textSize < 92) ||
               (font.Size == 8 && !font.Bold && textSize >= 57 && textSize < 114) ||
               (font.Size == 7 && !font.Bold && textSize >= 49 && textSize < 98) ||
               (font.Size == 6 && font.Bold && textSize >= 61 && textSize < 122);
    }
    
    /// <summary>
    /// Each font's range runs from twice to three times the one-line character count, such as 60 to
    /// 89 for bold 11-point text.
    /// </summary>
    protected static bool HasDoubleGap(Font font, int textSize)
    {
        return (font.Size == 11 && font.Bold && textSize >= 60 && textSize < 90) ||
               (font.Size == 9 && font.Bold && textSize >= 64 && textSize < 96) ||
               (font.Size == 9 && !font.Bold && textSize >= 72 && textSize < 108) ||
               (font.Size == 8 && font.Bold && textSize >= 92 && textSize < 138) ||
               (font.Size == 8 && !font.Bold && textSize >= 114 && textSize < 171) ||
               (font.Size == 7 && !font.Bold && textSize >= 98 && textSize < 147) ||
               (font.Size == 6 && font.Bold && textSize >= 122 && textSize < 183);
    }
    
    /// <summary>
    /// Any length at or above the upper bound of the double range gets the largest gap, however
    /// long the text is.
    /// </summary>
    protected static bool HasTripleGap(Font font, int textSize)
    {
        return (font.Size == 11 && font.Bold && textSize >= 90) ||
               (font.Size == 9 && font.Bold && textSize > 96) ||
               (font.Size == 9 && !font.Bold && textSize >= 108) ||
               (font.Size == 8 && font.Bold && textSize >= 138) ||
               (font.Size == 8 && !font.Bold && textSize >= 171) ||
               (font.Size == 7 && !font.Bold && textSize >= 147) || 
               (font.Size == 6 && font.Bold && textSize >= 183);
    }


    #endregion
}
