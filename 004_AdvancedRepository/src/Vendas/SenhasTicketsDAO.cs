/*
 * Reads and writes the SenhasTickets table, which holds one password per date. Each row is mapped
 * to a SenhaTickets with DataSenha and Senha. Gravar and Excluir identify a row by DataSenha alone
 * through the Connection helpers. Listar returns every row ordered by date, and Recuperar returns
 * the row for one date. Both readers pass query errors to Auxiliar.RecuperarErro instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;

namespace Advanced.Repository.Vendas
{
	// Data Access Object para tabela SenhasTickets
	public class SenhasTicketsDAO
	{
		public static string NomeTabela { get; } = "SenhasTickets";
		/// <summary>
		/// Includes the FROM clause, so queries are built as "SELECT " + Campos, which gives
		/// "SELECT SenhasTickets.* FROM SenhasTickets".
		/// </summary>
		private static string Campos { get; } = NomeTabela + ".*" + " FROM " + NomeTabela;

		private static SenhaTickets Definir(DataRow dr)
		{
			return new()
			{
				DataSenha = Auxiliar.IsDate(dr["DataSenha"].ToString()),
				Senha = dr["Senha"].ToString()
			};
		}

		// Método para gravar
		public static bool Gravar(SenhaTickets model)
		{
			// The date alone is the key, so there is one password per DataSenha.
			Dictionary<string, object> filtro = new()
			{
				{ "DataSenha", model.DataSenha}
			};
			Dictionary<string, object> campos = new()
			{
				{ "DataSenha", model.DataSenha},
				{ "Senha", model.Senha}
			};

			return Connection.GravarRegistro(NomeTabela, filtro, campos);
		}

		// Método para excluir
		public static bool Excluir(SenhaTickets model)
		{
			Dictionary<string, object> filtro = new()
			{
				{ "DataSenha", model.DataSenha}
			};

			return Connection.ExcluirRegistro(NomeTabela, filtro, true);
		}

		// Método para listar
		public static List<SenhaTickets> Listar()
		{
			List<SenhaTickets> senhas = [];
			string cmdFindAll = "SELECT " + Campos + " ORDER BY " + NomeTabela + "." + nameof(SenhaTickets.DataSenha) + " ASC";

			try
			{
				DataTable mtDt = (DataTable)Connection.ExecutarComando(cmdFindAll, Connection.TipoComando.ExecuteDataTable);
				foreach (DataRow dr in mtDt.Rows)
				{
					senhas.Add(Definir(dr));
				}
			}
			catch (Exception errMessageErroCatch)
			{
				Auxiliar.RecuperarErro(errMessageErroCatch);
			}
			// On a query error the list holds only the rows read before the failure, and may be
			// empty.
			return senhas;
		}

		// Método para recuperar pela data
		public static SenhaTickets Recuperar(DateTime data)
		{
			SenhaTickets senha = new();
			// The date is written into the SQL text through Connection.Adt rather than passed as a
			// parameter.
			string cmdFindCodigo = $"SELECT {Campos} WHERE {NomeTabela}.{nameof(SenhaTickets.DataSenha)} = {Connection.Adt(data)}";

			try
			{
				DataTable dt = (DataTable)Connection.ExecutarComando(cmdFindCodigo, Connection.TipoComando.ExecuteDataTable);

				// Only the first matching row is used. When no row matches, or when an error
				// occurs, an empty SenhaTickets is returned instead of null.
				if (dt.Rows.Count > 0)
				{
					senha = Definir(dt.Rows[0]);
				}
			}
			catch (Exception errMessageErroCatch)
			{
				Auxiliar.RecuperarErro(errMessageErroCatch);
			}
			return senha;
		}

		public SenhasTicketsDAO()
		{
		}
	}
}
