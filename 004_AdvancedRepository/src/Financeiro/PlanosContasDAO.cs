/*
 * Reads and writes chart-of-accounts rows in the PlanosContas table and builds report rows from
 * the Contas, ContasDocumentos and caixasmovimentacoes tables. Each query is a SQL string run
 * through Connection.ExecutarComando, and each result row is mapped onto PlanoConta or
 * PlanoContaMin. Writes pass a filter dictionary keyed by CodigoPlanoConta to
 * Connection.GravarRegistro, ExcluirRegistro or LiberarRegistro. The report methods set
 * ValorReceber or ValorPagar depending on the plan's Tipo. A failing query is handed to
 * Auxiliar.RecuperarErro, and the method then returns whatever it had collected, or false.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Financeiro.PlanoContaMin;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Financeiro
{
    public class PlanosContasDAO
    {
        /// <summary>
        /// The table name is interpolated into the SQL built here and passed as the table argument
        /// to the Connection write calls.
        /// </summary>
        public static string NomeTabela { get; } = "PlanosContas"; 
        /// <summary>
        /// The string already ends with the FROM clause, so callers write "SELECT {CamposMin}" and
        /// can only append WHERE or ORDER BY after it.
        /// </summary>
        private static string CamposMin { get; } = $"{NomeTabela}.CodigoPlanoConta, {NomeTabela}.NomePlanoConta, {NomeTabela}.TipoPlanoConta\r\n" +
                      $"        FROM {NomeTabela}";

        /// <summary>
        /// The self-join alias PlanoContaPai supplies the parent's name. Both joins are LEFT JOINs,
        /// so plans with no parent or no deleting user still appear, with null in those columns.
        /// </summary>
        private static string Campos { get; } = $"{NomeTabela}.*, PlanoContaPai.NomePlanoConta NomePlanoContaPai," +
                                    $"\r\n            UsuarioExclusao.NomeUsuario NomeUsuarioExclusao" +
                                    $"\r\n        FROM {NomeTabela}" +
                                    $"\r\n            LEFT JOIN {NomeTabela} PlanoContaPai ON PlanoContaPai.CodigoPlanoConta = {NomeTabela}.RegistroPlanoContaPai" +
                                    $"\r\n            LEFT JOIN {UsuariosDAO.NomeTabela} UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = {NomeTabela}.RegistroUsuarioExclusao";
        /// <summary>
        /// Maps one row produced by the Campos select, so the column names read here must match
        /// that select. Enum.Parse with ignoreCase accepts either a name or a numeric string; any
        /// other value throws, and inside Listar that ends the loop at the catch.
        /// </summary>
        private static PlanoConta Definir(DataRow dr)
        {
            PlanoConta dados = new PlanoConta()
            {
                CodigoPlanoConta = Auxiliar.IsInt(dr["CodigoPlanoConta"].ToString()),
                NomePlanoConta = dr["NomePlanoConta"].ToString(),
                TipoPlanoConta = (Tipo)Enum.Parse(typeof(Tipo), dr["TipoPlanoConta"].ToString(), true),
                Observacao = dr["Observacao"].ToString(),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                PlanoContaPai = new PlanoContaMin
                {
                    CodigoPlanoConta = Auxiliar.IsInt(dr["RegistroPlanoContaPai"].ToString()),
                    NomePlanoConta = dr["NomePlanoContaPai"].ToString()
                },
                UsuarioExclusao = new UsuarioMin
                {
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                }
            };

            // A plan is flagged as deleted only when the parsed exclusion date differs from
            // DateTime.MinValue.
            if (!dados.DataHoraExclusao.Equals(DateTime.MinValue))
                dados.IsExcluido = true;

            // When the LEFT JOIN finds no parent, DBNull.ToString() gives an empty string, and
            // top-level plans get this display label in its place.
            if (dados.PlanoContaPai.NomePlanoConta.Equals(string.Empty))
                dados.PlanoContaPai.NomePlanoConta = "SEM ATRIBUIÇÃO / CATEGORIAS";

            return dados;
        }
        /// <summary>
        /// Unlike Definir, this casts the integer from IsInt straight to Tipo, so it expects
        /// TipoPlanoConta to come back as a number.
        /// </summary>
        private static PlanoContaMin DefinirMin(DataRow dr)
        {
            return new PlanoContaMin
            {
                CodigoPlanoConta = Auxiliar.IsInt(dr["CodigoPlanoConta"].ToString()),
                NomePlanoConta = dr["NomePlanoConta"].ToString(),
                TipoPlanoConta = (Tipo)Auxiliar.IsInt(dr["TipoPlanoConta"].ToString())
            };
        }

        /// <summary>
        /// The filter always carries CodigoPlanoConta, even when it is 0. The key is added to the
        /// written fields only when it is positive, so a new plan with code 0 is saved without a
        /// key value. CriarPlanoConvenio relies on this.
        /// </summary>
        public static bool Gravar(PlanoConta model, bool isGravarLog = true)
        {
            Dictionary<string, object> filtros = new Dictionary<string, object>
            {
                { "CodigoPlanoConta", model.CodigoPlanoConta }
            };

            Dictionary<string, object> campos = new Dictionary<string, object>();
            if (model.CodigoPlanoConta > 0)
                campos.Add("CodigoPlanoConta", model.CodigoPlanoConta);
            campos.Add("NomePlanoConta", model.NomePlanoConta);
            // The enum is stored as its integer value, which DefinirMin casts back.
            campos.Add("TipoPlanoConta", (int)model.TipoPlanoConta);
            campos.Add("Observacao", model.Observacao);
            // PlanoContaPai must not be null. A parent code of 0 is what ListarMin treats as a
            // top-level plan.
            campos.Add("RegistroPlanoContaPai", model.PlanoContaPai.CodigoPlanoConta);

            return Connection.GravarRegistro(NomeTabela, filtros, campos, isGravarLog, false);
        }

        /// <summary>
        /// Before the delete call, and whatever its result, the model is updated in memory to the
        /// state Definir would report for a deleted row. Parametros.Usuario and
        /// model.UsuarioExclusao must both be set.
        /// </summary>
        public static bool Excluir(PlanoConta model)
        {
            Dictionary<string, object> filtros = new Dictionary<string, object>
            {
                { "CodigoPlanoConta", model.CodigoPlanoConta }
            };

            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabela, filtros, false);
        }
        /// <summary>
        /// Reverses Excluir on the in-memory model. DateTime.MinValue and an empty user name are
        /// the values Definir reads as not deleted.
        /// </summary>
        public static bool Liberar(PlanoConta model)
        {
            Dictionary<string, object> filtros = new Dictionary<string, object>
            {
                { "CodigoPlanoConta", model.CodigoPlanoConta }
            };

            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, filtros);
        }
        /// <summary>
        /// Produces one row per non-deleted account with its unpaid remainder: Contas.Valor minus
        /// the sum of its non-deleted documents. HAVING compares both figures truncated to two
        /// decimals. For example, Valor 100.00 with documents 30 and 70.004 truncates to 100.00 -
        /// 100.00 = 0 and is left out. Accounts with no plan come back with an empty name, type 1
        /// and parent 0.
        /// </summary>
        public static List<PlanoConta> ListarValoresEmAberto()
        {
            List<PlanoConta> lista = new List<PlanoConta>();
            string query = $@"SELECT Contas.CodigoConta, Contas.RegistroPlanoConta AS CodigoPlanoConta, 
	                               IFNULL(Plano.NomePlanoConta, '') AS NomePlanoConta, 
	                               Contas.DataConta, Contas.DataVencimento, Contas.Observacao,
                                   IFNULL (Plano.TipoPlanoConta, 1) AS TipoPlanoConta,
	                               IFNULL(PlanoPai.NomePlanoConta, '') AS NomePlanoContaPai,  
                                   IFNULL(Plano.RegistroPlanoContaPai, 0) AS CodigoPlanoContaPai,
	                               Contas.TipoConta, Contas.Valor - SUM(ifnull(ContasDocumentos.Valor,0)) as Valor						
                            FROM Contas
                            LEFT JOIN (SELECT Valor, RegistroConta FROM ContasDocumentos WHERE DataHoraExclusao is null) as ContasDocumentos 
	                            ON Contas.CodigoConta = ContasDocumentos.RegistroConta
                            LEFT JOIN PlanosContas as Plano on Contas.RegistroPlanoConta = Plano.CodigoPlanoConta
                            LEFT JOIN PlanosContas as PlanoPai on Plano.RegistroPlanoContaPai = PlanoPai.CodigoPlanoConta
                            WHERE Contas.DataHoraExclusao is null 
                            GROUP BY Contas.CodigoConta, Contas.NumeroDocumento, Contas.DataConta, Contas.DataVencimento, Contas.Valor
                            HAVING TRUNCATE(Contas.Valor, 2) - TRUNCATE(SUM(ifnull(ContasDocumentos.Valor, 0)), 2) > 0
                            ORDER BY Contas.CodigoConta DESC;";

            try
            {
                // Any exception stops the loop, and the rows added so far are still returned.
                DataTable table = (DataTable)Connection.ExecutarComando(query);
                foreach (DataRow dr in table.Rows)
                {
                    decimal valoraReceberPagar = Auxiliar.IsDecimal(dr["Valor"].ToString());
                    PlanoConta dados = new PlanoConta()
                    {
                        CodigoPlanoConta = Auxiliar.IsInt(dr["CodigoPlanoConta"].ToString()),
                        NomePlanoConta = dr["NomePlanoConta"].ToString(),
                        TipoPlanoConta = (Tipo)Enum.Parse(typeof(Tipo), dr["TipoPlanoConta"].ToString(), true),
                        Observacao = dr["Observacao"].ToString(),
                        Vencimento = Auxiliar.IsDate(dr["DataVencimento"].ToString()),
                        DataLancamento = Auxiliar.IsDate(dr["DataConta"].ToString()),
                        CodigoConta = Auxiliar.IsInt(dr["CodigoConta"].ToString()),
                        PlanoContaPai = new PlanoContaMin
                        {
                            CodigoPlanoConta = Auxiliar.IsInt(dr["CodigoPlanoContaPai"].ToString()),
                            NomePlanoConta = dr["NomePlanoContaPai"].ToString(),
                        }
                    };

                    if (!dados.DataHoraExclusao.Equals(DateTime.MinValue))
                        dados.IsExcluido = true;

                    // Receita fills ValorReceber and Despesa fills ValorPagar. A row of any other
                    // Tipo is still added, with neither value set.
                    if (dados.TipoPlanoConta == Tipo.Receita)
                        dados.ValorReceber = valoraReceberPagar;
                    else if (dados.TipoPlanoConta == Tipo.Despesa)
                        dados.ValorPagar = valoraReceberPagar;

                    lista.Add(dados);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }
        /// <summary>
        /// Reads cash movements whose DataHoraMovimentacao lies between inicio and fim, with both
        /// ends included and both dates formatted by Connection.Adt. Each movement becomes a
        /// synthetic plan with a negative code and a fixed parent, so it can be grouped alongside
        /// real plans. A TipoMovimentacao of 1 is treated as an entry, and every other value as a
        /// withdrawal.
        /// </summary>
        public static List<PlanoConta> ListarValoresRecebidosCaixa(DateTime inicio, DateTime fim)
        {
            List<PlanoConta> lista = new List<PlanoConta>();
            try
            {
                string cmd = "SELECT m.CodigoCaixaMovimentacao, m.Valor,\r\n                                        m.Observacao, m.TipoMovimentacao\r\n" +
                            $"                                    FROM caixasmovimentacoes AS m\r\n                                    WHERE  m.DataHoraExclusao IS NULL \r\n                                        AND m.DataHoraMovimentacao >= {Connection.Adt(inicio)} AND " +
                            $" m.DataHoraMovimentacao <= {Connection.Adt(fim)}";

                DataTable table = (DataTable)Connection.ExecutarComando(cmd);
                foreach (DataRow dr in table.Rows)
                {
                    decimal valoraReceberPagar = Auxiliar.IsDecimal(dr["Valor"].ToString());
                    int tp = Auxiliar.IsInt(dr["TipoMovimentacao"].ToString());

                    PlanoConta dados = new PlanoConta()
                    {
                        CodigoPlanoConta = -100,
                        NomePlanoConta = "MOVIMENTAÇÕES CAIXA",
                        TipoPlanoConta = tp == 1 ? Tipo.Receita : Tipo.Despesa,
                        Observacao = dr["Observacao"].ToString(),
                        CodigoConta = Auxiliar.IsInt(dr["CodigoCaixaMovimentacao"].ToString())
                    };
                    // The prefix check is case-insensitive under the invariant culture.
                    bool isConvenio = dados.Observacao.StartsWith("pagamento do convênio", StringComparison.InvariantCultureIgnoreCase);
                    if (!dados.DataHoraExclusao.Equals(DateTime.MinValue))
                        dados.IsExcluido = true;

                    // An entry whose observation starts with the convênio prefix fails this test.
                    // It also fails the Despesa branch, so it is dropped from the list.
                    if(dados.TipoPlanoConta == Tipo.Receita && !isConvenio)
                    {
                        // Entries keep code -100 and hang under parent 2, "RECEITAS".
                        dados.NomePlanoConta += " (ENTRADAS)";
                        dados.ValorReceber = valoraReceberPagar;
                        dados.PlanoContaPai = new PlanoContaMin()
                        {
                            CodigoPlanoConta = 2,
                            NomePlanoConta = "RECEITAS"
                        };
                        lista.Add(dados);
                    }
                    else if (dados.TipoPlanoConta == Tipo.Despesa) 
                    {
                        // Withdrawals take code -101 so they stay apart from entries (-100), and
                        // they hang under parent 1, "DESPESAS".
                        dados.CodigoPlanoConta = -101;
                        dados.NomePlanoConta += " (RETIRADAS)";
                        dados.ValorPagar = valoraReceberPagar;
                        dados.PlanoContaPai = new PlanoContaMin()
                        {
                            CodigoPlanoConta = 1,
                            NomePlanoConta = "DESPESAS"
                        };
                        lista.Add(dados);
                    }                         
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }
        /// <summary>
        /// Sums the non-deleted documents dated from inicio to fim for each account. Because the
        /// WHERE clause filters on ContasDocumentos columns, accounts with no document in that
        /// range drop out entirely. HAVING keeps accounts whose in-range paid sum is positive and
        /// does not exceed Contas.Valor. For example, Valor 50 with 20 paid in range gives 50 - 20
        /// &gt;= 0 and 20 &gt; 0, so it is returned with Valor 20. A sum of 60 would be excluded.
        /// </summary>
        public static List<PlanoConta> ListarValoresRecebidos(DateTime inicio, DateTime fim)
        {
            List<PlanoConta> lista = new List<PlanoConta>();
            try
            {
                string cmd = $@"SELECT Contas.CodigoConta, 
                                           Contas.Observacao, 
	                                       Contas.DataConta, 
                                           Contas.DataVencimento, 
                                           Contas.RegistroSaida,
	                                       Contas.TipoConta, 
                                           Contas.RegistroPlanoConta AS CodigoPlanoConta, 
	                                       IFNULL(Plano.NomePlanoConta, '') AS NomePlanoConta, 
                                           IFNULL (Plano.TipoPlanoConta, 1) AS TipoPlanoConta,
	                                       IFNULL(PlanoPai.NomePlanoConta, '') AS NomePlanoContaPai,  
                                           IFNULL(Plano.RegistroPlanoContaPai, 0) AS CodigoPlanoContaPai,
                                           SUM(ifnull(ContasDocumentos.Valor,0)) as Valor
                                    FROM Contas
                                    LEFT JOIN (SELECT Valor, RegistroConta, DataHoraDocumento FROM ContasDocumentos WHERE DataHoraExclusao is null) as ContasDocumentos 
	                                    ON Contas.CodigoConta = ContasDocumentos.RegistroConta
                                    LEFT JOIN Entidades 
	                                    ON Contas.RegistroEntidade = Entidades.CodigoEntidade
                                    LEFT JOIN PlanosContas as Plano on Contas.RegistroPlanoConta = Plano.CodigoPlanoConta
                                    LEFT JOIN PlanosContas as PlanoPai on Plano.RegistroPlanoContaPai = PlanoPai.CodigoPlanoConta
                                    WHERE Contas.DataHoraExclusao IS NULL 
                                        AND ContasDocumentos.DataHoraDocumento >= {Connection.Adt(inicio)} 
                                        AND ContasDocumentos.DataHoraDocumento <= {Connection.Adt(fim)}
                                    GROUP BY Contas.CodigoConta, Contas.NumeroDocumento, Contas.DataConta, Contas.DataVencimento, Contas.Valor, Entidades.NomeEntidade
                                    HAVING TRUNCATE(Contas.Valor, 2) - TRUNCATE(SUM(ifnull(ContasDocumentos.Valor, 0)), 2) >= 0 AND TRUNCATE(SUM(ifnull(ContasDocumentos.Valor, 0)), 2) > 0
                                    ORDER BY Contas.CodigoConta DESC;";

                DataTable table = (DataTable)Connection.ExecutarComando(cmd);
                if(table.Rows.Count > 0)
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        decimal valoraReceberPagar = Auxiliar.IsDecimal(dr["Valor"].ToString());
                        PlanoConta dados = new PlanoConta()
                        {
                            CodigoPlanoConta = Auxiliar.IsInt(dr["CodigoPlanoConta"].ToString()),
                            NomePlanoConta = dr["NomePlanoConta"].ToString(),
                            TipoPlanoConta = (Tipo)Enum.Parse(typeof(Tipo), dr["TipoPlanoConta"].ToString(), true),
                            Observacao = dr["Observacao"].ToString(),
                            CodigoConta = Auxiliar.IsInt(dr["CodigoConta"].ToString()),
                            PlanoContaPai = new PlanoContaMin
                            {
                                CodigoPlanoConta = Auxiliar.IsInt(dr["CodigoPlanoContaPai"].ToString()),
                                NomePlanoConta = dr["NomePlanoContaPai"].ToString(),
                            }
                        };

                        if (!dados.DataHoraExclusao.Equals(DateTime.MinValue))
                            dados.IsExcluido = true;

                        // The Tipo decides which of the two report values receives the sum, as in
                        // ListarValoresEmAberto.
                        if (dados.TipoPlanoConta == Tipo.Receita)
                            dados.ValorReceber = valoraReceberPagar;
                        else if (dados.TipoPlanoConta == Tipo.Despesa)
                            dados.ValorPagar = valoraReceberPagar;

                        lista.Add(dados);
                    }
                }    
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }
        /// <summary>
        /// Lists only non-deleted plans. A tipoListagem of 1 keeps plans whose parent is 0, and 2
        /// keeps plans whose code never appears as anyone's parent. With plan 1 (parent 0) and plan
        /// 5 (parent 1), the first mode returns 1 and the second returns 5.
        /// </summary>
        public static List<PlanoContaMin> ListarMin(int tipoListagem)
        {
            List<PlanoContaMin> dados = new List<PlanoContaMin>();
            string query = $"SELECT {CamposMin} WHERE {NomeTabela}.DataHoraExclusao is null AND";

            if (tipoListagem.Equals(1))
                query += $" {NomeTabela}.RegistroPlanoContaPai = 0";
            else if (tipoListagem.Equals(2))
                query += $" {NomeTabela}.CodigoPlanoConta NOT IN (SELECT {NomeTabela}.RegistroPlanoContaPai FROM {NomeTabela} GROUP BY {NomeTabela}.RegistroPlanoContaPai)";

            // Both modes sort with the highest code first.
            query += $" ORDER BY {NomeTabela}.CodigoPlanoConta DESC";

            try
            {
                DataTable table = (DataTable)Connection.ExecutarComando(query);
                foreach (DataRow dr in table.Rows)
                {
                    dados.Add(DefinirMin(dr));
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return dados;
        }
        /// <summary>
        /// Has no DataHoraExclusao filter, so deleted plans are returned too, flagged through
        /// IsExcluido by Definir.
        /// </summary>
        public static List<PlanoConta> Listar()
        {
            List<PlanoConta> dados = new List<PlanoConta>();
            string query = $"SELECT {Campos} ORDER BY {NomeTabela}.CodigoPlanoConta DESC";

            try
            {
                DataTable table = (DataTable)Connection.ExecutarComando(query);
                foreach (DataRow dr in table.Rows)
                {
                    dados.Add(Definir(dr));
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return dados;
        }
        /// <summary>
        /// Returns true when at least one row names this code as its parent, that is, when the plan
        /// has children. Rows that were deleted also count. The code is interpolated straight into
        /// the SQL text.
        /// </summary>
        public static bool VerificarPai(int codigoPlanoConta)
        {
            bool existePai = false;
            string query = $"SELECT {NomeTabela}.CodigoPlanoConta FROM {NomeTabela} WHERE {NomeTabela}.RegistroPlanoContaPai = {codigoPlanoConta}";

            try
            {
                DataTable table = (DataTable)Connection.ExecutarComando(query);

                if (table.Rows.Count > 0)
                    existePai = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return existePai;
        }

        /// <summary>
        /// Builds a Receita plan under parent 2, "RECEITAS", and saves it without a log entry. Its
        /// code starts at 0, so Gravar omits the key. The method returns null if the save fails.
        /// </summary>
        public static PlanoConta CriarPlanoConvenio()
        {
            PlanoConta plano = new PlanoConta()
            {
                NomePlanoConta = "VENDA CONVÊNIO",
                TipoPlanoConta = Tipo.Receita,
                Observacao = "Vendas realizadas com forma de pagamento 'Convênio'",
                PlanoContaPai = new PlanoContaMin()
                {
                    CodigoPlanoConta = 2,
                    NomePlanoConta = "RECEITAS"
                }
            };

            if (Gravar(plano, isGravarLog: false))
            {
                // Called directly after the save so that the value read back belongs to this
                // insert.
                plano.CodigoPlanoConta = Connection.RecuperarAutoIncrement();
                return plano;
            }

            return null;
        }
    }
}
