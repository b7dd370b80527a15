/*
 * Request data with a serial, history JSON, type and printer code, all carried as strings.
 */
namespace Advanced.Domain.Entities.Servidor
{
    public class ImprimirConferenciaCaixaDesktopRequest
    {
        public string serial { get; set; }
        public string jsonHistorico { get; set; }
        public string tipo { get; set; }
        public string codigoImpressora { get; set; }
    }
}
