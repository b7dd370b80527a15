/*
 * Stores and reads the weekly opening hours kept in the HorariosFuncionamentoVellaVik table and
 * decides whether the current moment falls inside any of them. Listar and Gravar move rows between
 * the table and HorarioFuncionamentoVellaVik objects, keyed by day of week plus item number.
 * VerificarHorarioFuncionamento works on the copy held in Parametros.Configuracao, not on the
 * table. It calls PercorrerHorarios for today's windows and, if needed, for yesterday's, so a
 * window that crosses midnight still counts after it. Hours are "HH:mm" strings, compared either
 * as DateTime values or as HHmm integers.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository;

public class HorariosFuncionamentoVellaVikDAO
{
    #region Variáveis da Class

    public static string NomeTabela { get; } = "HorariosFuncionamentoVellaVik";

    #endregion

    public static List<HorarioFuncionamentoVellaVik> Listar()
    {
        List<HorarioFuncionamentoVellaVik> lstHorariosFuncionamentoVellaVik = [];
        try
        {
            string strSql = @$"SELECT * FROM {NomeTabela}";
            var dt = (DataTable)Connection.ExecutarComando(strSql, Connection.TipoComando.ExecuteDataTable, false);
            foreach (DataRow dr in dt.Rows)
            {
                // The DiaSemana column supplies both the numeric day code and, through
                // RecuperarNomeDiaSemana, the day's name.
                lstHorariosFuncionamentoVellaVik.Add(new HorarioFuncionamentoVellaVik
                {
                    DiaSemana = new DiaSemana
                    {
                        CodigoDiaSemana = Auxiliar.IsInt(dr["DiaSemana"].ToString()),
                        NomeDiaSemana = Auxiliar.RecuperarNomeDiaSemana(Auxiliar.IsInt(dr["DiaSemana"].ToString()))
                    },
                    RegistroItem = Auxiliar.IsInt(dr["RegistroItem"].ToString()),
                    HoraInicio = dr["HoraInicio"].ToString(),
                    HoraTermino = dr["HoraTermino"].ToString()
                });
            }
        }
        catch (Exception ex)
        {
            // On failure the list gathered so far is returned, so it may be partial or empty.
            Auxiliar.RecuperarErro(ex, true);
        }

        
        return lstHorariosFuncionamentoVellaVik;
    }

    public static bool Gravar(HorarioFuncionamentoVellaVik model)
    {

        // Day code and RegistroItem together identify a row, which allows several windows on the
        // same day.
        Dictionary<string, object> keys = new()
        {
            { "DiaSemana", model.DiaSemana.CodigoDiaSemana },
            { "RegistroItem", model.RegistroItem }
        };

        Dictionary<string, object> values = new()
        {
            { "DiaSemana", model.DiaSemana.CodigoDiaSemana},
            { "RegistroItem", model.RegistroItem },
            { "HoraInicio", Auxiliar.QuebrarTexto(model.HoraInicio, 5, 0)},
            { "HoraTermino", Auxiliar.QuebrarTexto(model.HoraTermino, 5, 0) }
        };

        var gravou = Connection.GravarRegistro(NomeTabela, keys, values, false);

        return gravou;
    }

    public static bool VerificarHorarioFuncionamento()
    {
        var estaAberto = false;

        try
        {
            int diaHoje = (int)DateTime.Now.DayOfWeek;

            // DayOfWeek runs from Sunday = 0 to Saturday = 6, so the day before Sunday wraps to 6.
            int diaOntem = (int)DateTime.Now.DayOfWeek - 1;
            if (diaOntem == -1)
                diaOntem = 6;

            // Entries with a blank start or end are skipped, so those days count as closed.
            var lstHorariosHojeFuncionamento = Parametros.Configuracao.HorariosFuncionamentoVellaVik
                            .Where(x => x.DiaSemana.CodigoDiaSemana == diaHoje && !string.IsNullOrWhiteSpace(x.HoraInicio) && !string.IsNullOrWhiteSpace(x.HoraTermino)).ToList();

            var lstHorariosOntemFuncionamento = Parametros.Configuracao.HorariosFuncionamentoVellaVik
                .Where(x => x.DiaSemana.CodigoDiaSemana == diaOntem && !string.IsNullOrWhiteSpace(x.HoraInicio) && !string.IsNullOrWhiteSpace(x.HoraTermino))
                .ToList();

            estaAberto = PercorrerHorarios(lstHorariosHojeFuncionamento);

            if (!estaAberto)
                estaAberto = PercorrerHorarios(lstHorariosOntemFuncionamento, true);
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex, true);
        }

        return estaAberto;
    }

    private static bool PercorrerHorarios(List<HorarioFuncionamentoVellaVik> horariosFuncionamento, bool isOntem = false)
    {
        try
        {
            DateTime horaAtual = DateTime.Now;

            foreach (var horario in horariosFuncionamento)
            {
                DateTime horaInicio = default;
                DateTime horaTermino = default;
                if (!isOntem)
                {
                    horaInicio = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Auxiliar.IsInt(horario.HoraInicio.Split(':')[0]), Auxiliar.IsInt(horario.HoraInicio.Split(':')[1]), 0);
                    // Times become HHmm integers, e.g. 22:00 becomes 2200 and 02:00 becomes 200.
                    // An end below the start marks an overnight window, and if the current time is
                    // already past the start, the end moves to tomorrow. For 18:00–02:00 at 23:15,
                    // 2315 > 1800, so the window runs to 02:00 tomorrow.
                    if (Auxiliar.IsInt(horario.HoraTermino.Replace(":", "")) < Auxiliar.IsInt(horario.HoraInicio.Replace(":", "")) && Auxiliar.IsInt($"{DateTime.Now.Hour.ToString().PadLeft(2, '0')}{DateTime.Now.Minute.ToString().PadLeft(2, '0')}") > Auxiliar.IsInt(horario.HoraInicio.Replace(":", "")))
                    {
                        var dataBase = DateTime.Now.AddDays(1);
                        horaTermino = new DateTime(dataBase.Year, dataBase.Month, dataBase.Day, Auxiliar.IsInt(horario.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horario.HoraTermino.Split(':')[1]), 0);
                    }
                    else
                    {
                        // For a normal window such as 08:00–18:00 the end stays today. Before the
                        // start of an overnight window this gives an end earlier than the start,
                        // which matches nothing and leaves the case to the yesterday pass.
                        horaTermino = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Auxiliar.IsInt(horario.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horario.HoraTermino.Split(':')[1]), 0);
                    }
                }
                else
                {
                    var dataBase = DateTime.Now.AddDays(-1);
                    horaInicio = new DateTime(dataBase.Year, dataBase.Month, dataBase.Day, Auxiliar.IsInt(horario.HoraInicio.Split(':')[0]), Auxiliar.IsInt(horario.HoraInicio.Split(':')[1]), 0);
                    horaTermino = new DateTime(dataBase.Year, dataBase.Month, dataBase.Day, Auxiliar.IsInt(horario.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horario.HoraTermino.Split(':')[1]), 0);
                    // A same-day window from yesterday always ends before now, so only an
                    // overnight one, whose end is moved to today, can match here. For 18:00–02:00
                    // at 01:00 it spans yesterday 18:00 to today 02:00 and reports open.
                    if (Auxiliar.IsInt(horario.HoraTermino.Replace(":", "")) < Auxiliar.IsInt(horario.HoraInicio.Replace(":", "")))
                    {
                        horaTermino = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Auxiliar.IsInt(horario.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horario.HoraTermino.Split(':')[1]), 0);
                    }
                }

                // Both bounds are exclusive, so the exact start or end minute counts as closed.
                if (DateTime.Compare(horaAtual, horaInicio) > 0 && DateTime.Compare(horaAtual, horaTermino) < 0)
                {
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            // A malformed hour, such as one without ':', throws, is logged here, and makes this
            // whole pass report closed.
            Auxiliar.RecuperarErro(ex, true);
        }

        return false;
    }
}
