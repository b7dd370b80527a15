/*
 * Reads one user's synchronization record for a named table from RegistrosSincronizacao through
 * Dapper and wraps it in a RegistroSincronizacao. The listing services below use that record to
 * narrow what an incremental synchronization returns.
 */
using AlveTra.API.Domain;
using AlveTra.API.Domain.Venda.Comandas;
using AlveTra.API.Infra.Data;
using Dapper;
using Microsoft.Extensions.Logging;

namespace AlveTra.API.Infra.Repository
{
    public class Repository : IRepository
    {
        private readonly ILogger<Comanda> _logger;
        private readonly DbSession _session;

        public Repository(DbSession session, ILogger<Comanda> logger)
        {
            _logger = logger;
            _session = session;
        }

        public async Task<RegistroSincronizacao> ListarRegistrosAsync(int usuario, string tabela, string filtros = "")
        {
            var sql = "SELECT Registros FROM RegistrosSincronizacao WHERE RegistroUsuario = @usuario AND NomeTabela= @tabela";

            // filtros is concatenated as raw SQL text after the WHERE clause and is not bound as a
            // parameter, so it must be a complete fragment that can follow the existing
            // conditions.
            if (!string.IsNullOrWhiteSpace(filtros))
            {
                sql = $"{sql} {filtros}";
            }

            // The using block disposes the injected _session when it ends, including after the
            // early return below.
            using (_session)
            {
                var registros = await _session.Connection.QueryFirstOrDefaultAsync<string>(sql, new { usuario, tabela });
                // A missing row and an empty value both yield an empty RegistroSincronizacao
                // rather than null.
                if (string.IsNullOrEmpty(registros))
                    return new RegistroSincronizacao();
                return new RegistroSincronizacao(registros);
            }
        }
    }
}
