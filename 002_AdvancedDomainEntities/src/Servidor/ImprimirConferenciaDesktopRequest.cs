/*
 * Request data holding only a serial and a JSON parameters string.
 */
namespace Advanced.Domain.Entities.Servidor;

public class ImprimirConferenciaDesktopRequest
{
	public string serial { get; set; }
	public string jsonParametros { get; set; }
}
