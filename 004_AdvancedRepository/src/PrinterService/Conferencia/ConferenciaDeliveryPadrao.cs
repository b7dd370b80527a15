/*
 * Renders a delivery check ticket on a GDI+ Graphics surface, using the fonts, string formats,
 * separator and vertical cursor inherited from ConferenciaPadrao. ImprimirConferencia draws the
 * header and items through base methods and adds a customer block between them, then payments,
 * totals and footer. Each step moves the shared Y cursor, so the call order is the page order. The
 * customer block sizes its wrapping fields and stops early for in-store pickup, which skips phone,
 * address and delivery time. Totals add a delivery fee but carry no abatimentos, service fee or
 * couvert.
 */
using System;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Impressoes.Conferencia;
using System.Drawing;
using System.Linq;
using static Advanced.Domain.Entities.Parametros;
using Parametros = Advanced.Domain.Entities.Parametros;

namespace Advanced.Repository.PrinterService.Conferencia;

public class ConferenciaDeliveryPadrao : ConferenciaPadrao
{
    private readonly ConferenciaDelivery _conferencia;

    /// <summary>
    /// The base receives pageWidth &lt; 200 as a flag, so a width below 200 selects its narrow
    /// layout.
    /// </summary>
    public ConferenciaDeliveryPadrao(ConferenciaDelivery conferencia, float pageWidth,
        Impressora impressora)
        : base(conferencia, (pageWidth < 200), impressora)
    {
        this._conferencia = conferencia;
        // The pageWidth field is fixed at 279 for all boxes below, while the separator length
        // comes from the constructor parameter, which shadows the field: a width of 180 yields 180
        // dashes.
        this.pageWidth = 279;
        line = new string('-', (int)pageWidth);
    }

    /// <summary>
    /// Each call advances the shared cursor, so reordering the calls reorders the printed blocks;
    /// ImprimirCabecalho and ImprimirItens come from the base class.
    /// </summary>
    public void ImprimirConferencia(Graphics graphics)
    {
        ImprimirCabecalho(graphics);
        ImprimirInfoCliente(graphics);
        ImprimirItens(graphics);
        ImprimirPagamentos(graphics);
        ImprimirTotal(graphics);
        ImprimirRodape(graphics);
    }

    private void ImprimirInfoCliente(Graphics graphics)
    {
        AddOffsetY(10);
        graphics.DrawString("DADOS DO CLIENTE", bold, Brushes.Black,
            new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
        graphics.DrawString("Nome: ", regular, Brushes.Black,
            new RectangleF(0, AddOffsetY(25), pageWidth,
                regular.Height));

        // DefinirAlturaTexto measures the label plus the name in bold, and the result becomes the
        // height of the name box so that a long name can wrap within 90% of the page width.
        int alturaNome = DefinirAlturaTexto("Nome: " + _conferencia.NomeCliente, bold);
        // The X start of 32 for a size-8 bold font, or 42 otherwise, places the name after the
        // regular "Nome: " label, on the same row through the zero step.
        graphics.DrawString(_conferencia.NomeCliente, bold, Brushes.Black,
            new RectangleF(bold.Size == 8 ? 32 : 42, AddOffsetY(0), pageWidth * 0.9f,
                alturaNome));
        // DefinirGapYQuebra is called with the same text and font as the height measurement, so
        // any extra space it adds corresponds to the wrapped name.
        DefinirGapYQuebra(("Nome: " + _conferencia.NomeCliente),
            bold);

        // Pickup tickets end the customer block here. The separator that normally closes the block
        // is drawn before returning, and the spacing above the pickup notice is 25 for a size-8
        // bold font and 15 otherwise.
        if (_conferencia.IsRetiradaEstabelecimento)
        {
            graphics.DrawString("RETIRADA NO ESTABELECIMENTO", bold, Brushes.Black, 0,
                AddOffsetY(bold.Size == 8 ? 25 : 15));
            graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));
            return;
        }

        if (!string.IsNullOrWhiteSpace(_conferencia.Celular))
        {
            graphics.DrawString("Celular:", regular, Brushes.Black, 0, AddOffsetY(15));
            // The number is drawn at a point rather than in a box, so it does not wrap; 35 or 46
            // is the X position past the label, depending on the bold size.
            graphics.DrawString($"{_conferencia.Celular}", bold, Brushes.Black,
                 bold.Size == 8 ? 35 : 46, AddOffsetY(0));
        }

