/*
 * Request data giving a date range and a printer as strings, with the serial.
 */
namespace Advanced.Domain.Entities.Servidor;

public class ImprimirConferenciaPeriodoCaixasDesktopRequest
{
	public string serial { get; set; }
	public string dataInicial { get; set; }
	public string dataFinal { get; set; }
	public string codigoImpressora { get; set; }
}
