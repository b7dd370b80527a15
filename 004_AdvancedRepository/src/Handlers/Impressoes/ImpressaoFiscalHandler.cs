/*
 * Declares a handler built from a fiscal note, its item and payment lists, a QR code string and
 * two boolean flags; it keeps no state.
 */
using Advanced.Functions;
using System.Collections.Generic;
using Advanced.Domain.Entities.Fiscal;

namespace Advanced.Repository.Handlers.Impressoes;

public class ImpressaoFiscalHandler
{
    public ImpressaoFiscalHandler(
        NotaFiscal notaFiscal,
        List<NotaFiscal.Item> itens,
        List<NotaFiscal.Pagamento> formasPagamento,
        string qrCode,
        bool isViaConsumidor,
        bool isChamouDoMobile
    )
    { }
}
