/*
 * Request data naming an order, its timestamp and a printer, all as strings.
 */
namespace Advanced.Domain.Entities.Servidor;

public class ImprimirComandaDesktopRequest
{
	public string serial { get; set; }
	public string codigoPedido { get; set; }
	public string dataHoraPedido { get; set; }
	public string codigoImpressora { get; set; }
}
