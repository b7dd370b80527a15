/*
 * Renders a comanda check ticket onto a GDI+ Graphics surface. It builds on ConferenciaPadrao,
 * which supplies the fonts, string formats, separator field and vertical cursor helpers.
 * ImprimirConferencia is the entry point: it draws the header and items through inherited methods,
 * then abatimentos, payments, totals and footer, in that order. Every drawing step takes its Y
 * coordinate from AddOffsetY or AddOffset, so all sections share one moving cursor and the call
 * order is the top-to-bottom order on paper. Optional blocks appear only when their data is
 * present or positive.
 */
using System;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Impressoes.Conferencia;
using System.Drawing;
using System.Linq;
using static Advanced.Domain.Entities.Parametros;
using Parametros = Advanced.Domain.Entities.Parametros;

namespace Advanced.Repository.PrinterService.Conferencia;

internal class ConferenciaComandaPadrao : ConferenciaPadrao
{
    private readonly ConferenciaComanda _conferencia;

    /// <summary>
    /// The base receives pageWidth &lt; 200 as a flag, so a width below 200 selects its narrow
    /// layout.
    /// </summary>
    public ConferenciaComandaPadrao(ConferenciaComanda conferencia, float pageWidth,
        Impressora impressora)
        : base(conferencia, (pageWidth < 200), impressora)
    {
        this._conferencia = conferencia;
        // The pageWidth field is fixed at 279 for every rectangle drawn below, but the dashed
        // separator is built from the constructor parameter, which shadows the field: a width of
        // 180 gives a line of 180 dashes.
        this.pageWidth = 279;
        line = new string('-', (int)pageWidth);
    }

    /// <summary>
    /// Each call advances the shared cursor, so swapping two calls swaps their blocks on the page;
    /// ImprimirCabecalho and ImprimirItens come from the base class.
    /// </summary>
    public void ImprimirConferencia(Graphics graphics)
    {
        ImprimirCabecalho(graphics);
        ImprimirItens(graphics);
        ImprimirAbatimentos(graphics);
        ImprimirPagamentos(graphics);
        ImprimirTotal(graphics);
        ImprimirRodape(graphics);
    }

    private void ImprimirAbatimentos(Graphics graphics)
    {
        // When Abatimentos is null the lifted comparison is false, so no block is printed; a list
        // whose values sum to 0 or less prints nothing either.
        if (_conferencia.Abatimentos?.Sum(a => a.Valor) > 0)
        {
            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
            graphics.DrawString("ABATIMENTOS", boldEight, Brushes.Black,
                new RectangleF(0, AddOffsetY(10), pageWidth, boldEight.Height), formartCenter);

            foreach (var abatimento in _conferencia.Abatimentos!)
            {
                // Each row is laid out with AddOffset rather than AddOffsetY, and the two Equalize
                // calls around the row move the position between that offset and the main cursor
                // used by the rest of the ticket.
                EqualizeOffsetToOffsetY();

                var nomePagador = string.IsNullOrWhiteSpace(abatimento.NomePagador)
                    ? " "
                    : abatimento.NomePagador;

                graphics.DrawString(nomePagador, bold, Brushes.Black, 5, AddOffset(15));
                graphics.DrawString(abatimento.FormaPagamento, regularItens, Brushes.Black, 5,
                    AddOffset(15));
                // AddOffset(0) keeps the value on the payment-form line, right-aligned across the
                // full width; "C2" takes the currency symbol from the current culture.
                graphics.DrawString(abatimento.Valor.ToString("C2"), regularItens, Brushes.Black,
                    new RectangleF(0, AddOffset(0), pageWidth, regularItens.Height), formartRight);

                EqualizeOffsetYToOffset();
            }
        }
    }

    private void ImprimirPagamentos(Graphics graphics)
    {
        // Comparing with true turns a null list into false, so the payment header is printed only
        // when at least one payment exists.
        if (_conferencia.Pagamentos?.Any() == true)
        {
            AddOffsetY(10);
            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));
            graphics.DrawString("Forma de Pagamento", boldEight, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString("Valor Pago (R$)", boldEight, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height),
                formartRight);

