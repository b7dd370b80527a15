/*
 * Reads and writes opening hours for each weekday, and works out which weekday's schedule is in
 * effect right now. Listar loads every row of the table into HorarioFuncionamento objects. Gravar
 * saves one day's row, keyed by its day code. RecuperarDiaAtual does not query the table; it reads
 * the schedules held in Parametros.Configuracao.HorariosFuncionamento. It treats a period whose
 * end is earlier than its start as running past midnight, so the early hours can still count as
 * the previous day. Times are handled throughout as "HH:mm" strings.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository;

public class HorariosFuncionamentoDAO
{
    #region Variáveis da Class

    /// <summary>
    /// Table name shared by Listar and Gravar; Listar interpolates it straight into the SELECT
    /// text.
    /// </summary>
    public static string NomeTabela { get; } = "HorariosFuncionamento";

    #endregion

    /// <summary>
    /// Errors are caught and handed to Auxiliar.RecuperarErro, so the caller gets whatever rows
    /// were mapped before the failure, possibly none.
    /// </summary>
    public static List<HorarioFuncionamento> Listar()
    {
        List<HorarioFuncionamento> lstHorariosFuncionamento = [];
        try
        {
            string strSql = @$"SELECT * FROM {NomeTabela}";
            var dt = (DataTable)Connection.ExecutarComando(strSql, Connection.TipoComando.ExecuteDataTable, false);
            foreach (DataRow dr in dt.Rows)
            {
                // The DiaSemana column is parsed with Auxiliar.IsInt once for the code and again
                // to look up the day name, while both hours are kept as the stored text.
                lstHorariosFuncionamento.Add(new HorarioFuncionamento
                {
                    DiaSemana = new DiaSemana
                    {
                        CodigoDiaSemana = Auxiliar.IsInt(dr["DiaSemana"].ToString()),
                        NomeDiaSemana = Auxiliar.RecuperarNomeDiaSemana(Auxiliar.IsInt(dr["DiaSemana"].ToString()))
                    },
                    HoraInicio = dr["HoraInicio"].ToString(),
                    HoraTermino = dr["HoraTermino"].ToString()
                });
            }
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex, true);
        }
        return lstHorariosFuncionamento;
    }

    /// <summary>
    /// There is no try/catch here, so a null model or DiaSemana throws to the caller. Only the day
    /// code goes in keys, so it alone identifies the record, and values repeats it alongside both
    /// times.
    /// </summary>
    public static bool Gravar(HorarioFuncionamento model)
    {

        Dictionary<string, object> keys = new()
            {
                { "DiaSemana", model.DiaSemana.CodigoDiaSemana }
            };

        Dictionary<string, object> values = new()
            {
                { "DiaSemana", model.DiaSemana.CodigoDiaSemana},
                { "HoraInicio", Auxiliar.QuebrarTexto(model.HoraInicio, 5, 0)},
                { "HoraTermino", Auxiliar.QuebrarTexto(model.HoraTermino, 5, 0) }
            };

        var gravou = Connection.GravarRegistro(NomeTabela, keys, values, false);

        return gravou;
    }

    /// <summary>
    /// Returns a DayOfWeek number, 0 for Sunday to 6 for Saturday. If an error is caught, the value
    /// reached so far is returned, which is today's number unless the shift to yesterday has
    /// already happened.
    /// </summary>
    public static int RecuperarDiaAtual()
    {
        int diaHoje = (int)DateTime.Now.DayOfWeek;

        try
        {
            // Yesterday wraps from Sunday (0) back to Saturday (6).
            int diaOntem = (int)DateTime.Now.DayOfWeek - 1;
            if (diaOntem == -1)
                diaOntem = 6;

            var horarioHojeFuncionamento =
                Parametros.Configuracao.HorariosFuncionamento.FirstOrDefault(x => x.DiaSemana.CodigoDiaSemana == diaHoje);

            var horarioOntemFuncionamento =
                Parametros.Configuracao.HorariosFuncionamento.FirstOrDefault(x => x.DiaSemana.CodigoDiaSemana == diaOntem);

            DateTime horaAtual = DateTime.Now;
            // Both stay at default (DateTime.MinValue) when a day has no hours, so the current
            // time is never earlier than them and the day is left unchanged.
            DateTime horaInicioHoje = default;
            DateTime horaTerminoOntem = default;

            if (!string.IsNullOrWhiteSpace(horarioHojeFuncionamento?.HoraInicio))
            {
                if (!string.IsNullOrWhiteSpace(horarioHojeFuncionamento?.HoraTermino))
                {
                    // Split(':')[1] throws if a time has no colon, and the catch below then ends
                    // the method.
                    horaInicioHoje = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Auxiliar.IsInt(horarioHojeFuncionamento.HoraInicio.Split(':')[0]), Auxiliar.IsInt(horarioHojeFuncionamento.HoraInicio.Split(':')[1]), 0);
                    if (Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Replace(":", "")) < Auxiliar.IsInt(horarioHojeFuncionamento.HoraInicio.Replace(":", "")) && Auxiliar.IsInt($"{DateTime.Now.Hour:00}{DateTime.Now.Minute:00}") > Auxiliar.IsInt(horarioHojeFuncionamento.HoraInicio.Replace(":", "")))
                    {
                        var dataBase = DateTime.Now.AddDays(1);
                        _ = new DateTime(dataBase.Year, dataBase.Month, dataBase.Day, Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[1]), 0);
                    }
                    else
                    {
                        var dataBase = DateTime.Now.AddDays(-1);
                        _ = new DateTime(dataBase.Year, dataBase.Month, dataBase.Day, Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[1]), 0);
                        _ = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[1]), 0);
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(horarioOntemFuncionamento?.HoraTermino))
            {
                // o horário de ontem que passa da meia-noite termina hoje
                var dataBase = Auxiliar.IsInt(horarioOntemFuncionamento.HoraTermino.Replace(":", "")) < Auxiliar.IsInt(horarioOntemFuncionamento.HoraInicio.Replace(":", "")) ? DateTime.Now : DateTime.Now.AddDays(-1);
                // Example: Friday 18:00 to 02:00 gives 200 < 1800, so the end is placed on today
                // at 02:00 rather than on yesterday.
                horaTerminoOntem = new DateTime(dataBase.Year, dataBase.Month, dataBase.Day, Auxiliar.IsInt(horarioOntemFuncionamento.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horarioOntemFuncionamento.HoraTermino.Split(':')[1]), 0);
            }

            // Example: on Saturday at 01:30, with Saturday opening at 10:00 and Friday's hours
            // ending today at 02:00, 01:30 comes before both, so diaHoje goes from 6 to 5 and
            // Friday's schedule applies; at 03:00 it stays 6.
            if (DateTime.Compare(horaAtual, horaInicioHoje) < 0 && DateTime.Compare(horaAtual, horaTerminoOntem) < 0)
            {
                diaHoje--;
                // Same wrap as for yesterday: Sunday minus one becomes Saturday.
                if (diaHoje == -1)
                    diaHoje = 6;
            }

            // Looks up the schedule again for the day that was settled on, which may now be
            // yesterday's.
            horarioHojeFuncionamento =
                Parametros.Configuracao.HorariosFuncionamento.FirstOrDefault(x => x.DiaSemana.CodigoDiaSemana == diaHoje);

            if (!string.IsNullOrWhiteSpace(horarioHojeFuncionamento?.HoraInicio) && !string.IsNullOrWhiteSpace(horarioHojeFuncionamento.HoraTermino))
            {
                horaInicioHoje = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Auxiliar.IsInt(horarioHojeFuncionamento.HoraInicio.Split(':')[0]), Auxiliar.IsInt(horarioHojeFuncionamento.HoraInicio.Split(':')[1]), 0);
                if (Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Replace(":", "")) < Auxiliar.IsInt(horarioHojeFuncionamento.HoraInicio.Replace(":", "")))
                {
                    var dataBase = DateTime.Now.AddDays(1);
                    _ = new DateTime(dataBase.Year, dataBase.Month, dataBase.Day, Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[1]), 0);
                }
                else
                {
                    _ = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[0]), Auxiliar.IsInt(horarioHojeFuncionamento.HoraTermino.Split(':')[1]), 0);
                }
            }
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex, true);
        }
        return diaHoje;
    }

}
