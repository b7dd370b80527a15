/*
 * Reads and writes the Contas table, whose rows hold amounts owed or due, each tied to an entity,
 * an account plan and possibly a sale, and relates them to their payment documents in
 * ContasDocumentos. Query methods build SQL text, add a filter clause only for each argument that
 * is not zero or DateTime.MinValue, run it through Connection.ExecutarComando as a DataTable, and
 * map rows with DefinirAcertoConta or Definir. Write methods pass column/value dictionaries to
 * Connection.GravarRegistro, ExcluirRegistro or LiberarRegistro. Every query method catches
 * exceptions, hands them to Auxiliar.RecuperarErro and returns what it has so far: a partial or
 * empty list, a blank Conta, zero or null.
 */
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository.Financeiro
{
    /// <summary>
    /// Holds only static members, so there is no instance state and every call builds its own SQL.
    /// </summary>
    public class ContasDAO
    {
        #region Geral
        /// <summary>
        /// Table name used in every SQL string and write call in this class, as the other
        /// repositories' NomeTabela values are used here for joins.
        /// </summary>
        public static string NomeTabela { get; } = "Contas";

        /// <summary>
        /// Select list plus the FROM and LEFT JOIN clauses, so callers write "SELECT {Campos} WHERE
        /// ...". The literal interpolations only insert that text. The users table is aliased
        /// UsuarioExclusao to get the name of whoever deleted the row. Left joins keep accounts
        /// whose entity, plan or user is missing, with null names. Definir reads each column
        /// selected here, so a column it needs must come from Contas.* or these joins.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*, 
            {EntidadesDAO.NomeTabela}.{"NomeEntidade"}, 
            {EntidadesDAO.NomeTabela}.{"TipoEntidade"}, 
            {PlanosContasDAO.NomeTabela}.{"NomePlanoConta"}, 
            {"UsuarioExclusao"}.{"NomeUsuario"} 
        FROM {NomeTabela}
        LEFT JOIN {EntidadesDAO.NomeTabela} ON {EntidadesDAO.NomeTabela}.{"CodigoEntidade"} = {NomeTabela}.RegistroEntidade
        LEFT JOIN {PlanosContasDAO.NomeTabela} ON {PlanosContasDAO.NomeTabela}.{"CodigoPlanoConta"} = {NomeTabela}.RegistroPlanoConta
        LEFT JOIN {UsuariosDAO.NomeTabela} {"UsuarioExclusao"} ON {"UsuarioExclusao"}.CodigoUsuario = {NomeTabela}.RegistroUsuarioExclusao";

        #endregion

        #region Conversão

        /// <summary>
        /// Lists accounts that still have a balance left to settle. A zero tipoConta,
        /// codigoEntidade or tipoEntidade, or a MinValue date, leaves that filter out.
        /// </summary>
        public static List<Domain.Entities.Financeiro.AcertoConta> ListarContasAcerto(int tipoConta, int codigoEntidade, DateTime dataInicial, DateTime dataFinal, bool isSomenteComSaida, int tipoEntidade = 0)
        {
            List<Domain.Entities.Financeiro.AcertoConta> l = new List<Domain.Entities.Financeiro.AcertoConta>();
            // Valor here is the remaining balance, not the original amount. Deleted documents are
            // filtered inside the subquery before the join, and ifnull gives accounts with no
            // documents their full value. Example: an account of 100 with documents of 30 and 20
            // yields 50.
            string sql = $@"SELECT Contas.CodigoConta, Contas.NumeroDocumento, Contas.Observacao, 
                                    Contas.DataConta, Contas.DataVencimento, Contas.RegistroSaida, 
                                    Contas.TipoConta, Contas.Valor - SUM(ifnull(ContasDocumentos.Valor,0)) as Valor, 
                                    Entidades.NomeEntidade, Entidades.TipoEntidade, Contas.RegistroEntidade, Contas.isPodeEditar
                            FROM Contas
                            LEFT JOIN (SELECT Valor, RegistroConta FROM ContasDocumentos WHERE DataHoraExclusao is null) as ContasDocumentos 
                                ON Contas.CodigoConta = ContasDocumentos.RegistroConta
                            LEFT JOIN Entidades 
                                ON Contas.RegistroEntidade = Entidades.CodigoEntidade
                            WHERE Contas.DataHoraExclusao is null";

            // Each filter is appended to the WHERE clause, so all of them must be added before the
            // GROUP BY text below.
            if (!tipoConta.Equals(0))
                sql += $" AND Contas.TipoConta = {tipoConta}";

            if (!codigoEntidade.Equals(0))
                sql += $" AND Contas.RegistroEntidade = {codigoEntidade}";

            // Both date bounds compare DataConta, the account date, not the due date; each bound
            // works on its own.
            if (!dataInicial.Equals(DateTime.MinValue))
                sql += " AND Contas.DataConta >= " + Connection.Adt(dataInicial);

            if (!dataFinal.Equals(DateTime.MinValue))
                sql += " AND Contas.DataConta <= " + Connection.Adt(dataFinal);

            // Keeps only accounts linked to a sale record.
            if (isSomenteComSaida)
                sql += " AND Contas.RegistroSaida > 0";

            if (tipoEntidade > 0)
                sql += $" AND Entidades.TipoEntidade = {tipoEntidade}";

            // Both sides are truncated to two decimals before the comparison, so a difference only
            // in the third decimal counts as settled. Example: 100.004 minus 100.00 truncates to
            // 100.00 minus 100.00, which is 0, so the account is dropped.
            sql += @" GROUP BY Contas.CodigoConta, Contas.NumeroDocumento, Contas.DataConta, Contas.DataVencimento, Contas.Valor, Entidades.NomeEntidade
                            HAVING TRUNCATE(Contas.Valor, 2) - TRUNCATE(SUM(ifnull(ContasDocumentos.Valor, 0)), 2) > 0
                            ORDER BY Contas.CodigoConta ASC";

            try
            {
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable)).Rows)
                {
                    l.Add(DefinirAcertoConta(dr));
                }
            }
            catch (Exception ex)
            {
                // The error is swallowed and the rows mapped before the failure are still
                // returned.
                Auxiliar.RecuperarErro(ex);
            }

            return l;
        }

        /// <summary>
        /// Returns one row per account and non-deleted document pair; an account with no documents
        /// gives one row with receipt 0 and receipt value 0. A zero codigoEntidade means any
        /// account whose entity is not 0. Dates filter on DataVencimento, and either bound may be
        /// left out alone.
        /// </summary>
        public static List<Domain.Entities.Financeiro.ContaRelatorio> ListarHistorico(uint codigoEntidade = 0, DateTime? dataInicial = null, DateTime? dataFinal = null)
        {
            List<ContaRelatorio> historico = new List<ContaRelatorio>();

            string TermoDataInicial = dataInicial.HasValue && dataInicial != DateTime.MinValue
            ? $" AND contas.DataVencimento >= {Connection.Adt(dataInicial.Value)} "
            : string.Empty;

            string TermoDataFinal = dataFinal.HasValue && dataFinal != DateTime.MinValue
            ? $" AND contas.DataVencimento <= {Connection.Adt(dataFinal.Value)} "
            : string.Empty;

            string Entidade = codigoEntidade == 0
                ? " AND contas.RegistroEntidade <> 0"
                : $" AND contas.RegistroEntidade = {codigoEntidade} ";

            // The MySQL session variable @n numbers the rows. The cross join with (SELECT @n := 0)
            // resets it to zero at the start of each run, so the first row gets Id 1.
            string sql = $@"SELECT @n := @n + 1 as Id, t.*
                            FROM (
                            SELECT 
                            IFNULL(ent.NomeEntidade, '') AS NomeEntidade,
                            contas.CodigoConta, 
                            IFNULL(ContasDocumentos.CodigoDocumento, 0) as Recibo, 
                                contas.Observacao, 
                            ContasDocumentos.DataHoraDocumento, 
                            contas.Valor, 
                            IFNULL(ContasDocumentos.Valor, 0) as ValorRecibo,
                            contas.TipoConta,
                            IFNULL(formaspagamento.NomeFormaPagamento, '') as FormaPagamento, 
                            contas.DataVencimento
                            FROM contas
                            LEFT JOIN ContasDocumentos  
	                            ON  ContasDocumentos.RegistroConta = contas.CodigoConta
	                            AND ContasDocumentos.DataHoraExclusao IS NULL 	
                            LEFT JOIN formaspagamento ON  ContasDocumentos.RegistroFormaPagamento = formaspagamento.CodigoFormaPagamento
                            LEFT JOIN entidades as ent on Contas.RegistroEntidade = ent.CodigoEntidade                  
                            WHERE  contas.DataHoraExclusao IS NULL
	                            {Entidade}
                                {TermoDataInicial}
                                {TermoDataFinal}
	                            AND contas.DataHoraExclusao IS NULL
                                ) AS t, (SELECT @n := 0) m";
            try
            {
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable)).Rows)
                {
                    // DataConta is filled from DataVencimento, and both date fields are read as
                    // strings.
                    ContaRelatorio conta = new ContaRelatorio()
                    {
                        CodigoConta = dr.GetDataRowProperty<int>("CodigoConta"),
                        NomeEntidade = dr.GetDataRowProperty<string>("NomeEntidade"),
                        CodigoRecibo = dr.GetDataRowProperty<int>("Recibo"),
                        Observacao = dr.GetDataRowProperty<string>("Observacao"),
                        DataConta = dr.GetDataRowProperty<string>("DataVencimento"),
                        DataHoraRecibo = dr.GetDataRowProperty<string>("DataHoraDocumento"),
                        ValorRecibo = dr.GetDataRowProperty<decimal>("ValorRecibo"),
                        Status = dr.GetDataRowProperty<int>("TipoConta"),
                        ValorConta = dr.GetDataRowProperty<decimal>("Valor"),
                        FormaPagamento = dr.GetDataRowProperty<string>("FormaPagamento"),
                        Index = dr.GetDataRowProperty<int>("ID"),
                    };

                    // TipoConta 1 copies the account value into ValorRecebimento and 2 into
                    // ValorPagamento; any other type leaves both unset.
                    if (conta.Status == 1)
                        conta.ValorRecebimento = conta.ValorConta;

                    if (conta.Status == 2)
                        conta.ValorPagamento = conta.ValorConta;

                    historico.Add(conta);
                }
                // The list is re-sorted newest account first after numbering. OrderByDescending is
                // stable, so rows of one account keep their SQL order. Index still holds the SQL
                // numbering and no longer rises down the list.
                historico = historico.OrderByDescending(x => x.CodigoConta).ToList();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return historico;
        }
        #endregion

        #region CRUD
        /// <summary>
        /// Maps a row from ListarContasAcerto. Valor and ValorRestante both receive the remaining
        /// balance computed in SQL. DataVencimentoStr keeps the first ten characters of the
        /// culture-formatted date, so the slice needs a string at least that long.
        /// </summary>
        private static Domain.Entities.Financeiro.AcertoConta DefinirAcertoConta(DataRow dr)
        {
            return new Domain.Entities.Financeiro.AcertoConta()
            {
                CodigoConta = Auxiliar.IsInt(dr["CodigoConta"].ToString()),
                Observacao = dr["Observacao"].ToString(),
                DataVencimentoStr = Auxiliar.IsDate(dr["DataVencimento"].ToString()).ToString()[..10],
                Valor = Auxiliar.IsDecimal(dr["Valor"].ToString()),
                ValorRestante = Auxiliar.IsDecimal(dr["Valor"].ToString()),
                Entidade = new Domain.Entities.Cadastros.EntidadeMin()
                {
                    CodigoEntidade = Auxiliar.IsInt(dr["RegistroEntidade"].ToString()),
                    NomeEntidade = dr["NomeEntidade"].ToString(),
                },
                isPodeEditar = Auxiliar.IsBool(dr["isPodeEditar"].ToString()),
                TipoConta = Auxiliar.IsInt(dr["TipoConta"].ToString()),
                RegistroSaida = Auxiliar.IsInt(dr["RegistroSaida"].ToString())
            };
        }

        /// <summary>
        /// Maps a row selected with Campos, so it needs every joined name column and the Contas
        /// columns it reads.
        /// </summary>
        private static Domain.Entities.Financeiro.Conta Definir(DataRow dr)
        {
            Domain.Entities.Financeiro.Conta conta = new Domain.Entities.Financeiro.Conta()
            {
                TipoConta = (Domain.Entities.Financeiro.ContaMin.Tipo)Auxiliar.IsInt(dr["TipoConta"].ToString()),
                CodigoConta = Auxiliar.IsInt(dr["CodigoConta"].ToString()),
                Entidade = new Domain.Entities.Cadastros.EntidadeMin()
                {
                    CodigoEntidade = Auxiliar.IsInt(dr["RegistroEntidade"].ToString()),
                    NomeEntidade = dr["NomeEntidade"].ToString(),
                    TipoEntidade = (Domain.Entities.Cadastros.Entidade.Tipo)Auxiliar.IsInt(dr["TipoEntidade"].ToString())
                },
                DataConta = Auxiliar.IsDate(dr["DataConta"].ToString()),
                DataVencimento = Auxiliar.IsDate(dr["DataVencimento"].ToString()),
                NumeroDocumento = dr["NumeroDocumento"].ToString(),
                Observacao = dr["Observacao"].ToString(),
                Valor = Auxiliar.IsDecimal(dr["Valor"].ToString()),
                isPodeEditar = Auxiliar.IsBool(dr["isPodeEditar"].ToString()),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new Domain.Entities.Cadastros.UsuarioMin()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuario"].ToString()
                },
                Saida = new Saida()
                {
                    CodigoSaida = Auxiliar.IsInt(dr["RegistroSaida"].ToString()),
                },
                PlanoConta = new Domain.Entities.Financeiro.PlanoContaMin()
                {
                    CodigoPlanoConta = Auxiliar.IsInt(dr["RegistroPlanoConta"].ToString()),
                    NomePlanoConta = dr["NomePlanoConta"].ToString()
                },
                NomeRecebedor = dr["NomeRecebedor"].ToString(),
            };

            // IsExcluido is derived, not stored: it is set when the parsed exclusion date is
            // anything other than DateTime.MinValue.
            if (!conta.DataHoraExclusao.Equals(DateTime.MinValue))
                conta.IsExcluido = true;

            return conta;
        }

        /// <summary>
        /// CodigoConta is the key in the where dictionary, and the rest become column values.
        /// Entidade, Saida and PlanoConta must be non-null, since their codes are read here.
        /// </summary>
        public static bool Gravar(Domain.Entities.Financeiro.Conta model)
        {
            Dictionary<string, object> dadosWhere = new()
            {
                { "CodigoConta", model.CodigoConta },
            };
            Dictionary<string, object> dadosGravacao = new()
            {
                { "TipoConta", (int)model.TipoConta },
                { "RegistroEntidade", model.Entidade.CodigoEntidade },
                { "DataConta", model.DataConta },
                { "DataVencimento", model.DataVencimento },
                { "NumeroDocumento", model.NumeroDocumento },
                { "Observacao", model.Observacao },
                { "Valor", model.Valor },
                { "isPodeEditar", model.isPodeEditar },
                { "RegistroSaida", model.Saida.CodigoSaida },
                { "RegistroPlanoConta", model.PlanoConta.CodigoPlanoConta },
                { "NomeRecebedor", model.NomeRecebedor },
            };
            
            // A zero or negative RegistroCaixaHistorico is left out of the write instead of being
            // stored.
            if (model.RegistroCaixaHistorico > 0)
            {
                dadosGravacao.Add("RegistroCaixaHistorico", model.RegistroCaixaHistorico);
            }
            return Connection.GravarRegistro(NomeTabela, dadosWhere, dadosGravacao, true);
        }

        /// <summary>
        /// Updates the model's exclusion fields in memory before the database call, and leaves them
        /// set even if the call returns false. Only the user name is copied from the current user,
        /// not the user code.
        /// </summary>
        public static bool Excluir(Domain.Entities.Financeiro.Conta model)
        {
            Dictionary<string, object> dadosWhere = new()
            {
                { "CodigoConta", model.CodigoConta },
            };
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = ((Domain.Entities.Cadastros.UsuarioMin)Domain.Entities.Parametros.Usuario).NomeUsuario;
            model.IsExcluido = true;
            return Connection.ExcluirRegistro(NomeTabela, dadosWhere);
        }

        /// <summary>
        /// Undoes Excluir on the model: the date goes back to MinValue and the user name is
        /// cleared, then LiberarRegistro runs for the same key.
        /// </summary>
        public static bool Liberar(Domain.Entities.Financeiro.Conta model)
        {
            Dictionary<string, object> dadosWhere = new()
            {
                { "CodigoConta", model.CodigoConta },
            };
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;
            return Connection.LiberarRegistro(NomeTabela, dadosWhere);
        }

        #endregion
        #region Select

        /// <summary>
        /// Filters by type as given. Zero is not treated as "all" here, unlike ListarContasAcerto.
        /// Deleted accounts are not excluded, and Definir marks them through IsExcluido.
        /// </summary>
        public static List<Domain.Entities.Financeiro.Conta> Listar(int tipoConta)
        {
            List<Domain.Entities.Financeiro.Conta> l = [];
            
            string sql = $"SELECT {Campos} WHERE {"TipoConta"} = {tipoConta} ORDER BY {NomeTabela}.{"CodigoConta"} DESC";
            try
            {
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable)).Rows)
                {
                    Domain.Entities.Financeiro.Conta conta = Definir(dr);
                    l.Add(conta);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return l;
        }

        /// <summary>
        /// Returns a freshly constructed Conta when no row matches or the query fails. Only the
        /// first row is mapped.
        /// </summary>
        public static Domain.Entities.Financeiro.Conta Recuperar(int codigoConta)
        {
            Domain.Entities.Financeiro.Conta conta = new();

            string sql = $"SELECT {Campos} WHERE {"CodigoConta"}={codigoConta}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                if (dt.Rows.Count > 0)
                {
                    conta = Definir(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return conta;
        }

        /// <summary>
        /// Returns the raw DataTable for a report, or null after an error. The date filter is added
        /// only when both bounds are set, and it compares the date part of DataConta. The numeric
        /// account types are shown as the labels Pagar, Receber or Outros.
        /// </summary>
        public static DataTable ListarRelatorio(int registroCliente, int tipoConta, int tipoSaldo, DateTime dataInicial, DateTime dataFinal)
        {
            string sql = $@"SELECT {NomeTabela}.CodigoConta, Contas.DataVencimento,
                                    CASE 
                                        WHEN {NomeTabela}.TipoConta = 1 THEN 'Pagar'
                                        WHEN {NomeTabela}.TipoConta = 2 THEN 'Receber'
                                        ELSE 'Outros'
                                    END as TipoConta, {NomeTabela}.DataConta, Entidades.NomeEntidade, {NomeTabela}.Valor,
                                    ifnull({NomeTabela}.Valor,0) - ifnull(SUM(ContasDocumentos.Valor),0) as Saldo
                                FROM {NomeTabela} 
                                LEFT JOIN Entidades ON Entidades.CodigoEntidade = {NomeTabela}.RegistroEntidade
                                LEFT JOIN ContasDocumentos ON ContasDocumentos.RegistroConta = {NomeTabela}.CodigoConta AND ContasDocumentos.DataHoraExclusao IS NULL
                                WHERE {NomeTabela}.DataHoraExclusao is Null";

            if (!registroCliente.Equals(0))
                sql += $" AND {NomeTabela}.RegistroEntidade = {registroCliente}";

            if (!tipoConta.Equals(0))
                sql += $" AND {NomeTabela}.TipoConta = {tipoConta}";

            if (!dataInicial.Equals(DateTime.MinValue) && !dataFinal.Equals(DateTime.MinValue))
                sql += $@" AND {Connection.DataHoraParaDataSQL(NomeTabela + ".DataConta")} >= {Connection.Adt(dataInicial)} 
                AND {Connection.DataHoraParaDataSQL(NomeTabela + ".DataConta")} <= {Connection.Adt(dataFinal)}";

            sql += " GROUP BY Contas.CodigoConta, TipoConta, Contas.DataConta, Entidades.NomeEntidade, Contas.Valor";

            // tipoSaldo 1 keeps a balance of exactly zero, 2 a balance above 1 not yet past due, 3
            // a balance above 1 past due, and any other value adds no HAVING. Example: value 50
            // with 49.50 paid leaves 0.50, which matches none of the three.
            if (tipoSaldo.Equals(1))
                sql += $" HAVING ifnull({NomeTabela}.Valor,0) - ifnull(SUM(ContasDocumentos.Valor),0) = 0";

            else if (tipoSaldo.Equals(2))
                sql += $@" HAVING ifnull({NomeTabela}.Valor,0) - ifnull(SUM(ContasDocumentos.Valor),0) > 1 
                                    AND now() < {NomeTabela}.DataVencimento + 1";

            else if (tipoSaldo.Equals(3))
                sql += $@" HAVING ifnull({NomeTabela}.Valor,0) - ifnull(SUM(ContasDocumentos.Valor),0) > 1 
                                    AND now() > {NomeTabela}.DataVencimento";

            sql += " ORDER BY CodigoConta DESC";

            try
            {
                return (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return null;
        }

        /// <summary>
        /// Deletes by RegistroSaida, so every account linked to that sale is affected. The model is
        /// not changed.
        /// </summary>
        public static bool ExcluirPorSaida(Saida model)
        {
            Dictionary<string, object> dadosWhere = new()
            {
                { "RegistroSaida", model.CodigoSaida },
            };
            return Connection.ExcluirRegistro(NomeTabela, dadosWhere, true);
        }

        #endregion

        #region Informações de Caixa
        /// <summary>
        /// Sums non-deleted documents of non-deleted, sale-linked accounts booked to one cash
        /// history. The aggregate returns a single row, and only its Recebimentos column is read.
        /// </summary>
        public static decimal ObterTotalRecebimentosConvenios(int registroCaixaHistorico)
        {
            decimal conveniosQtd = 0;
            try
            {
                string sql = $@"SELECT SUM(IFNULL(r.Valor, 0)) as Recebimentos 
                                    FROM ContasDocumentos as r
                                    LEFT JOIN Contas as c ON r.RegistroConta = c.CodigoConta
                                    WHERE c.RegistroSaida > 0 
	                                    AND r.DataHoraExclusao IS NULL 
                                        AND c.DataHoraExclusao IS NULL
                                        AND c.RegistroCaixaHistorico = {registroCaixaHistorico}";

                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                if (dt.Rows.Count > 0)
                {
                    conveniosQtd = Auxiliar.IsDecimal(dt.Rows[0]["Recebimentos"].ToString());
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return conveniosQtd;
        }
        /// <summary>
        /// Totals the original values of non-deleted, sale-linked accounts in one cash history. The
        /// sum is taken in C# row by row, so no rows gives 0 and the ORDER BY does not change the
        /// result.
        /// </summary>
        public static decimal ObterTotalVendasConvenios(int registroCaixaHistorico)
        {
            decimal conveniosQtd = 0;
            try
            {
                string sql = $@"SELECT Contas.CodigoConta,  Contas.Valor						
                            FROM Contas                     					
                            WHERE Contas.RegistroSaida > 0 
                                AND Contas.DataHoraExclusao is null 
                                AND Contas.RegistroCaixaHistorico = {registroCaixaHistorico}
                            ORDER BY Contas.CodigoConta DESC;";

                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        conveniosQtd += Auxiliar.IsDecimal(item["Valor"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return conveniosQtd;
        }

        #endregion
    }
}
