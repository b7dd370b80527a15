/*
 * Request data for saving command items; every field, including flags and JSON payloads, is a
 * string.
 */
namespace Advanced.Domain.Entities.Servidor;

public class GravarItensComandaDesktopRequest
{
    public string serial { get; set; }
    public string jsonComanda { get; set; }
    public string jsonItens { get; set; }
    public string isGravarComanda { get; set; }
    public string codigoUsuario { get; set; }
}
