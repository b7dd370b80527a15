/*
 * Lists complement types not marked as deleted by running one Dapper query on the injected
 * DbSession, which the using block disposes when the query finishes.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Domain.Produto.Complemento;
using AlveTra.API.Infra.Data;
using Dapper;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Produto.Complementos
{
    public class TipoComplementoRepository : ITipoComplementoRepository
    {

        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public TipoComplementoRepository(DbSession session, ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }


        public async Task<IEnumerable<TipoComplemento>> ListarAsync()
        {
            using (_session)
            {
                // Only rows with a null DataHoraExclusao are returned, and the five listed columns
                // map by name onto TipoComplemento properties; no ORDER BY is applied, so rows
                // come back in the database's order, not sorted by OrdemExibicao.
                var sql = @"SELECT CodigoTipoComplemento
                                                    , NomeTipoComplemento
                                                    , QuantidadeMaximaComplementos
                                                    , AcrescimoAposQuantidadeMaximaComplementos
                                                    , OrdemExibicao 
                                            FROM TiposComplementos
                                            WHERE DataHoraExclusao IS NULL";

                return await _session.Connection.QueryAsync<TipoComplemento>(sql);
            }
        }
    }
}
