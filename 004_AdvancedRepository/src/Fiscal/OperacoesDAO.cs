/*
 * Reads and writes fiscal operations in the Operacoes table through Connection. Campos supplies
 * the shared select list, FROM and joins, so each query only adds a WHERE or ORDER BY. Definir is
 * the single row-to-model mapping used by Recuperar and Listar. Gravar, Excluir and Liberar send
 * the key and values to Connection. Excluir and Liberar also update the passed model's deletion
 * state. The read methods catch exceptions, report them through Auxiliar.RecuperarErro, and return
 * an empty model or list instead of throwing.
 */
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Fiscal
{
    public class OperacoesDAO
    {
        static public string NomeTabela { get; } = "Operacoes";

        /// <summary>
        /// The text begins with the column list and ends with FROM plus both LEFT JOINs, so callers
        /// must write "SELECT {Campos}" and append only WHERE or ORDER BY. LEFT JOIN keeps
        /// operations that have no CFOP or no deleting user; those columns then arrive as DBNull
        /// and ToString turns them into empty text. The NomeUsuarioExclusao alias is the column
        /// Definir reads.
        /// </summary>
        static private string Campos { get; } = $"{NomeTabela}.*, {CFOPsDAO.NomeTabela}.NomeCFOP, UsuarioExclusao.NomeUsuario NomeUsuarioExclusao FROM {NomeTabela} " +
                                                $"LEFT JOIN {CFOPsDAO.NomeTabela} ON {CFOPsDAO.NomeTabela}.CodigoCFOP = {NomeTabela}.RegistroCFOP " +
                                                $"LEFT JOIN Usuarios UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = {NomeTabela}.RegistroUsuarioExclusao";

        private static Operacao Definir(DataRow dr)
        {
            Operacao model = new()
            {
                CodigoOperacao = Auxiliar.IsInt(dr["CodigoOperacao"].ToString()),
                NomeOperacao = dr["NomeOperacao"].ToString(),
                TipoOperacao = (Operacao.Tipo)Auxiliar.IsInt(dr["TipoOperacao"].ToString()),
                FinalidadeNF = (Operacao.Finalidade)Auxiliar.IsInt(dr["FinalidadeNF"].ToString()),
                CFOP = new CFOP { CodigoCFOP = Auxiliar.IsInt(dr["RegistroCFOP"].ToString()), NomeCFOP = dr["NomeCFOP"].ToString() },
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString())
            };
            // Writes into the UsuarioExclusao instance the model already holds; no new user object
            // is created here.
            model.UsuarioExclusao.CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString());
            model.UsuarioExclusao.NomeUsuario = dr["NomeUsuarioExclusao"].ToString();
            // DateTime.MinValue means "no deletion date", which is also the value Liberar writes
            // back. For example, a row with a DataHoraExclusao gives IsExcluido true.
            model.IsExcluido = !model.DataHoraExclusao.Equals(DateTime.MinValue);
            return model;
        }

        public static bool Gravar(Operacao model, bool hasGravarLog = true)
        {
            Dictionary<string, object> ParametrosWhere = new() { { "CodigoOperacao", model.CodigoOperacao } };
            // The enums are stored as their int values, matching Definir, which reads them back
            // with IsInt and casts to the enum. The CFOP is saved only by its code.
            Dictionary<string, object> ParametrosSet = new()
            {
                { "NomeOperacao", model.NomeOperacao },
                { "TipoOperacao", (int)model.TipoOperacao },
                { "RegistroCFOP", model.CFOP.CodigoCFOP },
                { "FinalidadeNF", (int)model.FinalidadeNF }
            };

            return Connection.GravarRegistro(NomeTabela, ParametrosWhere, ParametrosSet, hasGravarLog);
        }

        public static bool Excluir(Operacao model)
        {
            // The caller's model is marked deleted before the database call. It is not reverted
            // when ExcluirRegistro returns false.
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;
            return Connection.ExcluirRegistro(NomeTabela, new Dictionary<string, object> { { "CodigoOperacao", model.CodigoOperacao } });
        }

        public static bool Liberar(Operacao model)
        {
            model.DataHoraExclusao = DateTime.MinValue;
            model.IsExcluido = false;
            return Connection.LiberarRegistro(NomeTabela, new Dictionary<string, object> { { "CodigoOperacao", model.CodigoOperacao } });
        }

        /// <param name="valor">Código ou nome da operação</param>
        public static Operacao Recuperar(string valor)
        {
            Operacao model = new();
            // If IsInt yields 0, valor is treated as a name; otherwise it is treated as a code.
            // For example, "12" searches CodigoOperacao=12, while "Venda" and also "0" search
            // NomeOperacao through Connection.At.
            string sql = $"SELECT {Campos} WHERE {NomeTabela}." + (Auxiliar.IsInt(valor).Equals(0)
                ? $"NomeOperacao={Connection.At(valor)}"
                : $"CodigoOperacao={Auxiliar.IsInt(valor)}");
            try
            {
                DataTable dTable = (DataTable)Connection.ExecutarComando(sql);
                // Only the first matching row is used; no match returns the empty Operacao created
                // above.
                if (dTable.Rows.Count > 0)
                    model = Definir(dTable.Rows[0]);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return model;
        }

        public static List<Operacao> Listar()
        {
            List<Operacao> lista = new();
            try
            {
                // Deleted operations are included here, ordered by name.
                DataTable dTable = (DataTable)Connection.ExecutarComando($"SELECT {Campos} ORDER BY {NomeTabela}.NomeOperacao");
                foreach (DataRow row in dTable.Rows)
                    lista.Add(Definir(row));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        public static List<OperacaoMin> ListarMin()
        {
            List<OperacaoMin> lista = new();
            try
            {
                // Unlike Listar, this query skips the joins, fetches two columns only and excludes
                // rows with a deletion date.
                DataTable dTable = (DataTable)Connection.ExecutarComando($"SELECT CodigoOperacao, NomeOperacao FROM {NomeTabela} WHERE DataHoraExclusao is null ORDER BY NomeOperacao");
                foreach (DataRow row in dTable.Rows)
                    lista.Add(new OperacaoMin { CodigoOperacao = Auxiliar.IsInt(row["CodigoOperacao"].ToString()), NomeOperacao = row["NomeOperacao"].ToString() });
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }
    }
}
