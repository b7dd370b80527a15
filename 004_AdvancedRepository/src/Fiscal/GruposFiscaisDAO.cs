/*
 * Handles GruposFiscais records in two shapes. Listar returns every row, deleted ones included, as
 * full GrupoFiscal objects with the deleting user joined in. ListarMin returns only the code and
 * name of rows not deleted. Gravar saves name and observation through Connection.GravarRegistro,
 * and Excluir and Liberar set or clear the soft deletion through Connection and on the passed
 * model. Deletion is checked as a null DataHoraExclusao in SQL and as DateTime.MinValue on the
 * model.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using System;
using System.Collections.Generic;
using System.Data;
using static Advanced.Domain.Entities.Fiscal.GrupoFiscal;

namespace Advanced.Repository.Fiscal
{
    public class GruposFiscaisDAO
    {
        static public string NomeTabela { get; } = "GruposFiscais";

        /// <summary>
        /// The users table is aliased by Ext.UsuarioExclusao and joined on the "Registro" + alias
        /// column, returning the user name as "Nome" + alias. The LEFT JOIN keeps groups that have
        /// no deleting user.
        /// </summary>
        static private string Campos { get; } = NomeTabela + ".*," +
                "\r\n            " + Ext.UsuarioExclusao + "." + Ext.NomeUsuario + " Nome" + Ext.UsuarioExclusao +
                "\r\n            FROM " + NomeTabela +
                "\r\n            LEFT JOIN " + UsuariosDAO.NomeTabela + " " + Ext.UsuarioExclusao + " ON " +
                                            Ext.UsuarioExclusao + "." + Ext.CodigoUsuario + " = " +
                                                NomeTabela + ".Registro" + Ext.UsuarioExclusao + "";

        /// <summary>
        /// Selects only code and name, the two fields DefinirMin reads.
        /// </summary>
        static private string CamposMin { get; } = NomeTabela + ".CodigoGrupoFiscal, " +
                                                            NomeTabela + ".NomeGrupoFiscal FROM " + NomeTabela;

        private static GrupoFiscal Definir(DataRow dr)
        {
            GrupoFiscal model = new()
            {
                CodigoGrupoFiscal = Auxiliar.IsInt(dr[Ext.CodigoGrupoFiscal].ToString()),
                NomeGrupoFiscal = dr[Ext.NomeGrupoFiscal].ToString(),
                Observacao = dr[Ext.Observacao].ToString(),
                DataHoraExclusao = Auxiliar.IsDate(dr[Ext.DataHoraExclusao].ToString()),
                UsuarioExclusao = new UsuarioMin
                {
                    CodigoUsuario = Auxiliar.IsInt(dr[Ext.RegistroUsuarioExclusao].ToString()),
                    NomeUsuario = dr[Ext.NomeUsuarioExclusao].ToString()
                }
            };
            // Any date other than DateTime.MinValue marks the group deleted; otherwise IsExcluido
            // keeps its default.
            if (!model.DataHoraExclusao.Equals(DateTime.MinValue))
                model.IsExcluido = true;
            return model;
        }

        private static GrupoFiscalMin DefinirMin(DataRow dr)
        {
            return new()
            {
                CodigoGrupoFiscal = Auxiliar.IsInt(dr[Ext.CodigoGrupoFiscal].ToString()),
                NomeGrupoFiscal = dr[Ext.NomeGrupoFiscal].ToString()
            };
        }

        public static bool Gravar(GrupoFiscal model, bool hasGravarLog = true)
        {
            Dictionary<string, object> ParametrosWhere = new()
            { { Ext.CodigoGrupoFiscal, model.CodigoGrupoFiscal } };
            // Only name and observation are written. The code serves only as the WHERE key, and
            // the deletion fields are left to Excluir and Liberar.
            Dictionary<string, object> ParametrosSet = new()
            {
                { Ext.NomeGrupoFiscal, model.NomeGrupoFiscal },
                { Ext.Observacao, model.Observacao }
            };

            return Connection.GravarRegistro(NomeTabela, ParametrosWhere, ParametrosSet, hasGravarLog);
        }

        public static bool Excluir(GrupoFiscal model)
        {
            Dictionary<string, object> ParametrosWhere = new()
            { { Ext.CodigoGrupoFiscal, model.CodigoGrupoFiscal } };

            // The model is marked deleted with the current time and the logged-in user's name,
            // while ExcluirRegistro receives 0 as its last argument.
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabela, ParametrosWhere, false, 0);
        }

        public static bool Liberar(GrupoFiscal model)
        {
            Dictionary<string, object> ParametrosWhere = new()
            { { Ext.CodigoGrupoFiscal, model.CodigoGrupoFiscal } };

            // MinValue is the value Definir reads as not deleted, so the model returns to that
            // state.
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, ParametrosWhere);
        }

        public static List<GrupoFiscal> Listar()
        {
            List<GrupoFiscal> lista = new();

            // With no WHERE clause, deleted groups are listed too, highest code first.
            string sql = $"SELECT {Campos} ORDER BY {NomeTabela}.{Ext.CodigoGrupoFiscal} DESC";

            try
            {
                DataTable dTable = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow row in dTable.Rows)
                    lista.Add(Definir(row));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return lista;
        }

        public static List<GrupoFiscalMin> ListarMin()
        {
            List<GrupoFiscalMin> lista = new();

            // The filter runs in SQL, so it tests the column for NULL rather than comparing it
            // with MinValue.
            string sql = $"SELECT {CamposMin} WHERE {NomeTabela}.DataHoraExclusao is null";

            try
            {
                DataTable dTable = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow row in dTable.Rows)
                    lista.Add(DefinirMin(row));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return lista;
        }
    }
}
