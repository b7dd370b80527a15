/*
 * Manages Credenciadoras records with soft deletion. Reads join the users table to bring back the
 * name of whoever deleted a row, and Definir converts each row, formatting the CNPJ and parsing
 * the rates as decimals. Gravar, Excluir and Liberar write through Connection, and the last two
 * also update the passed model. Listar filters out deleted or disabled rows unless asked for all.
 * Both Recuperar overloads return only enabled rows and fall back to an empty Credenciadora when
 * nothing is found or a query fails.
 */
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Fiscal
{
    public class CredenciadorasDAO
    {
        static public string NomeTabela { get; } = "Credenciadoras";

        /// <summary>
        /// Builds "Credenciadoras.*, &lt;alias&gt;.&lt;name column&gt; Nome&lt;alias&gt; FROM
        /// Credenciadoras LEFT JOIN &lt;users table&gt; &lt;alias&gt; ON ...", with the users table
        /// aliased by the UsuarioExclusao name. The LEFT JOIN keeps rows with no deleting user,
        /// whose name then comes back null.
        /// </summary>
        static private string Campos { get; } = NomeTabela + ".*," +
                "\r\n            " + CredenciadoraExt.UsuarioExclusao + "." + CredenciadoraExt.NomeUsuario + " Nome" + CredenciadoraExt.UsuarioExclusao +
                "\r\n        FROM " + NomeTabela +
                "\r\n            LEFT JOIN " + UsuariosDAO.NomeTabela + " " + CredenciadoraExt.UsuarioExclusao + " ON  " +
                                            CredenciadoraExt.UsuarioExclusao + "." + CredenciadoraExt.CodigoUsuario + " = " +
                                                NomeTabela + "." + CredenciadoraExt.RegistroUsuarioExclusao + "";

        private static Credenciadora Definir(DataRow dr)
        {
            Credenciadora model = new();

            Credenciadora definirMapeamento()
            {
                return new()
                {
                    CodigoCredenciadora = Auxiliar.IsInt(dr[CredenciadoraExt.CodigoCredenciadora].ToString()),
                    CodigoAutorizacao = dr[CredenciadoraExt.CodigoAutorizacao].ToString(),
                    NomeEmpresa = dr[CredenciadoraExt.NomeEmpresa].ToString(),
                    Cnpj = Auxiliar.FormatarCpfCnpj(dr[CredenciadoraExt.Cnpj].ToString()),
                    DataHoraExclusao = Auxiliar.IsDate(dr[CredenciadoraExt.DataHoraExclusao].ToString()),
                    Habilitado = Auxiliar.IsBool(dr[CredenciadoraExt.Habilitado].ToString()),
                    UsuarioExclusao = new Domain.Entities.Cadastros.UsuarioMin()
                    {
                        NomeUsuario = dr[CredenciadoraExt.NomeUsuarioExclusao].ToString()
                    },
                    TaxaCredenciadoraCredito = Auxiliar.IsDecimal(dr[CredenciadoraExt.TaxaCredenciadoraCredito].ToString()),
                    TaxaCredenciadoraDebito = Auxiliar.IsDecimal(dr[CredenciadoraExt.TaxaCredenciadoraDebito].ToString())
                };
            }

            model = definirMapeamento();
            return model;
        }

        public static bool Gravar(Credenciadora model, bool isGravarLog = true)
        {
            Dictionary<string, object> ParametrosWhere = new();
            ParametrosWhere.Add(CredenciadoraExt.CodigoCredenciadora, model.CodigoCredenciadora);

            Dictionary<string, object> ParametrosSet = new();
            // A code of 0 stays the WHERE key but is left out of the written columns. A positive
            // code is written as well.
            if (model.CodigoCredenciadora > 0)
                ParametrosSet.Add(CredenciadoraExt.CodigoCredenciadora, model.CodigoCredenciadora);

            ParametrosSet.Add(CredenciadoraExt.NomeEmpresa, model.NomeEmpresa);
            ParametrosSet.Add(CredenciadoraExt.Cnpj, model.Cnpj);
            ParametrosSet.Add(CredenciadoraExt.Habilitado, model.Habilitado);
            ParametrosSet.Add(CredenciadoraExt.TaxaCredenciadoraCredito, model.TaxaCredenciadoraCredito);
            ParametrosSet.Add(CredenciadoraExt.TaxaCredenciadoraDebito, model.TaxaCredenciadoraDebito);

            return Connection.GravarRegistro(NomeTabela, ParametrosWhere, ParametrosSet, isGravarLog);
        }

        public static bool Excluir(Credenciadora model)
        {
            Dictionary<string, object> ParametrosWhere = new();
            ParametrosWhere.Add(CredenciadoraExt.CodigoCredenciadora, model.CodigoCredenciadora);

            // The model is updated in memory to match the deletion, stamped with the current time
            // and the logged-in user from Parametros.Usuario. That user's code also goes to
            // ExcluirRegistro.
            model.DataHoraExclusao = DateTime.Now;
            model.Habilitado = false;
            // UsuarioExclusao must not be null here; models built by Definir always have one.
            model.UsuarioExclusao.NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario;

            return Connection.ExcluirRegistro(NomeTabela, ParametrosWhere, false, Domain.Entities.Parametros.Usuario.CodigoUsuario);
        }

        public static bool Liberar(Credenciadora model)
        {
            Dictionary<string, object> ParametrosWhere = new();
            ParametrosWhere.Add(CredenciadoraExt.CodigoCredenciadora, model.CodigoCredenciadora);

            // DateTime.MinValue and an empty name restore the not-deleted state on the model;
            // Habilitado is left unchanged.
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;

            return Connection.LiberarRegistro(NomeTabela, ParametrosWhere);
        }

        public static List<Credenciadora> Listar(bool isListarTodas = false)
        {
            List<Credenciadora> lista = new();

            // With isListarTodas false, the query keeps only rows where DataHoraExclusao is null
            // and Habilitado = 1. Either way, the highest codes come first.
            string sql = $"SELECT {Campos} " + (isListarTodas ? string.Empty :
                        $"\r\n                             WHERE {NomeTabela}.{CredenciadoraExt.DataHoraExclusao} IS NULL " +
                        $"\r\n                                AND {NomeTabela}.{CredenciadoraExt.Habilitado} = 1 ") +
                        $"\r\n                             ORDER BY {NomeTabela}.{CredenciadoraExt.CodigoCredenciadora} DESC";

            try
            {
                DataTable dTable = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow row in dTable.Rows)
                {
                    lista.Add(Definir(row));
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return lista;
        }

        public static Credenciadora Recuperar(int id)
        {
            Credenciadora model = new Credenciadora();

            string sql = $"SELECT {Campos} " +
                        $"\r\n                            WHERE {NomeTabela}.{CredenciadoraExt.CodigoCredenciadora} = {id} " +
                        $"\r\n                                AND {NomeTabela}.{CredenciadoraExt.Habilitado} = 1 " +
                        $"\r\n                            ORDER BY {NomeTabela}.{CredenciadoraExt.CodigoCredenciadora} DESC LIMIT 1";

            try
            {
                DataTable dTable = (DataTable)Connection.ExecutarComando(sql);
                // If no enabled row has this id, Rows[0] throws; the catch passes the exception to
                // Auxiliar.RecuperarErro and the blank model is returned.
                model = Definir(dTable.Rows[0]);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return model;
        }

        public static Credenciadora Recuperar(string cnpj)
        {
            Credenciadora model = new Credenciadora();

            // Input that fails Auxiliar.IsCnpj skips the query and returns a blank model.
            if (Auxiliar.IsCnpj(cnpj))
            {
                string cnpjSemCaracteres = Auxiliar.RemoverCaracteresEspeciais(cnpj);
                // The cleaned CNPJ is inserted between quotes in the SQL text. Descending order
                // with LIMIT 1 keeps the match with the highest code.
                string sql = $"SELECT {Campos} " +
                            $"\r\n                            WHERE {NomeTabela}.{CredenciadoraExt.Cnpj} = '{cnpjSemCaracteres}' " +
                            $"\r\n                                AND {NomeTabela}.{CredenciadoraExt.Habilitado} = 1 " +
                            $"\r\n                            ORDER BY {NomeTabela}.{CredenciadoraExt.CodigoCredenciadora} DESC LIMIT 1";

                try
                {
                    DataTable dTable = (DataTable)Connection.ExecutarComando(sql);
                    model = Definir(dTable.Rows[0]);
                }
                catch (Exception ex)
                {
                    Auxiliar.RecuperarErro(ex);
                }
            }

            return model;
        }
    }
}
