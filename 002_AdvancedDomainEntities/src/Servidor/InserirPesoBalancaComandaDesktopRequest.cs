/*
 * Request data naming a scale, user, printer and command by string codes, with the serial.
 */
namespace Advanced.Domain.Entities.Servidor;

public class InserirPesoBalancaComandaDesktopRequest
{
    public string serial { get; set; }
    public string codigoBalanca { get; set; }
    public string codigoUsuario { get; set; }
    public string codigoImpressora { get; set; }
    public string codigoComanda { get; set; }
}
