/*
 * Reads and writes card operators in the Operadoras table through the shared Connection helper,
 * mapping rows to Operadora or OperadoraMin. Soft deletion works as for payment methods: a null
 * DataHoraExclusao marks a row as active, and Excluir and Liberar change both the row and the
 * model passed in. The link table FormasPagamentoOperadoras, filled by FormasPagamentoDAO, is
 * joined here to list the operators of one payment method.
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
using static Advanced.Domain.Entities.Financeiro.Operadora;

namespace Advanced.Repository.Financeiro
{
    public class OperadorasDAO
	{
		public static string NomeTabela { get; } = "Operadoras";

		private static string CamposMin { get; } = $@"{NomeTabela}.{OperadoraC.CodigoOperadora}, {NomeTabela}.{OperadoraC.NomeOperadora} FROM {NomeTabela}";

		/// <summary>
		/// Left-joins users under the UsuarioExclusao alias so the deleting user's name comes back
		/// as a column that Definir reads; rows never deleted still appear.
		/// </summary>
		private static string Campos { get; } = $@"
{NomeTabela}.*,
            {Tabelas.UsuarioExclusao}.{UsuarioC.NomeUsuario} Nome{Tabelas.UsuarioExclusao}
FROM {NomeTabela}
			LEFT JOIN {UsuariosDAO.NomeTabela} {Tabelas.UsuarioExclusao} ON  {Tabelas.UsuarioExclusao}.{UsuarioC.CodigoUsuario} = {NomeTabela}.Registro{Tabelas.UsuarioExclusao}";

		/// <summary>
		/// Expects the columns produced by Campos, including the joined user-name column and
		/// TaxaOperadora.
		/// </summary>
		private static Operadora Definir(DataRow dr)
        {
            Operadora Model = new Operadora
            {
                CodigoOperadora = dr[OperadoraC.CodigoOperadora].ToString().IsInt(),
                NomeOperadora = dr[OperadoraC.NomeOperadora].ToString(),
                DataHoraExclusao = dr[OperadoraC.DataHoraExclusao].ToString().IsDate(),
                UsuarioExclusao = new UsuarioMin() { NomeUsuario = dr["Nome" + Tabelas.UsuarioExclusao.ToString()].ToString() },
                TaxaOperadora = dr[OperadoraC.TaxaOperadora].ToString().IsDecimal(),
            };

            // IsExcluido is set only when the deletion time parses to something other than
            // MinValue; otherwise it keeps the model's default.
            if (Model.DataHoraExclusao != DateTime.MinValue)
            {
                Model.IsExcluido = true;
            }

            return Model;
        }

        private static OperadoraMin DefinirMin(DataRow dr)
        {
            OperadoraMin Model = new OperadoraMin
            {
                CodigoOperadora = dr[OperadoraC.CodigoOperadora].ToString().IsInt(),
                NomeOperadora = dr[OperadoraC.NomeOperadora].ToString(),
            };

            return Model;
        }

        /// <summary>
        /// Writes only the name and the tax; deletion fields are changed only through Excluir and
        /// Liberar.
        /// </summary>
        public static bool Gravar(Operadora model, bool isGravarLog = true)
        {
            Dictionary<string, object> parametroesWhere = new Dictionary<string, object>
            {
                { OperadoraC.CodigoOperadora, model.CodigoOperadora },
            };

            Dictionary<string, object> parametroesUpdate = new Dictionary<string, object>();

            // A code of 0 stays out of the written columns but is still used as the WHERE key.
            if (model.CodigoOperadora > 0)
            {
                parametroesUpdate.Add(OperadoraC.CodigoOperadora, model.CodigoOperadora);
            }

            parametroesUpdate.Add(OperadoraC.NomeOperadora, model.NomeOperadora);
            parametroesUpdate.Add(OperadoraC.TaxaOperadora, model.TaxaOperadora);

            return Connection.GravarRegistro(NomeTabela, parametroesWhere, parametroesUpdate, isGravarLog);
        }

        /// <summary>
        /// Marks the passed model as deleted by the current session user before asking Connection
        /// to soft-delete the row.
        /// </summary>
        public static bool Excluir(Operadora model)
        {
            Dictionary<string, object> parametroesWhere = new Dictionary<string, object>
            {
                { OperadoraC.CodigoOperadora, model.CodigoOperadora },
            };

            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabela, parametroesWhere);
        }

        /// <summary>
        /// Clears the model's deletion state and has Connection reactivate the row.
        /// </summary>
        public static bool Liberar(Operadora model)
        {
            Dictionary<string, object> parametroesWhere = new Dictionary<string, object>
            {
                { OperadoraC.CodigoOperadora, model.CodigoOperadora },
            };

            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, parametroesWhere);
        }

        public static List<Operadora> Listar()
        {
            List<Operadora> lista = new List<Operadora>();

            // Includes deleted operators, newest code first; callers use IsExcluido to tell them
            // apart.
            string SQL = $"SELECT {Campos} ORDER BY {NomeTabela}.{OperadoraC.CodigoOperadora} DESC";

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

		/// <summary>
		/// Lista as operadoras pelo codigo da forma de pagamento
		/// </summary>
		/// <param name="codigoFormaPagamento">codigo da forma de pagamento</param>
		/// <returns>lista de operadoras</returns>
		public static List<OperadoraMin> ListarMinPorFormaPagamento(int codigoFormaPagamento)
        {
            List<OperadoraMin> lista = new List<OperadoraMin>();

            // The INNER JOIN keeps only operators linked to the given payment method, and the
            // filter drops deleted operators.
            string SQL = $@"SELECT {CamposMin} 
            INNER JOIN FormasPagamentoOperadoras fpo ON fpo.RegistroFormaPagamento = {codigoFormaPagamento} AND fpo.RegistroOperadora = CodigoOperadora
            WHERE {NomeTabela}.DataHoraExclusao is Null";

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

        #region VALORES OPERADORAS
        public static Operadora RecuperarPorFormaPagamento()
		{
			Operadora model = new Operadora();

			string SQL = $"SELECT {Campos} ORDER BY {NomeTabela}.{OperadoraC.CodigoOperadora} DESC";

			try
			{
				DataTable dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable);

			}
			catch (Exception ex)
			{
				ex.RecuperarErro();
			}
			return model;
		}


        #endregion

        #region ALIMENTARE UTILITIES

        /// <summary>
        /// Uses the full Campos join but maps only the code and name, tagging each active operator
        /// with the configured Alimentare company code.
        /// </summary>
        public static List<OperadoraVellaVik> ListarAlimentare()
        {
            List<OperadoraVellaVik> lista = new List<OperadoraVellaVik>();

            string SQL = $@"SELECT {Campos} WHERE {NomeTabela}.DataHoraExclusao is null";

            try
            {
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable)).Rows)
                {
                    OperadoraVellaVik model = new OperadoraVellaVik
                    {
                        RegistroEmpresa = Configuracao.CodigoEmpresaAlimentare,
                        CodigoOperadora = dr["CodigoOperadora"].ToString().IsInt(),
                        NomeOperadora = dr["NomeOperadora"].ToString(),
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
		#endregion

		public static OperadoraMin RecuperarMin(int? codigoOperadora)
		{
			OperadoraMin model = new OperadoraMin();

			// Null and 0 return an empty model without querying.
			if (codigoOperadora == null || codigoOperadora == 0) return model;

            string SQL = $"SELECT {CamposMin} WHERE {OperadoraC.CodigoOperadora} = {codigoOperadora}";

            try
			{
				DataTable dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable);

				// If several rows matched, the last one overwrites the earlier ones; with none,
				// the empty model is returned.
				foreach (DataRow dr in dt.Rows)
				{
					model = DefinirMin(dr);
				}
			}
			catch (Exception ex)
			{
				ex.RecuperarErro();
			}
			return model;
		}
	}
}