            AddOffsetY(15);
            foreach (var pagamento in _conferencia!.Pagamentos!)
            {
                // Amounts use "N2" with no symbol because the column header already names the
                // currency; the zero step in AddOffsetY keeps each value on its form's row.
                graphics.DrawString(pagamento.FormaPagamento, bold, Brushes.Black, 0, AddOffsetY(15));
                graphics.DrawString(pagamento.Valor.ToString("N2"), regular, Brushes.Black,
                    new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height),
                    formartRight);
            }

            AddOffsetY(10);
        }
    }

    private void ImprimirTotal(Graphics graphics)
    {
        // The gap above the first separator depends on the inherited bold font: 15 when its size
        // is 8, otherwise 10.
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(bold.Size == 8 ? 15 : 10));
        graphics.DrawString("Valor dos Itens", regular, Brushes.Black, 5, AddOffsetY(15));
        graphics.DrawString($"R$ {_conferencia.Subtotal:N2}", regular, Brushes.Black,
            new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);

        if (_conferencia.Desconto > 0)
        {
            graphics.DrawString("Desconto", regular, Brushes.Black, 5, AddOffsetY(25));
            graphics.DrawString(
                $"- R$ {_conferencia.Desconto:N2}", regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, bold.Height), formartRight);
        }

        // This check uses Any, not the sum, so a non-empty list of zero values still prints here
        // even though ImprimirAbatimentos skipped it.
        if (_conferencia.Abatimentos?.Any() == true)
        {
            var totalAbatido = _conferencia.Abatimentos!.Sum(a => a.Valor);
            // For example, Total 100 with abatimentos of 40 and 60 sums to 100 and reads "Total
            // Recebido", while a single 40 reads "Total Abatido"; the "N" format takes its decimal
            // count from the current culture.
            var descricao = totalAbatido != _conferencia.Total ? "Total Abatido" : "Total Recebido";

            graphics.DrawString(descricao, regular, Brushes.Black, 5, AddOffsetY(15));
            graphics.DrawString($"- {totalAbatido:N}", regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
        }

        // The optional marker is computed even when no service fee is printed; it only appears as
        // part of the fee's label.
        var taxaOpcional = _conferencia.IsTaxaOpcional ? " (OPCIONAL)" : string.Empty;
        var taxaServico = "Taxa de Serviços" + taxaOpcional;

        if (_conferencia.TaxaServico > 0)
        {
            graphics.DrawString(taxaServico, regular, Brushes.Black, 5, AddOffsetY(15));
            graphics.DrawString($"+ R$ {_conferencia.TaxaServico:N2}", regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
        }

        if (_conferencia.CouvertArtistico > 0)
        {
            graphics.DrawString("Couvert Artístico", regular, Brushes.Black, 5, AddOffsetY(15));
            graphics.DrawString($"+ {_conferencia.CouvertArtistico:N2}", regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
        }

        if (!string.IsNullOrWhiteSpace(_conferencia.FormaPagamento))
        {
            graphics.DrawString("Forma Pag.:", regular, Brushes.Black, 5, AddOffsetY(15));
            graphics.DrawString(_conferencia.FormaPagamento.ToUpper(), bold, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, bold.Height), formartRight);
        }

        if (!string.IsNullOrWhiteSpace(_conferencia.Operadora))
        {
            graphics.DrawString("Operadora:", regular, Brushes.Black, 5, AddOffsetY(15));
            graphics.DrawString(_conferencia.Operadora.ToUpper(), regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
        }

        if (_conferencia.ValorTroco > 0)
        {
            graphics.DrawString("Valor Troco", regular, Brushes.Black, 5, AddOffsetY(15));
            graphics.DrawString($"+ R$ {_conferencia.ValorTroco:N2}", regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
        }

        graphics.DrawString("TOTAL A PAGAR", bold, Brushes.Black, 0, AddOffsetY(15));
        // The total is drawn in the consolastotal font, and that font's height sizes the
        // right-aligned box.
        graphics.DrawString(_conferencia.Total.ToString("C2"), consolastotal, Brushes.Black,
            new RectangleF(0, AddOffsetY(0), pageWidth, consolastotal.Height), formartRight);

        if (_conferencia.ValorTroco > 0)
        {
            graphics.DrawString("(NÃO PRECISA DE TROCO)", boldEight, Brushes.Black, 5, AddOffsetY(15));
        }
    }


    private void ImprimirRodape(Graphics graphics)
    {
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));

        // Configuracao comes through the static import of Parametros. A null, empty or whitespace
        // footer text is skipped, while the company name and contact below are always printed.
        if (!string.IsNullOrWhiteSpace(Configuracao.RodapeImpressaoConferencia))
        {
            // The 120-high box lets long text wrap while staying centred, though the cursor still
            // advances a fixed 15 for each call.
            graphics.DrawString($"{Configuracao.RodapeImpressaoConferencia}", regular, Brushes.Black,
                new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
        }

        graphics.DrawString(Parametros.EMPRESA_IMPRESSAO, regular, Brushes.Black,
            new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
        graphics.DrawString(Parametros.CONTATO_IMPRESSAO, regular, Brushes.Black,
            new RectangleF(0, AddOffsetY(15), pageWidth, 120),
            formartCenter);

        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));
        // Drawing an empty string only advances the cursor by 15, leaving blank space after the
        // closing separator.
        graphics.DrawString("", regular, Brushes.Black, 0, AddOffsetY(15));
    }
}
