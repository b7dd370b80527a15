/*
 * Maps rows of the Unidades table to Unidade objects and writes them back through the shared
 * Connection helper. Every query in the class starts from Campos, which also joins in the name of
 * the user who deleted the row. Definir turns each returned row into a model and derives
 * IsExcluido from the deletion timestamp. Excluir and Liberar update the passed model in memory so
 * that it matches what Definir would produce, then call Connection to apply the change to the
 * table.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using System;
using System.Collections.Generic;
using System.Data;


namespace Advanced.Repository.Fiscal
{
    using static global::Advanced.Domain.Entities.Parametros;
    public class UnidadesDAO
    {
        public static string NomeTabela { get; } = "Unidades";
        /// <summary>
        /// Holds the column list plus the FROM and LEFT JOIN clauses, so callers prepend only
        /// "SELECT " and may append a WHERE clause. The LEFT JOIN keeps units that have no deleting
        /// user, leaving NomeUsuarioExclusao empty for them.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*,
            UsuarioExclusao.NomeUsuario NomeUsuarioExclusao
            FROM {NomeTabela}
            LEFT JOIN {UsuariosDAO.NomeTabela} UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = {NomeTabela}.RegistroUsuarioExclusao";
        
        /// <summary>
        /// Expects the columns produced by Campos, including the joined NomeUsuarioExclusao alias.
        /// </summary>
        private static Unidade Definir(DataRow dr)
        {
            Unidade model = new Unidade
            {
                CodigoUnidade = dr["CodigoUnidade"].ToString(),
                NomeUnidade = dr["NomeUnidade"].ToString(),
                DataHoraExclusao = dr["DataHoraExclusao"].ToString().IsDate(),
                UsuarioExclusao = new UsuarioMin
                {
                    CodigoUsuario = dr["RegistroUsuarioExclusao"].ToString().IsInt(),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                }
            };

            // DateTime.MinValue is the "not deleted" marker: any other parsed value of
            // DataHoraExclusao marks the unit as deleted.
            if (!model.DataHoraExclusao.Equals(DateTime.MinValue))
                model.IsExcluido = true;

            return model;
        }

        /// <summary>
        /// CodigoUnidade serves both as the lookup key in parametros and as a written value, so the
        /// code itself is saved along with the name.
        /// </summary>
        public static bool Gravar(Unidade model)
        {
            Dictionary<string, object> parametros = new Dictionary<string, object>
            {
                { "CodigoUnidade", model.CodigoUnidade }
            };

            Dictionary<string, object> valores = new Dictionary<string, object>
            {
                { "CodigoUnidade", model.CodigoUnidade },
                { "NomeUnidade", model.NomeUnidade }
            };

            return Connection.GravarRegistro(NomeTabela, parametros, valores, false, false);
        }

        public static Unidade Recuperar(string codigoUnidade)
        {
            Unidade model = new Unidade();
            // Only units that are not deleted are matched, so asking for a deleted code gives the
            // empty default model.
            string commandText = $"SELECT {Campos} WHERE CodigoUnidade={Connection.At(codigoUnidade)} AND {NomeTabela}.DataHoraExclusao is null";
            try
            {
                DataTable dataTable = (DataTable)Connection.ExecutarComando(commandText, Connection.TipoComando.ExecuteDataTable, false);
                // With no matching row, the new Unidade created above is returned; if several rows
                // match, the last one wins.
                foreach (DataRow dr in dataTable.Rows)
                    model = Definir(dr);
            }
            catch (Exception ex)
            {
                // After the error is passed to RecuperarErro, the method still returns the empty
                // default model.
                Auxiliar.RecuperarErro(ex, true);
            }

            return model;
        }

        public static List<Unidade> Listar()
        {
            List<Unidade> list = new List<Unidade>();
            // No WHERE clause is added, so deleted units are listed too, each flagged through
            // Definir.
            string commandText = "SELECT " + Campos; 

            try
            {
                DataTable dataTable = (DataTable)Connection.ExecutarComando(commandText, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow row in dataTable.Rows)
                    list.Add(Definir(row));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return list;
        }

        public static bool Excluir(Unidade model)
        {
            Dictionary<string, object> parametros = new Dictionary<string, object>
            {
                { "CodigoUnidade", model.CodigoUnidade }
            };

            // The model is changed before the call and is not reverted if ExcluirRegistro returns
            // false.
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = ((UsuarioMin)Usuario).NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabela, parametros, false, 0);
        }

        public static bool Liberar(Unidade model)
        {
            Dictionary<string, object> parametros = new Dictionary<string, object>
            {
                { "CodigoUnidade", model.CodigoUnidade }
            };

            // These resets mirror Definir: MinValue is read back as not deleted.
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, parametros);
        }
    }
}
