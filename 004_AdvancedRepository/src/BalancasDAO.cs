/*
 * Maps rows of the Balancas table to Balanca and BalancaMin objects and passes writes for that
 * table to Connection. Reads prefix "SELECT" to the Campos or CamposMin fragments, which already
 * hold the FROM clause, so each query only appends WHERE or ORDER BY, and each returned row is
 * turned into an object by Definir or DefinirMin. Excluir and Liberar set the in-memory model's
 * deletion fields to match the call they make. On a read error, the exception goes to
 * Auxiliar.RecuperarErro and the method still returns whatever it has built so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository.Cadastros;

namespace Advanced.Repository
{
    public class BalancasDAO
    {
        public static string NomeTabela { get; } = "Balancas";
        /// <summary>
        /// Ends with the FROM clause and a LEFT JOIN to the users table aliased UsuarioExclusao, so
        /// a balance with no deleting user is still returned; its NomeUsuarioExclusao is then null,
        /// which ToString turns into an empty string.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*, 
        UsuarioExclusao.NomeUsuario NomeUsuarioExclusao 
        FROM {NomeTabela}
        LEFT JOIN {UsuariosDAO.NomeTabela} UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = {NomeTabela}.RegistroUsuarioExclusao";
        /// <summary>
        /// Has no join, so its rows lack NomeUsuarioExclusao and suit only DefinirMin.
        /// </summary>
        private static string CamposMin { get; } = $@"{NomeTabela}.* FROM {NomeTabela}";
        private static BalancaMin DefinirMin(DataRow dr) => new BalancaMin
        {
            CodigoBalanca = Auxiliar.IsInt(dr["CodigoBalanca"].ToString()),
            NomeBalanca = dr["NomeBalanca"].ToString()
        };
        /// <summary>
        /// Expects the columns produced by Campos; a row from CamposMin would fail on the
        /// NomeUsuarioExclusao lookup. The casts to Balanca.Modelo, Bits and Paridade accept
        /// whatever integer Auxiliar.IsInt returns, without checking that it is a defined member.
        /// </summary>
        private static Balanca Definir(DataRow dr)
        {
            Balanca model = new()
            {
                CodigoBalanca = Auxiliar.IsInt(dr["CodigoBalanca"].ToString()),
                NomeBalanca = dr["NomeBalanca"].ToString(), 
                IP = dr["IP"].ToString(), 
                ModeloBalanca = (Balanca.Modelo)Auxiliar.IsInt(dr["ModeloBalanca"].ToString()), 
                PortaBalanca = dr["PortaBalanca"].ToString(), 
                BitsBalanca = (Balanca.Bits)Auxiliar.IsInt(dr["BitsBalanca"].ToString()),
                ParidadeBalanca = (Balanca.Paridade)Auxiliar.IsInt(dr["ParidadeBalanca"].ToString()), 
                BaudRateBalanca = Auxiliar.IsInt(dr["BaudRateBalanca"].ToString()),
                isStopBit = Auxiliar.IsBool(dr["isStopBit"].ToString()),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new UsuarioMin()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                }
            };
            // Deletion state is derived from the timestamp, not from a separate column: any stored
            // DataHoraExclusao other than DateTime.MinValue marks the balance as deleted.
            if (!model.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                model.IsExcluido = true;
            }
            return model;
        }

        /// <summary>
        /// The model's deletion fields are changed before the database call and are left changed
        /// even if ExcluirRegistro returns false.
        /// </summary>
        public static bool Excluir(Balanca model)
        {
            var parametro = new Dictionary<string, object>
            {
                { "CodigoBalanca", model.CodigoBalanca }
            };
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;
            return Connection.ExcluirRegistro(NomeTabela, parametro, false);
        }

        public static bool Liberar(Balanca model)
        {
            var parametro = new Dictionary<string, object>
            {
                { "CodigoBalanca", model.CodigoBalanca }
            };
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;
            return Connection.LiberarRegistro(NomeTabela, parametro);
        }

        /// <summary>
        /// CodigoBalanca goes only in the key dictionary, never in the values, so it is not written
        /// as a column. The enums are stored as their integer values, which Definir casts back when
        /// reading.
        /// </summary>
        public static bool Gravar(Balanca model)
        {            
            var parametro = new Dictionary<string, object>
            {
                { "CodigoBalanca", model.CodigoBalanca }
            };
            var valores = new Dictionary<string, object>
            {
                { "NomeBalanca", model.NomeBalanca },
                { "IP", model.IP },
                { "ModeloBalanca", (int)model.ModeloBalanca },
                { "PortaBalanca", model.PortaBalanca },
                { "ParidadeBalanca", (int)model.ParidadeBalanca },
                { "BitsBalanca", (int)model.BitsBalanca },
                { "BaudRateBalanca", model.BaudRateBalanca },
                { "isStopBit", model.isStopBit }
            };
            return Connection.GravarRegistro(NomeTabela, parametro, valores);
        }

        public static List<Balanca> Listar()
        {
            var registros = new List<Balanca>();
            // No filter on DataHoraExclusao, so deleted balances are listed too, highest code
            // first.
            string query = $"SELECT {Campos} ORDER BY {NomeTabela}.CodigoBalanca DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    registros.Add(Definir(dr));
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; if Definir fails partway through, the caller gets
                // the rows added before the failure.
                Auxiliar.RecuperarErro(ex, true);
            }
            return registros;
        }

        public static List<BalancaMin> ListarMin()
        {
            var registros = new List<BalancaMin>();
            // No ORDER BY, so the row order is whatever the database returns.
            string query = $"SELECT {CamposMin}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    registros.Add(DefinirMin(dr));
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
            return registros;
        }

        /// <summary>
        /// Returns a new, empty Balanca rather than null when no row matches or the query fails.
        /// </summary>
        public static Balanca Recuperar(int codigoBalanca)
        {
            var model = new Balanca();
            string query = $"SELECT {Campos} WHERE {NomeTabela}.CodigoBalanca = {codigoBalanca}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                {
                    model = Definir(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
            return model;
        }
    }
}
