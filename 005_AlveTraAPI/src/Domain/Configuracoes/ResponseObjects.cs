/*
 * Two plain data shapes: company display data held as strings, and one weekday's opening window
 * whose start and end times are text that defaults to empty.
 */
using System.ComponentModel.DataAnnotations;

namespace AlveTra.API.Domain.Configuracoes;

public class Empresa
{
    public string NomeEmpresa { get; set; }
    public string Logomarca { get; set; }
    public string Informacoes { get; set; }
    public string TipoEstabelecimento { get; set; }
}

public class HorarioFuncionamento
{
    public int DiaSemana { get; set; }
    public string HoraInicio { get; set; } = string.Empty;
    public string HoraTermino { get; set; } = string.Empty;
}
