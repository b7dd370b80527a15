/*
 * Request data for a receipt print: invoice, items and payments as JSON strings, plus a QR code, a
 * consumer-copy flag and a printer code.
 */
namespace Advanced.Domain.Entities.Servidor;

public class ImprimirDanfeNFCeDesktopRequest
{
    public string serial { get; set; }
    public string jsonNotaFiscal { get; set; }
    public string jsonItens { get; set; }
    public string jsonFormasPagamento { get; set; }
    public string qrCodeNFCe { get; set; }
    public string isViaConsumidor { get; set; }
    public string codigoImpressora { get; set; }
}
