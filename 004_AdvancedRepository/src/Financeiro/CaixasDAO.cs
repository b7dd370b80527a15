/*
 * Reads and writes cash registers, their open/close sessions, the money movements in each session
 * and per-type revenue totals, all through SQL text handed to Connection. A register row maps to
 * Caixa or CaixaMin; a session row lives in CaixasHistorico and is opened by GravarHistorico,
 * found again by RecuperarHistoricoCaixaAberto while its closing time is null, and closed by
 * FecharCaixa. Movements in CaixasMovimentacoes point at a session through RegistroCaixaHistorico,
 * so a session must exist before GravarMovimentacao runs. Query methods catch every exception,
 * pass it to Functions.Auxiliar.RecuperarErro and return what was built so far: an empty object,
 * or a list holding only the rows read before the failure.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using Advanced.Domain.Entities.Enums.Financeiro;
using Advanced.Domain.Entities.Estoque;
using Advanced.Repository.Cadastros;
using static Advanced.Domain.Entities.Financeiro.Caixa;

namespace Advanced.Repository.Financeiro
{
    /// <summary>
    /// Stateless data access for registers; all members are static and share only the SQL fragments
    /// below.
    /// </summary>
    public class CaixasDAO
    {
        #region Atributos e Propriedades
        /// <summary>
        /// Public so other DAOs can join against this table by name.
        /// </summary>
        public static string NomeTabela { get; } = "Caixas";
        /// <summary>
        /// Holds a select list plus its FROM and joins but no SELECT keyword, so callers write
        /// "SELECT " before it and may append WHERE or ORDER BY after it. The excluding user is
        /// joined with an alias, and its name column is exposed with that alias after "Nome"; the
        /// printer name comes from the "i" alias. Both joins are LEFT, so a register with no
        /// excluding user or printer still yields one row.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*,
            {USUARIOEXCLUSAO}.{UsuarioMin._NomeUsuario} Nome{USUARIOEXCLUSAO}, i.NomeImpressora
            FROM {NomeTabela}
            LEFT JOIN {UsuariosDAO.NomeTabela} {USUARIOEXCLUSAO} ON  {NomeTabela}.{_RegistroUsuarioExclusao} = {USUARIOEXCLUSAO}.{UsuarioMin._CodigoUsuario}
            LEFT JOIN {ImpressorasDAO.NomeTabela} as i ON  {NomeTabela}.{_RegistroImpressora} = i.{ImpressorasDAO._CodigoImpressora}";
        /// <summary>
        /// Same shape as Campos but only code and name with no joins; rows built from it lack the
        /// columns Definir reads, so they go only to DefinirMin.
        /// </summary>
        private static string CamposMin { get; } = $"{NomeTabela}.{_CodigoCaixa}, {NomeTabela}.{_NomeCaixa} FROM {NomeTabela}";
        #endregion

        #region Métodos Privados
        /// <summary>
        /// Builds a full Caixa from a row of a Campos query. It reads the NomeUsuarioExclusao
        /// column, which only Campos-based selects in this class provide. Each row triggers three
        /// ImpressorasDAO.Recuperar calls, one per printer slot; a slot saved as 0 by Gravar is
        /// passed on as 0.
        /// </summary>
        private static Caixa Definir(DataRow dr)
        {
            Caixa caixa = new Caixa
            {
                CodigoCaixa = Functions.Auxiliar.IsInt(dr[Caixa._CodigoCaixa].ToString()),
                NomeCaixa = dr[Caixa._NomeCaixa].ToString(),
                DataHoraExclusao = Functions.Auxiliar.IsDate(dr[Caixa._DataHoraExclusao].ToString()),
                UsuarioExclusao = new UsuarioMin()
                {
                    CodigoUsuario = Functions.Auxiliar.IsInt(dr[Caixa._RegistroUsuarioExclusao].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                },
                Impressora = ImpressorasDAO.Recuperar(dr.GetDataRowProperty<int>(_RegistroImpressora)),
                ImpressoraComanda = ImpressorasDAO.Recuperar(dr.GetDataRowProperty<int>(_RegistroImpressoraComanda)),
                ImpressoraDelivery = ImpressorasDAO.Recuperar(dr.GetDataRowProperty<int>(_RegistroImpressoraDelivery))
            };
            // A DataHoraExclusao equal to DateTime.MinValue is treated as "not deleted"; any other
            // value marks the register as deleted.
            if (!caixa.DataHoraExclusao.Equals(DateTime.MinValue)) caixa.IsExcluido = true;
            return caixa;
        }
        /// <summary>
        /// Atualiza os dados do registro
        /// </summary>
        public static void AtualizarMovimentacao(Movimentacao movimentacao)
        {
            // The SQL string is built inside the try, so a null FormaPagamento raises inside it
            // and ends in RecuperarErro instead of reaching the caller.
            try
            {
                // Changes only the payment form of a single movement, found by its own code;
                // value, observation and session link stay untouched.
                string sql = $@"UPDATE caixasmovimentacoes as m 
SET m.{Movimentacao._RegistroFormaPagamento} = {movimentacao.FormaPagamento.CodigoFormaPagamento} 
WHERE m.{Movimentacao._CodigoCaixaMovimentacao} = {movimentacao.CodigoCaixaMovimentacao};";
                Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteNonQuery, false);
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
        }         
        /// <summary>
        /// Retorna o objeto preenchido conforme os dados da linha da tabela
        /// </summary>
        private static CaixaMin DefinirMin(DataRow dr)
        {
            // Fills only code and name, matching the two columns CamposMin selects.
            return new CaixaMin()
            {
                CodigoCaixa = Functions.Auxiliar.IsInt(dr[Caixa._CodigoCaixa].ToString()),
                NomeCaixa = dr[Caixa._NomeCaixa].ToString()
            };
        }
        #endregion
        #region Métodos Public Static  
        /// <summary>
        /// Insere-se/Atualiza-se um novo registro
        /// </summary>
        public static bool Gravar(Caixa model, bool isGravarLog = true)
        {
            // The key map holds only the register code; it goes to GravarRegistro apart from the
            // field map.
            Dictionary<string, object> campoPesquisa = new Dictionary<string, object>
            {
                { _CodigoCaixa, model.CodigoCaixa }
            };
            // A missing printer is stored as 0 rather than null. Example: Impressora null and
            // ImpressoraComanda with code 4 give RegistroImpressora 0 and
            // RegistroImpressoraComanda 4.
            Dictionary<string, object> campos = new Dictionary<string, object>
            {
                { _NomeCaixa, model.NomeCaixa },
                {_RegistroImpressora, model.Impressora?.CodigoImpressora ?? 0},
                {_RegistroImpressoraComanda, model.ImpressoraComanda?.CodigoImpressora ?? 0},
                {_RegistroImpressoraDelivery, model.ImpressoraDelivery?.CodigoImpressora ?? 0}
            };
            // This method has no try/catch, so any exception from Connection reaches the caller.
            return Connection.GravarRegistro(NomeTabela, campoPesquisa, campos, isGravarLog, false);
        }
        /// <summary>
        /// Requires model.UsuarioExclusao to be non-null, since its name is set below without a
        /// null check.
        /// </summary>
        public static bool Excluir(Caixa model)
        {
            Dictionary<string, object> campoPesquisa = new Dictionary<string, object>
            {
                { _CodigoCaixa, model.CodigoCaixa }
            };
            // These assignments only change the in-memory model so the caller sees it as deleted;
            // only the key map is passed to ExcluirRegistro.
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;
            // The fourth argument is a user code; 0 is passed here, while ExcluirMovimentacao
            // passes the caller's user.
            return Connection.ExcluirRegistro(NomeTabela, campoPesquisa, false, 0);
        }
        /// <summary>
        /// In-memory reverse of Excluir; like it, it needs a non-null UsuarioExclusao and passes
        /// only the key to Connection.
        /// </summary>
        public static bool Liberar(Caixa model)
        {
            Dictionary<string, object> campoPesquisa = new Dictionary<string, object>
            {
                { _CodigoCaixa, model.CodigoCaixa }
            };
            // MinValue is the "not deleted" marker that Definir checks.
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;
            return Connection.LiberarRegistro(NomeTabela, campoPesquisa);
        }
        /// <summary>
        /// Returns a new empty Caixa when the code is missing, the register is deleted, or the
        /// query fails. Callers can spot this case by a CodigoCaixa that was never set.
        /// </summary>
        public static Caixa Recuperar(int codigoCaixa)
        {
            Caixa caixa = new Caixa();
            // The DataHoraExclusao filter hides deleted registers here, unlike Listar.
            string sql = $"SELECT {Campos} WHERE {NomeTabela}.DataHoraExclusao is null AND {NomeTabela}.{_CodigoCaixa}={codigoCaixa}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                    caixa = Definir(dt.Rows[0]);
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return caixa;
        }
        /// <summary>
        /// Same lookup as Recuperar, reduced to code and name, with the same empty-object result
        /// when nothing matches.
        /// </summary>
        public static CaixaMin RecuperarMin(int codigoCaixa)
        {
            CaixaMin caixa = new CaixaMin();
            string sql = $"SELECT {CamposMin} WHERE {NomeTabela}.DataHoraExclusao is null AND {NomeTabela}.{_CodigoCaixa}={codigoCaixa}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                    caixa = DefinirMin(dt.Rows[0]);
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return caixa;
        }
        /// <summary>
        /// Lists every register, deleted ones included, newest code first; the IsExcluido flag set
        /// in Definir tells them apart.
        /// </summary>
        public static List<Caixa> Listar()
        {
            List<Caixa> caixas = new List<Caixa>();
            string sql = $"SELECT {Campos} ORDER BY {NomeTabela}.{_CodigoCaixa} DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    Caixa caixa = Definir(dr);
                    caixas.Add(caixa);
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return caixas;
        }
        /// <summary>
        /// Lists only registers that are not deleted, in whatever order the database returns them.
        /// </summary>
        public static List<CaixaMin> ListarMin()
        {
            List<CaixaMin> caixas = new List<CaixaMin>();
            string sql = $"SELECT {CamposMin} WHERE {NomeTabela}.DataHoraExclusao is null";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    CaixaMin caixa = DefinirMin(dr);
                    caixas.Add(caixa);
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return caixas;
        }

        #region Históricos

        /// <summary>
        /// Opens a session. The opening time is always the current time, whatever
        /// historico.DataHoraAbertura holds, and historico.Caixa must be non-null. The empty key
        /// map is passed as the lookup argument here, while FecharCaixa passes the session code.
        /// </summary>
        public static bool GravarHistorico(Historico historico, bool isGravarLog = true)
        {
            Dictionary<string, object> campos = new Dictionary<string, object>
            {
                { _CodigoCaixaHistorico, historico.CodigoCaixaHistorico },
                { _RegistroCaixa, historico.Caixa.CodigoCaixa },
                { _DataHoraAbertura, DateTime.Now },
                { _SaldoInicial, historico.SaldoInicial }
            };
            return Connection.GravarRegistro("CaixasHistorico", new Dictionary<string, object>(), campos, isGravarLog, false);
        }
        /// <summary>
        /// Closes a session by writing the current time and SaldoFinal to its CaixasHistorico row.
        /// Once DataHoraFechamento is set, RecuperarHistoricoCaixaAberto no longer returns that
        /// session.
        /// </summary>
        public static bool FecharCaixa(Historico historico)
        {
            Dictionary<string, object> campoPesquisa = new Dictionary<string, object>
            {
                { _CodigoCaixaHistorico, historico.CodigoCaixaHistorico }
            };
            Dictionary<string, object> campos = new Dictionary<string, object>
            {
                { _CodigoCaixaHistorico, historico.CodigoCaixaHistorico },
                { _DataHoraFechamento, DateTime.Now },
                { _SaldoFinal, historico.SaldoFinal }
            };
            // Log writing is disabled here (false) regardless of any caller choice, unlike
            // GravarHistorico.
            return Connection.GravarRegistro("CaixasHistorico", campoPesquisa, campos, false, false);
        }
        /// <summary>
        /// Finds the open session of a register: its row with a null closing time. If several are
        /// open, only the first row returned is used. If none is open, an empty Historico comes
        /// back, and callers can test its CodigoCaixaHistorico for that case. Caixa and SaldoFinal
        /// are not filled.
        /// </summary>
        public static Historico RecuperarHistoricoCaixaAberto(int codigoCaixa)
        {
            Historico historico = new Historico();
            string sql = $"SELECT * FROM CaixasHistorico WHERE {_RegistroCaixa}={codigoCaixa} AND {_DataHoraFechamento} is null";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                {
                    historico.CodigoCaixaHistorico = Functions.Auxiliar.IsInt(dt.Rows[0][_CodigoCaixaHistorico].ToString());
                    historico.DataHoraAbertura = Functions.Auxiliar.IsDate(dt.Rows[0][_DataHoraAbertura].ToString());
                    // For an open session this column is null in the database, which is why it is
                    // read through IsDate like the other dates.
                    historico.DataHoraFechamento = Functions.Auxiliar.IsDate(dt.Rows[0][_DataHoraFechamento].ToString());
                    historico.SaldoInicial = Functions.Auxiliar.IsDecimal(dt.Rows[0][_SaldoInicial].ToString());
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return historico;
        }
        /// <summary>
        /// Lists all sessions of all registers, newest first. The LEFT JOIN keeps sessions whose
        /// register row no longer exists; their register name and code are read from the null join
        /// columns.
        /// </summary>
        public static List<Historico> ListarHistoricos()
        {
            List<Historico> historicos = new List<Historico>();
            string sql = $@"SELECT CaixasHistorico.{_CodigoCaixaHistorico}, CaixasHistorico.{_DataHoraAbertura}, CaixasHistorico.{_DataHoraFechamento}, CaixasHistorico.{_SaldoInicial}, CaixasHistorico.{_SaldoFinal},
            Caixas.NomeCaixa, Caixas.CodigoCaixa
            FROM CaixasHistorico
            LEFT JOIN Caixas ON Caixas.CodigoCaixa = CaixasHistorico.{_RegistroCaixa}
            ORDER BY CaixasHistorico.{_CodigoCaixaHistorico} DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    Historico historico = new Historico
                    {
                        CodigoCaixaHistorico = Functions.Auxiliar.IsInt(dr[_CodigoCaixaHistorico].ToString()),
                        Caixa = new CaixaMin()
                        {
                            CodigoCaixa = Functions.Auxiliar.IsInt(dr[_CodigoCaixa].ToString()),
                            NomeCaixa = dr[_NomeCaixa].ToString()
                        },
                        DataHoraAbertura = Functions.Auxiliar.IsDate(dr[_DataHoraAbertura].ToString()),
                        DataHoraFechamento = Functions.Auxiliar.IsDate(dr[_DataHoraFechamento].ToString()),
                        DataHoraFechamentoStr = Functions.Auxiliar.IsDate(dr[_DataHoraFechamento].ToString()).Equals(DateTime.MinValue) ? "N/A" : Functions.Auxiliar.IsDate(dr[_DataHoraFechamento].ToString()).ToString(),
                        SaldoInicial = Functions.Auxiliar.IsDecimal(dr[_SaldoInicial].ToString()),
                        SaldoFinal = Functions.Auxiliar.IsDecimal(dr[_SaldoFinal].ToString())
                    };
                    historicos.Add(historico);
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return historicos;
        }
        /// <summary>
        /// Returns only closed sessions of one register, ordered newest first. The opening column
        /// is passed through Connection.DataHoraParaDataSQL and compared with both bounds
        /// inclusively (&gt;= and &lt;=). Caixa is left unset on each result.
        /// </summary>
        public static List<Historico> ListarHistoricosPeriodoPorCaixa(DateTime dataInicial, DateTime dataFinal, int codigoCaixa)
        {
            List<Historico> historicos = new List<Historico>();
            string sql = $@"SELECT * FROM CaixasHistorico
            WHERE {_RegistroCaixa} = {codigoCaixa} AND {_DataHoraFechamento} is not null 
                AND {Connection.DataHoraParaDataSQL($"{_DataHoraAbertura}")} >= {Connection.Adt(dataInicial)} 
                AND {Connection.DataHoraParaDataSQL($"{_DataHoraAbertura}")} <= {Connection.Adt(dataFinal)}
            ORDER BY {_CodigoCaixaHistorico} DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    Historico historico = new Historico
                    {
                        CodigoCaixaHistorico = Functions.Auxiliar.IsInt(dr[_CodigoCaixaHistorico].ToString()),
                        DataHoraAbertura = Functions.Auxiliar.IsDate(dr[_DataHoraAbertura].ToString()),
                        DataHoraFechamento = Functions.Auxiliar.IsDate(dr[_DataHoraFechamento].ToString()),
                        DataHoraFechamentoStr = Functions.Auxiliar.IsDate(dr[_DataHoraFechamento].ToString()).Equals(DateTime.MinValue) ? "N/A" : Functions.Auxiliar.IsDate(dr[_DataHoraFechamento].ToString()).ToString(),
                        SaldoInicial = Functions.Auxiliar.IsDecimal(dr[_SaldoInicial].ToString()),
                        SaldoFinal = Functions.Auxiliar.IsDecimal(dr[_SaldoFinal].ToString())
                    };
                    historicos.Add(historico);
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return historicos;
        }
        /// <summary>
        /// Writes only SaldoFinal and leaves DataHoraFechamento alone, so an open session stays
        /// open and RecuperarHistoricoCaixaAberto still finds it.
        /// </summary>
        public static bool AtualizarSaldoFinal(Historico historico)
        {
            Dictionary<string, object> campoPesquisa = new Dictionary<string, object>
            {
                { _CodigoCaixaHistorico, historico.CodigoCaixaHistorico }
            };
            Dictionary<string, object> campos = new Dictionary<string, object>
            {
                { _CodigoCaixaHistorico, historico.CodigoCaixaHistorico },
                { _SaldoFinal, historico.SaldoFinal }
            };
            return Connection.GravarRegistro("CaixasHistorico", campoPesquisa, campos, false, false);
        }

        #endregion

        #region Movimentações

        /// <summary>
        /// Adds one movement to a session. CaixaHistorico, FormaPagamento and Saida must all be
        /// non-null, since each is dereferenced without a check and there is no try/catch. The
        /// movement time is always the current time.
        /// </summary>
        public static bool GravarMovimentacao(Movimentacao movimentacao, bool isGravarLog = true)
        {
            Dictionary<string, object> campos = new Dictionary<string, object>
            {
                { _RegistroCaixaHistorico, movimentacao.CaixaHistorico.CodigoCaixaHistorico },
                { _RegistroFormaPagamento, movimentacao.FormaPagamento.CodigoFormaPagamento },
                { _Valor, movimentacao.Valor },
                { _TaxaCredenciadora, movimentacao.TaxaCredenciadora },
                { _RegistroCredenciadora, movimentacao.RegistroCredenciadora },
                { _LucroLiquido, movimentacao.LucroLiquido },
                { _Observacao, movimentacao.Observacao },
                { _TipoMovimentacao, movimentacao.TipoMovimentacao },
                { _DataHoraMovimentacao, DateTime.Now },
                { _RegistroSaida, movimentacao.Saida.CodigoSaida }
            };
            return Connection.GravarRegistro("CaixasMovimentacoes", new Dictionary<string, object>(), campos, isGravarLog, false);
        }
        /// <summary>
        /// Totals one session's non-deleted movements of one type, with one entry per pair of
        /// payment form and exit. Example: form 3 with values 10 and 15 on exit 7 gives one entry
        /// with Valor 25; the same values split over exits 7 and 8 give two entries. The INNER JOIN
        /// drops movements whose payment form has no FormasPagamento row.
        /// </summary>
        public static List<Movimentacao> ListarFormasPagamentoPorCaixaHistorico(int codigoCaixaHistorico, int tipoMovimentacao)
        {
            List<Movimentacao> movimentacoes = new List<Movimentacao>();
            string sql = $@"SELECT CaixasMovimentacoes.RegistroFormaPagamento,
                                    CaixasMovimentacoes.RegistroSaida, 
                                    FormasPagamento.NomeFormaPagamento, 
                                    SUM(CaixasMovimentacoes.Valor) AS Valor,
                                    SUM(CaixasMovimentacoes.LucroLiquido) AS Lucro
                            FROM CaixasMovimentacoes
                            INNER JOIN FormasPagamento ON FormasPagamento.CodigoFormaPagamento = CaixasMovimentacoes.RegistroFormaPagamento
                            WHERE CaixasMovimentacoes.RegistroCaixaHistorico = {codigoCaixaHistorico} 
                            AND CaixasMovimentacoes.TipoMovimentacao = {tipoMovimentacao} AND CaixasMovimentacoes.DataHoraExclusao is null
                            GROUP BY CaixasMovimentacoes.RegistroFormaPagamento, FormasPagamento.NomeFormaPagamento, CaixasMovimentacoes.RegistroSaida";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    Movimentacao movimentacao = new Movimentacao
                    {
                        FormaPagamento = new FormaPagamentoMin()
                        {
                            CodigoFormaPagamento = Functions.Auxiliar.IsInt(dr[Movimentacao._RegistroFormaPagamento].ToString()),
                            NomeFormaPagamento = dr[FormaPagamentoMin._NomeFormaPagamento].ToString()
                        },
                        Valor = Functions.Auxiliar.IsDecimal(dr[Movimentacao._Valor].ToString()),
                        LucroLiquido = Functions.Auxiliar.IsDecimal(dr["Lucro"].ToString()),
                        Saida = new Saida { CodigoSaida = Functions.Auxiliar.IsInt(dr[Movimentacao._RegistroSaida].ToString()) },
                    };
                    movimentacoes.Add(movimentacao);
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return movimentacoes;
        }
        /// <summary>
        /// Same totals as ListarFormasPagamentoPorCaixaHistorico, but grouped by payment form only,
        /// so exits are merged. In the example above, values 10 and 15 on exits 7 and 8 give one
        /// entry of 25. Saida is left null on each result.
        /// </summary>
        public static List<Movimentacao> ListarFormasPagamentoPorCaixaHistoricoEntradas(int codigoCaixaHistorico, int tipoMovimentacao)
        {
            List<Movimentacao> movimentacoes = new List<Movimentacao>();
            string sql = $@"SELECT CaixasMovimentacoes.RegistroFormaPagamento,
                                    FormasPagamento.NomeFormaPagamento, 
                                    SUM(CaixasMovimentacoes.Valor) AS Valor,
                                    SUM(CaixasMovimentacoes.LucroLiquido) AS Lucro
                            FROM CaixasMovimentacoes
                            INNER JOIN FormasPagamento ON FormasPagamento.CodigoFormaPagamento = CaixasMovimentacoes.RegistroFormaPagamento
                            WHERE CaixasMovimentacoes.RegistroCaixaHistorico = {codigoCaixaHistorico} 
                            AND CaixasMovimentacoes.TipoMovimentacao = {tipoMovimentacao} AND CaixasMovimentacoes.DataHoraExclusao is null
                            GROUP BY CaixasMovimentacoes.RegistroFormaPagamento, FormasPagamento.NomeFormaPagamento";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    Movimentacao movimentacao = new Movimentacao
                    {
                        FormaPagamento = new FormaPagamentoMin()
                        {
                            CodigoFormaPagamento = Functions.Auxiliar.IsInt(dr[Movimentacao._RegistroFormaPagamento].ToString()),
                            NomeFormaPagamento = dr[FormaPagamentoMin._NomeFormaPagamento].ToString()
                        },
                        Valor = Functions.Auxiliar.IsDecimal(dr[Movimentacao._Valor].ToString()),
                        LucroLiquido = Functions.Auxiliar.IsDecimal(dr["Lucro"].ToString())
                    };
                    movimentacoes.Add(movimentacao);
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return movimentacoes;
        }
        /// <summary>
        /// Lists every movement of a session, deleted ones included, newest first, with all stored
        /// fields. The LEFT JOINs keep movements whose payment form or excluding user has no
        /// matching row.
        /// </summary>
        public static List<Movimentacao> ListarMovimentacoesPorCaixaHistorico(int codigoCaixaHistorico)
        {
            List<Movimentacao> movimentacoes = new List<Movimentacao>();
            string sql = $@"SELECT CaixasMovimentacoes.*, 
                FormasPagamento.NomeFormaPagamento, UsuarioExclusao.NomeUsuario NomeUsuarioExclusao
                FROM CaixasMovimentacoes
                LEFT JOIN FormasPagamento ON FormasPagamento.CodigoFormaPagamento = CaixasMovimentacoes.RegistroFormaPagamento
                LEFT JOIN Usuarios UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = CaixasMovimentacoes.RegistroUsuarioExclusao
                WHERE CaixasMovimentacoes.RegistroCaixaHistorico = {codigoCaixaHistorico}
                ORDER BY CaixasMovimentacoes.CodigoCaixaMovimentacao DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    Movimentacao movimentacao = new Movimentacao
                    {
                        CaixaHistorico = new Historico()
                        {
                            CodigoCaixaHistorico = Functions.Auxiliar.IsInt(dr[Movimentacao._RegistroCaixaHistorico].ToString())
                        },
                        CodigoCaixaMovimentacao = Functions.Auxiliar.IsInt(dr[Movimentacao._CodigoCaixaMovimentacao].ToString()),
                        FormaPagamento = new FormaPagamentoMin()
                        {
                            CodigoFormaPagamento = Functions.Auxiliar.IsInt(dr[Movimentacao._RegistroFormaPagamento].ToString()),
                            NomeFormaPagamento = dr[FormaPagamentoMin._NomeFormaPagamento].ToString()
                        },
                        Valor = Functions.Auxiliar.IsDecimal(dr[Movimentacao._Valor].ToString()),
                        LucroLiquido = Functions.Auxiliar.IsDecimal(dr[Movimentacao._LucroLiquido].ToString()),
                        Observacao = dr[Movimentacao._Observacao].ToString(),
                        DataHoraMovimentacao = Functions.Auxiliar.IsDate(dr[Movimentacao._DataHoraMovimentacao].ToString()),
                        TipoMovimentacao = Functions.Auxiliar.IsInt(dr[Movimentacao._TipoMovimentacao].ToString()),
                        MotivoExclusao = dr[Movimentacao._MotivoExclusao].ToString(),
                        DataHoraExclusao = Functions.Auxiliar.IsDate(dr[Movimentacao._DataHoraExclusao].ToString()),
                        UsuarioExclusao = new UsuarioMin()
                        {
                            CodigoUsuario = Functions.Auxiliar.IsInt(dr[Movimentacao._RegistroUsuarioExclusao].ToString()),
                            NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                        },
                        Saida = new Saida { CodigoSaida = Functions.Auxiliar.IsInt(dr[Movimentacao._RegistroSaida].ToString()) }
                    };
                    // Deletion is detected the same way as for registers: any DataHoraExclusao
                    // other than MinValue.
                    if (!movimentacao.DataHoraExclusao.Equals(DateTime.MinValue)) movimentacao.IsExcluido = true;
                    movimentacoes.Add(movimentacao);
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return movimentacoes;
        }
        /// <summary>
        /// Returns only movement codes for one exit, ascending, with deleted movements included;
        /// every other property keeps its default.
        /// </summary>
        public static List<Movimentacao> ListarMovimentacoesPorSaida(int registroSaida)
        {
            List<Movimentacao> movimentacoes = new List<Movimentacao>();
            string sql = $@"SELECT {Movimentacao._CodigoCaixaMovimentacao} FROM CaixasMovimentacoes WHERE {Movimentacao._RegistroSaida} = {registroSaida} ORDER BY {Movimentacao._CodigoCaixaMovimentacao}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    Movimentacao movimentacao = new Movimentacao
                    {
                        CodigoCaixaMovimentacao = Functions.Auxiliar.IsInt(dr[Movimentacao._CodigoCaixaMovimentacao].ToString())
                    };
                    movimentacoes.Add(movimentacao);
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return movimentacoes;
        }
        /// <summary>
        /// Lists a session's delivery movements for one courier. A movement is matched to its exit
        /// by equal Observacao text rather than by RegistroSaida, and only observations starting
        /// with "Delivery " (the LIKE pattern) qualify.
        /// </summary>
        public static List<Movimentacao> ListarMovimentacoesPorDelivery(int registroCaixaHistorico, int registroEntregador)
        {
            List<Movimentacao> movimentacoes = new List<Movimentacao>();
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando($@"SELECT m.*, s.{Saida._RegistroEntregador}, s.{Saida._TaxaEntrega}, fp.{FormaPagamentoMin._NomeFormaPagamento} FROM caixasmovimentacoes AS m 
                                    INNER JOIN saidas AS s on m.{Movimentacao._Observacao} = s.{Saida._Observacao}
                                    LEFT JOIN formaspagamento as fp On m.{Movimentacao._RegistroFormaPagamento} = fp.{FormaPagamentoMin._CodigoFormaPagamento}
                                    WHERE m.{Movimentacao._RegistroCaixaHistorico} = {registroCaixaHistorico} 
                                    AND s.{Saida._RegistroEntregador} = {registroEntregador} 
                                    AND m.{Movimentacao._Observacao} LIKE 'Delivery %'", Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        movimentacoes.Add(
                            new Movimentacao()
                            {
                                FormaPagamento = new FormaPagamentoMin()
                                {
                                    CodigoFormaPagamento = Functions.Auxiliar.IsInt(dr[Movimentacao._RegistroFormaPagamento].ToString()),
                                    NomeFormaPagamento = dr[FormaPagamentoMin._NomeFormaPagamento].ToString()
                                },
                                Valor = Functions.Auxiliar.IsDecimal(dr[Movimentacao._Valor].ToString()) - Functions.Auxiliar.IsDecimal(dr[Saida._TaxaEntrega].ToString()),
                                RegistroEntregador = Functions.Auxiliar.IsInt(dr[Saida._RegistroEntregador].ToString())
                            }
                            );
                    }
                }
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return movimentacoes;
        }
        /// <summary>
        /// Soft-deletes a movement in two ordered steps: the exclusion reason is written first,
        /// then ExcluirRegistro marks the row with the given user. The first call's result is
        /// ignored, so the return value reflects only the second. The key includes the session
        /// code, so CaixaHistorico must be non-null.
        /// </summary>
        public static bool ExcluirMovimentacao(Movimentacao movimentacao, int codigoUsuario)
        {
            Dictionary<string, object> campoPesquisa = new Dictionary<string, object>
            {
                { _CodigoCaixaMovimentacao, movimentacao.CodigoCaixaMovimentacao },
                { _RegistroCaixaHistorico, movimentacao.CaixaHistorico.CodigoCaixaHistorico }
            };
            Dictionary<string, object> campos = new Dictionary<string, object>
            {
                { _CodigoCaixaMovimentacao, movimentacao.CodigoCaixaMovimentacao },
                { _RegistroCaixaHistorico, movimentacao.CaixaHistorico.CodigoCaixaHistorico },
                { Movimentacao._MotivoExclusao, movimentacao.MotivoExclusao }
            };
            Connection.GravarRegistro("CaixasMovimentacoes", campoPesquisa, campos, false, false);
            return Connection.ExcluirRegistro("CaixasMovimentacoes", campoPesquisa, false, codigoUsuario);
        }
        /// <summary>
        /// Differs from ExcluirMovimentacao by keying on the movement code alone, passing true as
        /// the third argument and user 0, and writing no exclusion reason.
        /// </summary>
        public static bool ExcluirMovimentacaoReal(Movimentacao movimentacao)
        {
            Dictionary<string, object> campoPesquisa = new Dictionary<string, object>
            {
                { _CodigoCaixaMovimentacao, movimentacao.CodigoCaixaMovimentacao }
            };
            return Connection.ExcluirRegistro("CaixasMovimentacoes", campoPesquisa, true, 0);
        }     

        #endregion

        #region Contagem

        /// <summary>
        /// Sums one session's non-deleted revenue movements per exit type and returns them as
        /// (Comanda, Livre, Delivery, Balcao). The WHERE conditions on cm columns drop exits with
        /// no matching movement, despite the LEFT JOIN. Example: rows Comanda 120.00 and Delivery
        /// 80.50 give (120.00, 0, 80.50, 0).
        /// </summary>
        public static Tuple<decimal, decimal, decimal, decimal> ListarValoresPorCaixaHistorico(int codigoCaixaHistorico)
        {
            decimal valorComanda = 0, valorLivre = 0, valorDelivery = 0, valorBalcao = 0;
            // Starts at all zeros, which is what the caller gets if the query or parsing fails.
            Tuple<decimal, decimal, decimal, decimal> valores = new Tuple<decimal, decimal, decimal, decimal>(0.0M, 0.0M, 0.0M, 0.0M);
            string sql = $@"SELECT s.{Saida._TipoSaida}, sum(cm.{Movimentacao._Valor}) as {Movimentacao._Valor} FROM Saidas as s
                            LEFT JOIN CaixasMovimentacoes as cm on s.{Saida._CodigoSaida} = cm.{Movimentacao._RegistroSaida}
                            WHERE s.{Saida._DataHoraExclusao} is null and cm.{Movimentacao._DataHoraExclusao} is null AND cm.{Movimentacao._RegistroCaixaHistorico} = {codigoCaixaHistorico} AND cm.{Movimentacao._TipoMovimentacao} = {(int)Movimentacao.Tipo.Receita}
                            GROUP BY s.{Saida._TipoSaida};";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    // Parsing ignores case. A value that names no TipoSaida member throws, and the
                    // catch then discards any totals already collected, since the tuple is only
                    // built after the loop.
                    TipoSaida tipoSaida = (TipoSaida)Enum.Parse(typeof(TipoSaida), dr[Saida._TipoSaida].ToString(), true);
                    decimal valor = Functions.Auxiliar.IsDecimal(dr[Movimentacao._Valor].ToString());
                    if (tipoSaida.Equals(TipoSaida.Comanda))
                        valorComanda = valor;
                    else if (tipoSaida.Equals(TipoSaida.Livre))
                        valorLivre = valor;
                    else if (tipoSaida.Equals(TipoSaida.Delivery))
                        valorDelivery = valor;
                    else
                        valorBalcao = valor;
                }
                // The result tuple is built only after every row has parsed, so a failure partway
                // leaves the all-zero default in place.
                valores = new Tuple<decimal, decimal, decimal, decimal>(valorComanda, valorLivre, valorDelivery, valorBalcao);
            }
            catch (Exception ex) { Functions.Auxiliar.RecuperarErro(ex, true); }
            return valores;
        }

        #endregion

        #endregion
    }
}
