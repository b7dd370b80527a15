/*
 * Reads and writes payment methods in the FormasPagamento table through the shared Connection
 * helper, turning each result row into a FormaPagamento or FormaPagamentoMin model. Full reads go
 * through Definir, which uses the Campos join to get the name of the user who deleted a row. Short
 * reads go through DefinirMin, using only the code and the name. Deletion is a soft delete: rows
 * with a null DataHoraExclusao count as active, and Excluir and Liberar change both the database
 * row and the model passed in. Links to card operators are kept in FormasPagamentoOperadoras,
 * which is read here and by OperadorasDAO.ListarMinPorFormaPagamento.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Advanced.Domain.Entities.Financeiro.FormaPagamento;

namespace Advanced.Repository.Financeiro
{
    public class FormasPagamentoDAO
	{
		public static string NomeTabela { get; } = "FormasPagamento";

		/// <summary>
		/// Selects only the code and the name and ends with its own FROM, so callers append just a
		/// WHERE clause after it.
		/// </summary>
		private static string CamposMin { get; } = $@"{NomeTabela}.{FormaPagamentoC.CodigoFormaPagamento}, {NomeTabela}.{FormaPagamentoC.NomeFormaPagamento} FROM {NomeTabela}";

		/// <summary>
		/// Left-joins the users table under the UsuarioExclusao alias, so rows that were never
		/// deleted are still returned; the deleting user's name comes back in the column named
		/// "Nome" plus that alias, which Definir reads.
		/// </summary>
		private static string Campos { get; } = $@"
{NomeTabela}.*,
            {Tabelas.UsuarioExclusao}.{UsuarioC.NomeUsuario} Nome{Tabelas.UsuarioExclusao}
FROM {NomeTabela}
			LEFT JOIN {UsuariosDAO.NomeTabela} {Tabelas.UsuarioExclusao} ON  {Tabelas.UsuarioExclusao}.{UsuarioC.CodigoUsuario} = {NomeTabela}.Registro{Tabelas.UsuarioExclusao}";

        /// <summary>
        /// Counts the rows in notasfiscaispagamentos that reference this payment method; a result
        /// above zero means invoices already use it.
        /// </summary>
        public static int VerificarQuantidadeExistenteNF(int codigoformapagamento)
        {
			return Convert.ToInt32(Connection.ExecutarComando($@"SELECT ifnull( COUNT(RegistroFormaPagamento),0)
                          FROM notasfiscaispagamentos WHERE RegistroFormaPagamento = {codigoformapagamento}", Connection.TipoComando.ExecuteScalar, false));
        }

        /// <summary>
        /// Needs the full Campos column set, including the joined deleting-user name column; a row
        /// selected through CamposMin would lack these columns.
        /// </summary>
        private static FormaPagamento Definir(DataRow dr)
        {
			FormaPagamento model = new FormaPagamento
            {
				CodigoFormaPagamento = dr[FormaPagamentoC.CodigoFormaPagamento].ToString().IsInt(),
				NomeFormaPagamento = dr[FormaPagamentoC.NomeFormaPagamento].ToString(),
				DataHoraExclusao = dr[FormaPagamentoC.DataHoraExclusao].ToString().IsDate(),
                UsuarioExclusao = new UsuarioMin() { NomeUsuario = dr["Nome" + Tabelas.UsuarioExclusao.ToString()].ToString() },
                isConvenio = dr[FormaPagamentoC.isConvenio].ToString().IsBool(),
                NaoExportar = dr[FormaPagamentoC.NaoExportar].ToString().IsBool(),
                OcultarNaFrenteCaixa = dr[FormaPagamentoC.OcultarNaFrenteCaixa].ToString().IsBool(),

				#region NOTAS FISCAIS
				TipoFormaPagamentoNF = dr[FormaPagamentoNF.TipoFormaPagamentoNF].ToString(),
                Atalho = dr[FormaPagamentoC.Atalho].ToString()
				#endregion

			};

            // A row counts as deleted only if its deletion timestamp parses to something other
            // than DateTime.MinValue.
            model.IsExcluido = model.DataHoraExclusao != DateTime.MinValue;

            return model;
        }

        private static FormaPagamentoMin DefinirMin(DataRow dr)
        {
            FormaPagamentoMin model = new FormaPagamentoMin
            {
                CodigoFormaPagamento = dr[FormaPagamentoC.CodigoFormaPagamento].ToString().IsInt(),
                NomeFormaPagamento = dr[FormaPagamentoC.NomeFormaPagamento].ToString(),
            };

            return model;
        }

        public static bool Gravar(FormaPagamento model, bool hasGravarLog = true)
        {
            // The WHERE key always carries the code, even when it is 0, and that decides which
            // record GravarRegistro targets.
            Dictionary<string, object> parametroesWhere = new Dictionary<string, object>
            {
                { FormaPagamentoC.CodigoFormaPagamento, model.CodigoFormaPagamento },
            };

            Dictionary<string, object> parametroesUpdate = new Dictionary<string, object>();

            // The code goes into the written columns only when it is positive, so a model with
            // code 0 never writes 0 as its key value.
            if (model.CodigoFormaPagamento > 0)
            {
                parametroesUpdate.Add(FormaPagamentoC.CodigoFormaPagamento, model.CodigoFormaPagamento);
            }

            parametroesUpdate.Add(FormaPagamentoC.NomeFormaPagamento, model.NomeFormaPagamento);
            parametroesUpdate.Add(FormaPagamentoC.isConvenio, model.isConvenio);
            parametroesUpdate.Add(FormaPagamentoC.NaoExportar, model.NaoExportar);
            parametroesUpdate.Add(FormaPagamentoC.OcultarNaFrenteCaixa, model.OcultarNaFrenteCaixa);

			#region NOTAS FISCAIS
			parametroesUpdate.Add(FormaPagamentoNF.TipoFormaPagamentoNF, model.TipoFormaPagamentoNF);
			#endregion

            #region VALORES OPERADORAS
            parametroesUpdate.Add(FormaPagamentoC.Atalho, model.Atalho);
            #endregion

			// Deletion fields are written only for a model marked as deleted; for an active model
			// they are left out of the write entirely.
			if (model.IsExcluido)
            {
                // Keeps an existing deletion time and stamps the current time only when none is
                // set, e.g. IsExcluido true with DataHoraExclusao at MinValue is written as
                // DateTime.Now. The deleting user is always the current session user from
                // Parametros.
                parametroesUpdate.Add(FormaPagamentoC.DataHoraExclusao, model.DataHoraExclusao != DateTime.MinValue ? model.DataHoraExclusao : DateTime.Now);
                parametroesUpdate.Add($"Registro{Tabelas.UsuarioExclusao}", Domain.Entities.Parametros.Usuario.CodigoUsuario);
            }

            return Connection.GravarRegistro(NomeTabela, parametroesWhere, parametroesUpdate, hasGravarLog);
        }

        /// <summary>
        /// Updates the passed model in memory so the caller sees the deleted state, deletion time
        /// and user name without reloading; the database change is left to
        /// Connection.ExcluirRegistro.
        /// </summary>
        public static bool Excluir(FormaPagamento model)
        {
            Dictionary<string, object> parametroesWhere = new Dictionary<string, object>
            {
                { FormaPagamentoC.CodigoFormaPagamento, model.CodigoFormaPagamento },
            };

            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabela, parametroesWhere);
        }

        /// <summary>
        /// Reverses Excluir on the model, clearing the deletion time back to MinValue and the user
        /// name to empty, then has Connection.LiberarRegistro reactivate the row.
        /// </summary>
        public static bool Liberar(FormaPagamento model)
        {
            Dictionary<string, object> parametroesWhere = new Dictionary<string, object>
            {
                { FormaPagamentoC.CodigoFormaPagamento, model.CodigoFormaPagamento },
            };

            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, parametroesWhere);
        }

        public static List<FormaPagamento> Listar(bool isSomenteAtivas = false)
        {
            List<FormaPagamento> lista = new List<FormaPagamento>();

            string SQL = $"SELECT " + Campos;

            // The filter goes after the LEFT JOIN that Campos ends with, so it applies to the
            // payment method's own deletion column.
            if (isSomenteAtivas)
            {
                SQL += $" WHERE " + NomeTabela + ".DataHoraExclusao is null";
            }

            SQL += $" ORDER BY {NomeTabela}.{FormaPagamentoC.CodigoFormaPagamento} DESC";

            // Any failure is passed to RecuperarErro and the rows gathered so far are returned, so
            // callers receive a list, possibly empty, and no exception.
            try
			{
				foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable)).Rows)
				{
					lista.Add(Definir(dr));
				}
			}
			catch (Exception ex)
			{
				ex.RecuperarErro();
			}
			return lista;
		}

		public static List<FormaPagamentoMin> ListarMin()
		{
			List<FormaPagamentoMin> lista = new List<FormaPagamentoMin>();

			// Returns only active methods, with no ORDER BY.
			string SQL = $"SELECT {CamposMin} WHERE {NomeTabela}.DataHoraExclusao is Null";

			try
			{
				foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable)).Rows)
				{
					lista.Add(DefinirMin(dr));
				}
			}
			catch (Exception ex)
			{
				ex.RecuperarErro();
			}
			return lista;
		}

		public static FormaPagamentoMin RecuperarMin(int? codigoFormaPagamento)
		{
			FormaPagamentoMin model = new FormaPagamentoMin();

			// Null and 0 both short-circuit to an empty model with no query.
			if (codigoFormaPagamento == null || codigoFormaPagamento == 0) return model;

            string SQL = $"SELECT {CamposMin} WHERE {NomeTabela}.{nameof(FormaPagamentoC.CodigoFormaPagamento)} = {codigoFormaPagamento}";

            try
			{
				DataTable dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable);

				// With no match the empty model is returned; with several matches only the first
				// row is used.
				if (dt.Rows.Count > 0)
				{
					model = DefinirMin(dt.Rows[0]);
				}
			}
			catch (Exception ex)
			{
				ex.RecuperarErro();
			}
			return model;
		}


		#region NOTAS FISCAIS

		/// <summary>
		/// Looks up a payment method by its invoice payment-type value and not by its code.
		/// </summary>
		public static FormaPagamentoMin RecuperarMin(string tipoFormaPagamentoNF)
		{
			FormaPagamentoMin model = new FormaPagamentoMin();

            // The value is escaped with MySqlHelper before it is placed inside quotes in the SQL;
            // a null input becomes an empty string to compare against.
            string tipoFormaPagamentoNFSeguro = tipoFormaPagamentoNF == null ? string.Empty : MySqlHelper.EscapeString(tipoFormaPagamentoNF);

            string SQL = $"SELECT {CamposMin} WHERE {NomeTabela}.{nameof(FormaPagamentoNF.TipoFormaPagamentoNF)} = '{tipoFormaPagamentoNFSeguro}'";

            try
			{
				DataTable dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable);

				if (dt.Rows.Count > 0)
				{
					model = DefinirMin(dt.Rows[0]);
				}
			}
			catch (Exception ex)
			{
				ex.RecuperarErro();
			}
			return model;
		}
		#endregion

		#region VALORES OPERADORAS
		/// <summary>
		/// Lists every active payment method and flags those linked to the given operator, for a
		/// pick list.
		/// </summary>
		public static List<FormaPagamento> ListarFormasPagamentoOperadoras(int codigoOperadora)
		{
			List<FormaPagamento> lista = new List<FormaPagamento>();

			// The LEFT JOIN keeps methods with no link; for those, RegistroFormaPagamento, aliased
			// as IsMarcado, comes back null.
			string SQL = @$"SELECT CodigoFormaPagamento, NomeFormaPagamento, RegistroFormaPagamento IsMarcado FROM FormasPagamento
                LEFT JOIN FormasPagamentoOperadoras ON RegistroOperadora = {codigoOperadora} 
                    AND RegistroFormaPagamento = CodigoFormaPagamento 
                WHERE FormasPagamento.DataHoraExclusao is null ORDER BY FormasPagamento.CodigoFormaPagamento DESC";

            try
			{
				foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable)).Rows)
				{
					FormaPagamento model = new FormaPagamento
					{
						CodigoFormaPagamento = dr["CodigoFormaPagamento"].ToString().IsInt(),
						NomeFormaPagamento = dr["NomeFormaPagamento"].ToString(),
						IsMarcado = Convert.ToBoolean(dr["IsMarcado"].ToString().IsInt()),
					};

					lista.Add(model);
				}
			}
			catch (Exception ex)
			{
				ex.RecuperarErro();
			}
			return lista;
		}

		/// <summary>
		/// Replaces the operator's whole set of links: every existing row for the operator is
		/// removed first, then one row is written for each method in the list.
		/// </summary>
		public static bool GravarFormasPagamentoOperadoras(List<FormaPagamento> listaFormasPagamento,int codigoOperadora)
		{
			Dictionary<string, object> parametroesWhere = new Dictionary<string, object>
			{
				{"RegistroOperadora",codigoOperadora},
			};

			Connection.ExcluirRegistro("FormasPagamentoOperadoras", parametroesWhere, true, 0);

			// Only the result of the last write is returned, so an empty list gives false even
			// though the delete still ran.
			bool isSucesso = false;

			foreach (var item in listaFormasPagamento)
			{
				isSucesso = GravarFormaPagamentoOperadora(item.CodigoFormaPagamento, codigoOperadora);
			}

			return isSucesso;
		}

		/// <summary>
		/// The same pair of values serves as the WHERE key and as the written columns, so
		/// GravarRegistro targets the one link row for this method and operator.
		/// </summary>
		public static bool GravarFormaPagamentoOperadora(int codigoFormaPagamento, int codigoOperadora)
		{
			Dictionary<string, object> parametroesWhere = new Dictionary<string, object>
			{
				{"RegistroFormaPagamento",codigoFormaPagamento},
				{"RegistroOperadora",codigoOperadora},
			};

			Dictionary<string, object> parametroesUpdate = new Dictionary<string, object>
			{
				{"RegistroFormaPagamento",codigoFormaPagamento},
				{"RegistroOperadora",codigoOperadora},
			};

			bool isSucesso = Connection.GravarRegistro("FormasPagamentoOperadoras", parametroesWhere, parametroesUpdate);

			return isSucesso;
		}

        #endregion

        #region ALIMENTARE UTILITIES

        /// <summary>
        /// Builds the export list for Alimentare: active methods not flagged NaoExportar, each
        /// tagged with the configured company code.
        /// </summary>
        public static List<FormaPagamentoVellaVik> ListarAlimentare()
        {
            List<FormaPagamentoVellaVik> lista = new List<FormaPagamentoVellaVik>();

            string SQL = @$"SELECT CodigoFormaPagamento, NomeFormaPagamento, isConvenio, NaoExportar FROM FormasPagamento WHERE DataHoraExclusao is null AND NaoExportar = 0";

            try
            {
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable)).Rows)
                {
                    FormaPagamentoVellaVik model = new FormaPagamentoVellaVik
                    {
                        RegistroEmpresa = Configuracao.CodigoEmpresaAlimentare,
                        CodigoFormaPagamento = dr["CodigoFormaPagamento"].ToString().IsInt(),
                        NomeFormaPagamento = dr["NomeFormaPagamento"].ToString(),
                        isConvenio = dr["isConvenio"].ToString().IsInt(),
                        NaoExportar = dr["NaoExportar"].ToString().IsInt(),
                    };

                    // Runs one extra query per payment method to collect the codes of its linked
                    // active operators.
                    model.Operadoras = OperadorasDAO.ListarMinPorFormaPagamento(model.CodigoFormaPagamento).Select(x => x.CodigoOperadora).ToList();

                    lista.Add(model);
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro();
            }
            return lista;
        }
		#endregion

	}
}
