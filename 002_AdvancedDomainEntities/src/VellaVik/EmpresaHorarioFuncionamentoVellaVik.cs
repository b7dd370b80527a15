/*
 * One opening-hours slot for a company on a weekday; RegistroItem tells apart the several slots of
 * one day.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class EmpresaHorarioFuncionamentoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int DiaSemana { get; set; }
        public int RegistroItem { get; set; }
        public String HoraInicio { get; set; }
        public String HoraTermino { get; set; }
    }
}
