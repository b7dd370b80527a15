/*
 * Request data with printer JSON and a string flag for sound configuration.
 */
namespace Advanced.Domain.Entities.Servidor;

public class TestarImpressoraDesktopRequest
{
	public string serial { get; set; }
	public string jsonImpressora { get; set; }
	public string isConfigurarSinalSonoro { get; set; }
}
