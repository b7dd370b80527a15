/*
 * Maps one opening-hours row per weekday. The CampoBD attributes bind the weekday as an integer
 * key and the start and end times as five-character strings, such as 08:00.
 */
using System;

namespace Advanced.Domain.Entities
{
    public class HorarioFuncionamento
    {
        [Atributos.CampoBD("DiaSemana", TipoCampo.Int, isPrimaryKey: true)]
        public DiaSemana DiaSemana { get; set; } = new DiaSemana();
        [Atributos.CampoBD("HoraInicio", TipoCampo.String, tamanhoCampo: "5")]
        public string HoraInicio { get; set; } = String.Empty;
        [Atributos.CampoBD("HoraTermino", TipoCampo.String, tamanhoCampo: "5")]
        public string HoraTermino { get; set; } = String.Empty;
    }
}
