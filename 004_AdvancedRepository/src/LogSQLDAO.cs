/*
 * Reads and writes entries of the LogSQL table, each recording a table name, a key, an event type,
 * notes and the user who acted. Listar builds its WHERE clause step by step from optional filters,
 * where DateTime.MinValue, "Todas" and 0 each mean "no filter", and maps rows through Definir.
 * ListarTabelas and ListarUsuarios return the distinct table names and users present in the log,
 * the values a filter on Listar would use. Gravar stamps the entry with the current time when it
 * is written.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using MySqlConnector;
using NFe.Classes;
using System;
using System.Collections.Generic;

namespace Advanced.Repository
{
    public class LogSQLDAO
    {
        public static string NomeTabela { get; } = "LogSQL";

        /// <summary>
        /// Column list, FROM and LEFT JOIN in one string, so callers prepend "SELECT "; the join
        /// adds the user's NomeUsuario and keeps log rows whose user is missing, with an empty
        /// name.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*, 
        {UsuariosDAO.NomeTabela}.NomeUsuario
        FROM {NomeTabela}
            LEFT JOIN {UsuariosDAO.NomeTabela} ON {UsuariosDAO.NomeTabela}.CodigoUsuario = {NomeTabela}.RegistroUsuario";

        /// <summary>
        /// Realiza a definição das propriedades para o Model
        /// </summary>
        /// <param name="dr">Linha do Datatable</param>
        /// <returns></returns>
        private static LogSQL Definir(System.Data.DataRow dr)
        {
            LogSQL model = new LogSQL
            {
                CodigoLog = Auxiliar.IsInt(dr["CodigoLog"].ToString()!),
                DataHoraLog = Auxiliar.IsDate(dr["DataHoraLog"].ToString()!),
                NomeTabela = dr["NomeTabela"].ToString()!,
                TipoEventoLog = (LogSQL.TipoEvento)Auxiliar.IsInt(dr["TipoEventoLog"].ToString()!),
                Observacao = dr["Observacao"].ToString()!,
                Observacao2 = dr["Observacao2"].ToString()!,
                PrimaryKey = dr["PrimaryKey"].ToString()!,
                Usuario = new UsuarioMin
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuario"].ToString()!),
                    NomeUsuario = dr["NomeUsuario"].ToString()!
                }
            };
            return model;
        }

        /// <summary>
        /// Realiza a recuperação de uma lista de registros
        /// </summary>
        /// <returns></returns>
        public static List<LogSQL> ListarTabelas()
        {
            List<LogSQL> models = new List<LogSQL>();
            // GROUP BY gives one row per distinct table name, alphabetical; each result is a
            // LogSQL with only NomeTabela filled in.
            string SQL = $@"SELECT {NomeTabela}.NomeTabela 
            FROM {NomeTabela} 
            GROUP BY {NomeTabela}.NomeTabela 
            ORDER BY {NomeTabela}.NomeTabela";
            try
            {
                var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as System.Data.DataTable;
                foreach (System.Data.DataRow linha in listaJson!.Rows)
                {
                    models.Add(new LogSQL
                    {
                        NomeTabela = linha["NomeTabela"].ToString()!
                    });
                }
            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro, true);
            }
            return models;
        }

        /// <summary>
        /// Realiza a recuperação de uma lista de registros
        /// </summary>
        /// <returns></returns>
        public static List<UsuarioMin> ListarUsuarios()
        {
            List<UsuarioMin> models = new List<UsuarioMin>();
            // The INNER JOIN drops log entries whose RegistroUsuario has no matching user, so only
            // users that still exist appear, once each and sorted by name.
            string SQL = $@"SELECT {NomeTabela}.RegistroUsuario, 
            {UsuariosDAO.NomeTabela}.NomeUsuario 
            FROM {NomeTabela}
            INNER JOIN {UsuariosDAO.NomeTabela} ON {UsuariosDAO.NomeTabela}.CodigoUsuario = {NomeTabela}.RegistroUsuario
            GROUP BY {NomeTabela}.RegistroUsuario 
            ORDER BY {UsuariosDAO.NomeTabela}.NomeUsuario";
            try
            {
                var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as System.Data.DataTable;
                foreach (System.Data.DataRow linha in listaJson!.Rows)
                {
                    models.Add(new UsuarioMin
                    {
                        CodigoUsuario = Auxiliar.IsInt(linha["RegistroUsuario"].ToString()!),
                        NomeUsuario = linha["NomeUsuario"].ToString()!
                    });
                }
            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro, true);
            }
            return models;
        }

        /// <summary>
        /// Realiza a recuperação de uma lista de registros
        /// </summary>
        /// <returns></returns>
        public static List<LogSQL> Listar(DateTime dataInicial, DateTime dataFinal, string nomeTabela, int codigoUsuario)
        {
            List<LogSQL> models = new List<LogSQL>();
            // "WHERE 1=1" lets every optional filter below start with " AND " whatever the
            // combination; with all four left at their defaults the query returns the whole log
            // with no ORDER BY.
            string SQL = $"SELECT {Campos} WHERE 1=1";

            //validação para dataInicial
            if (!dataInicial.Equals(DateTime.MinValue))
            {
                // The log's date column goes through Connection.DataHoraParaDataSQL and the bound
                // through Connection.Adt; for example dataFinal set, the others at defaults and
                // codigoUsuario 5 gives "WHERE 1=1 AND ... <= ... AND LogSQL.RegistroUsuario = 5".
                SQL += $" AND {Connection.DataHoraParaDataSQL(NomeTabela + ".DataHoraLog")} >= {Connection.Adt(dataInicial)}";
            }
            //validação para dataFinal
            if (!dataFinal.Equals(DateTime.MinValue))
            {
                SQL += $" AND {Connection.DataHoraParaDataSQL(NomeTabela + ".DataHoraLog")} <= {Connection.Adt(dataFinal)}";
            }
            //validação para nomeTabela
            if (!nomeTabela.Equals("Todas"))
            {
                // The table name is passed through Connection.At before going into the SQL text,
                // unlike the int user code below, which is written as is.
                SQL += $" AND {NomeTabela}.NomeTabela = {Connection.At(nomeTabela)}";
            }
            //validação para codigoUsuario
            if (!codigoUsuario.Equals(0))
            {
                SQL += $" AND {NomeTabela}.RegistroUsuario = {codigoUsuario}";
            }

            try
            {
                var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as System.Data.DataTable;
                foreach (System.Data.DataRow linha in listaJson!.Rows)
                    models.Add(Definir(linha));
            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro, true);
            }
            return models;
        }

        /// <summary>
        /// Realiza a gravação de um novo registro
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool Gravar(LogSQL model)
        {
            // CodigoLog is the match key; for a new entry it is whatever the model holds.
            Dictionary<string, object> comparar = new Dictionary<string, object>
            {
                { "CodigoLog", model.CodigoLog },
            };
            Dictionary<string, object> valores = new Dictionary<string, object>
            {
                //Campos
                { "NomeTabela", model.NomeTabela },
                { "PrimaryKey", model.PrimaryKey },
                { "TipoEventoLog", (int)model.TipoEventoLog },
                { "DataHoraLog", DateTime.Now },
                { "RegistroUsuario", model.Usuario.CodigoUsuario },
                { "Observacao", model.Observacao },
                { "Observacao2", model.Observacao2 },
            };
            // Passes false as the same fourth argument that PermissoesMenuDAO.Gravar fills from
            // isGravarLog.
            return Connection.GravarRegistro(NomeTabela, comparar, valores, false);
        }

        /// <summary>
        /// Realiza a recuperação de um registro
        /// </summary>
        /// <param name="codigoLog"></param>
        /// <returns></returns>
        public static LogSQL Recuperar(int codigoLog)
        {
            LogSQL model = new LogSQL();
            // No deletion filter here; an unknown code returns the blank LogSQL created above
            // instead of null.
            string SQL = $"SELECT {Campos} WHERE {NomeTabela}.CodigoLog = {codigoLog}";
            try
            {
                var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as System.Data.DataTable;
                if (listaJson!.Rows.Count > 0)
                    model = Definir(listaJson.Rows[0]!);
            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro, true);
            }
            return model;
        }
    }
}
