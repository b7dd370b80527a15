/*
 * Lists operators not marked deleted through the injected DbSession, which the using block
 * disposes once the query has run.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Infra.Data;
using Dapper;
using Microsoft.Extensions.Logging;

namespace AlveTra.API.Infra.Repository.Financeiro.Pagamentos
{
    public class OperadoraRepository : IOperadoraRepository
    {
        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public OperadoraRepository(DbSession session, ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }

        public async Task<IEnumerable<Operadora>> ListarAsync()
        {
            using (_session)
            {
                string query = "select * from operadoras where DataHoraExclusao IS NULL";
                // Dapper buffers QueryAsync results by default, so the rows are read before the
                // using block closes the connection.
                return await _session.Connection.QueryAsync<Operadora>(query);
            }
        }
    }
}
