/*
 * Lists payment methods and their operator links through the injected DbSession, and disposes the
 * session at the end of each call.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Infra.Data;
using Dapper;
using Microsoft.Extensions.Logging;

namespace AlveTra.API.Infra.Repository.Financeiro.Pagamentos
{
    public class FormaPagamentoRepository : IFormaPagamentoRepository
    {
        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public FormaPagamentoRepository(DbSession session, ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }

        public async Task<IEnumerable<FormaPagamento>> ListarAsync()
        {
            using (_session)
            {
                // Keeps non-deleted methods that are not hidden at the front counter. Since NULL
                // <> 1 is not true in SQL, rows whose OcultarNaFrenteCaixa is NULL are excluded
                // too.
                string query = "select * from formaspagamento where DataHoraExclusao is null and OcultarNaFrenteCaixa <> 1";
                return await _session.Connection.QueryAsync<FormaPagamento>(query);
            }
        }

        public async Task<IEnumerable<FormaPagamentoOperadora>> ListarFormasPagamentoOperadorasAsync()
        {
            using (_session)
            {
                // Returns every row, with no deletion filter.
                string query = "SELECT * FROM FormasPagamentoOperadoras";
                return await _session.Connection.QueryAsync<FormaPagamentoOperadora>(query);
            }
        }
    }
}
