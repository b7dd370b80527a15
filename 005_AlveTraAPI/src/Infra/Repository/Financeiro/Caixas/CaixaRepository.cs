/*
 * Reads and writes cash-register data through the injected DbSession. It records an opening in
 * CaixasHistorico, lists registers not marked deleted, and finds a user's open history and default
 * register name through Usuarios.RegistroCaixaPadrao. Every method wraps its work in using
 * (_session), so the session and its connection are disposed when that method ends.
 */
using AlveTra.API.Domain.Financeiro.Caixas;
using AlveTra.API.Infra.Data;
using Dapper;
using Microsoft.Extensions.Logging;

namespace AlveTra.API.Infra.Repository.Financeiro.Caixas
{
    public class CaixaRepository : ICaixaRepository
    {
        private readonly ILogger<Caixa> _logger;
        private readonly DbSession _session;

        public CaixaRepository(DbSession session, ILogger<Caixa> logger)
        {
            _logger = logger;
            _session = session;
        }

        /// <summary>
        /// Inserts the opening with the current local time and reads the new key with
        /// LAST_INSERT_ID() in the same command on the same connection, so the id returned belongs
        /// to this insert.
        /// </summary>
        public async Task<int> GravarHistoricoAsync(int registroCaixa, decimal saldoInicial)
        {
            using (_session)
            {
                int id = await _session.Connection.ExecuteScalarAsync<int>(
                    @"INSERT INTO CaixasHistorico 
                                                    (
                                                          RegistroCaixa
                                                        , DataHoraAbertura
                                                        , SaldoInicial
                                                    )
                                                    VALUES 
                                                    (
                                                          @registroCaixa
                                                        , @dataHoraAbertura
                                                        , @saldoInicial
                                                    ); SELECT LAST_INSERT_ID();"
                                                    , new
                                                    {
                                                        registroCaixa,
                                                        dataHoraAbertura = DateTime.Now,
                                                        saldoInicial,
                                                    }
                );
                // A result of zero or less is treated as a failure and raised as
                // InvalidOperationException.
                if (id <= 0) throw new InvalidOperationException("Não foi possivel salvar registroCaixa");

                return id;
            }
        }

        public async Task<IEnumerable<Caixa>> ListarAsync()
        {
            using (_session)
            {
                IEnumerable<Caixa> res = await _session.Connection.QueryAsync<Caixa>(
                    @"SELECT c.CodigoCaixa, c.NomeCaixa, c.DataHoraExclusao FROM Caixas AS c WHERE c.DataHoraExclusao IS NULL");
                return res;
            }
        }

        /// <summary>
        /// Looks up the user's RegistroCaixaPadrao, then the history of that register that is not
        /// yet closed (DataHoraFechamento NULL). With no match, QueryFirstOrDefaultAsync&lt;int&gt;
        /// returns 0; with several open rows, it returns the first one the database gives.
        /// </summary>
        public async Task<int> ObterCodigoCaixaPorUsuarioAsync(int registroUsuario)
        {
            using (_session)
            {
                int res = await _session.Connection.QueryFirstOrDefaultAsync<int>(
                     @"SELECT CodigoCaixaHistorico FROM CaixasHistorico 
                                                       WHERE RegistroCaixa=(SELECT RegistroCaixaPadrao FROM Usuarios WHERE CodigoUsuario= @codigoUsuario)
                                                            AND DataHoraFechamento IS NULL", new { codigoUsuario = registroUsuario });
                return res;
            }
        }

        public async Task<string> ObterNomeCaixaPadraoAsync(int registroUsuario)
        {
            using (_session)
            {
                // The LEFT JOIN on CodigoUsuario = @registroUsuario attaches that user's row to
                // every register, and the WHERE keeps the register whose code equals the user's
                // RegistroCaixaPadrao.
                Caixa res = await _session.Connection.QueryFirstOrDefaultAsync<Caixa>(
                @"SELECT NomeCaixa FROM Caixas LEFT JOIN Usuarios ON Usuarios.CodigoUsuario = @registroUsuario WHERE CodigoCaixa = RegistroCaixaPadrao", new { registroUsuario });
                // An unknown user, or one without a matching default register, gives no row, so
                // the method returns an empty string rather than null.
                return res?.NomeCaixa ?? string.Empty;
            }
        }
    }
}
