/*
 * Describes a weekday by code and name, with two opening periods whose start and end times are
 * kept as text, and a checked flag.
 */
namespace Advanced.Domain.Entities
{
    public class DiaSemana
    {
        public int CodigoDiaSemana { get; set; }
        public string NomeDiaSemana { get; set; } = string.Empty;
        public string HoraInicioPeriodo1 { get; set; } = string.Empty;
        public string HoraFimPeriodo1 { get; set; } = string.Empty;
        public string HoraInicioPeriodo2 { get; set; } = string.Empty;
        public string HoraFimPeriodo2 { get; set; } = string.Empty;
        public bool IsMarcado { get; set; }
    }
}
