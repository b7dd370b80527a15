/*
 * Maps opening hours keyed by both weekday and item number, so one day can hold several rows.
 * RegistroItem starts at 1.
 */
namespace Advanced.Domain.Entities
{
    public class HorarioFuncionamentoVellaVik
    {
        [Atributos.CampoBD("DiaSemana", TipoCampo.Int, isPrimaryKey: true)]
        public DiaSemana DiaSemana { get; set; } = new DiaSemana();
        [Atributos.CampoBD("RegistroItem", TipoCampo.Int, isPrimaryKey: true)]
        public int RegistroItem { get; set; } = 1;
        [Atributos.CampoBD("HoraInicio", TipoCampo.String, tamanhoCampo: "5")]
        public string HoraInicio { get; set; } = string.Empty;
        [Atributos.CampoBD("HoraTermino", TipoCampo.String, tamanhoCampo: "5")]
        public string HoraTermino { get; set; } = string.Empty;
        /// <summary>
        /// HoraInicio2 and HoraTermino2 have no CampoBD attribute, unlike the fields above them.
        /// </summary>
        public string HoraInicio2 { get; set; } = string.Empty;
        public string HoraTermino2 { get; set; } = string.Empty;
    }
}