        int alturaLogradouro;
        if (!string.IsNullOrWhiteSpace(_conferencia.Logradouro))
        {
            // The street's height is measured on the value alone, and that height sets the box it
            // wraps in before DefinirGapYQuebra adjusts the cursor.
            alturaLogradouro = DefinirAlturaTexto(_conferencia.Logradouro, bold);
            graphics.DrawString("Rua:", regular, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString($"{_conferencia.Logradouro}", bold, Brushes.Black,
                new RectangleF(bold.Size == 8 ? 27 : 32, AddOffsetY(0), pageWidth * 0.9f,
                    alturaLogradouro));
            DefinirGapYQuebra(_conferencia.Logradouro, bold);
        }

        if (!string.IsNullOrWhiteSpace(_conferencia.Bairro))
        {
            graphics.DrawString($"Bairro:", regular, Brushes.Black, 0, AddOffsetY(15));
            // The district gets a fixed 100-high box and no DefinirGapYQuebra call, so the cursor
            // moves only by the next field's own step.
            graphics.DrawString($"{_conferencia.Bairro}", bold, Brushes.Black,
                new RectangleF(bold.Size == 8 ? 31 : 40, AddOffsetY(0), pageWidth, 100));
        }

        int alturaComplemento;
        if (!string.IsNullOrWhiteSpace(_conferencia.Complemento))
        {
            // With the larger bold font the value starts at 91 instead of 70, and the box narrows
            // to 75% of the page width instead of 90%.
            alturaComplemento = DefinirAlturaTexto("Nome: " + _conferencia.Complemento, bold);
            graphics.DrawString($"Complemento:", regular, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString($"{_conferencia.Complemento}", bold, Brushes.Black,
                new RectangleF(bold.Size == 8 ? 70 : 91, AddOffsetY(0),
                    pageWidth * (bold.Size == 8 ? 0.9f : 0.75f),
                    alturaComplemento));
            DefinirGapYQuebra("Complemento: " + _conferencia.Complemento, bold);
        }

        // Both a null value and DateTime.MinValue count as having no delivery time; when one is
        // set, the value goes on its own line below the label.
        if (_conferencia.DataHoraEntrega != null && _conferencia.DataHoraEntrega > DateTime.MinValue)
        {
            graphics.DrawString($"DATA HORA DE ENTREGA:", regular, Brushes.Black,
                0, AddOffsetY(15));
            graphics.DrawString($"{_conferencia.DataHoraEntrega:dd/MM/yyyy HH:mm:ss}", bold,
                Brushes.Black, 0, AddOffsetY(15));
        }

        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));
    }

    private void ImprimirPagamentos(Graphics graphics)
    {
        // Comparing with true turns a null list into false, so no payment header prints without
        // payments.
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
                graphics.DrawString(pagamento.FormaPagamento, bold, Brushes.Black, 0, AddOffsetY(15));
                // Amounts use "N2" with no symbol because the column header already names the
                // currency; the zero step keeps each value on its form's row.
                graphics.DrawString(pagamento.Valor.ToString("N2"), regular, Brushes.Black,
                    new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height),
                    formartRight);
            }

            AddOffsetY(10);
        }
    }

    private void ImprimirTotal(Graphics graphics)
    {
        // Unlike the comanda ticket, the gap before the first separator here is always 10,
        // whatever the bold font size.
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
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

        // The delivery fee uses the "N" format, whose decimal count comes from the current
        // culture, while most other amounts fix two decimals with "N2".
        if (_conferencia.TaxaEntrega > 0)
        {
            graphics.DrawString("Taxa de Entrega", regular, Brushes.Black, 5, AddOffsetY(15));
            graphics.DrawString($"+ R$ {_conferencia.TaxaEntrega:N}", regular, Brushes.Black,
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
        // "C2" takes the currency symbol from the current culture, and the consolastotal font's
        // height sizes the right-aligned box.
        graphics.DrawString(_conferencia.Total.ToString("C2"), consolastotal, Brushes.Black,
            new RectangleF(0, AddOffsetY(0), pageWidth, consolastotal.Height), formartRight);
        
        // The note under the total shares the ValorTroco > 0 condition with the "Valor Troco" line
        // above, so the two lines always appear together.
        if (_conferencia.ValorTroco > 0)
        {
            graphics.DrawString("(NÃO PRECISA DE TROCO)", boldEight, Brushes.Black, 5, AddOffsetY(15));
        }
    }


    private void ImprimirRodape(Graphics graphics)
    {
        graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));

        // Configuracao comes through the static import of Parametros; a blank footer text is
        // skipped, while the company name and contact are always printed.
        if (!string.IsNullOrWhiteSpace(Configuracao.RodapeImpressaoConferencia))
        {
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
