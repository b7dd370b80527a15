/*
 * Request data identifying a scale by code, alongside the serial.
 */
namespace Advanced.Domain.Entities.Servidor;

public class TestarBalancaDesktopRequest
{
	public string serial { get; set; }
	public string codigoBalanca { get; set; }
}
