/*
 * Request data pairing a serial and printer JSON with authentication text.
 */
namespace Advanced.Domain.Entities.Servidor;

public class ImprimirAutenticacaoDesktopRequest
{
	public string serial { get; set; }
	public string jsonImpressora { get; set; }
	public string autenticacao { get; set; }

}
