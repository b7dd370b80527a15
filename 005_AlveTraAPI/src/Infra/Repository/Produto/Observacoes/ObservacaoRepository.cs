/*
 * Reads observation entries (code and name) through Dapper on the injected DbSession connection,
 * and always leaves out rows whose DataHoraExclusao is set. ListarAsync returns every such entry.
 * ListarPorMercadoriaAsync returns those linked to one merchandise and size, and
 * ListarPorCodigosAsync merges that set with the entries linked to a category. Each method wraps
 * the shared session in a using block, so the session is disposed once that method's query
 * completes. Dapper's default buffered QueryAsync has already read every row by then.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Domain.Produto.Observacao;
using AlveTra.API.Infra.Data;
using Dapper;

namespace AlveTra.API.Infra.Repository.Produto.Observacoes
{
    public class ObservacaoRepository : IObservacaoRepository
    {
        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public ObservacaoRepository(DbSession session, ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }
        /// <summary>
        /// There is no ORDER BY here, so the rows come back in whatever order the database returns
        /// them.
        /// </summary>
        public async Task<IEnumerable<Observacao>> ListarAsync()
        {
            using(_session)
            {
                var querySql = @"SELECT CodigoObservacao, NomeObservacao FROM Observacoes WHERE DataHoraExclusao IS NULL";
                var lista = await _session.Connection.QueryAsync<Observacao>(querySql);
                return lista;
            }
        }

        /// <summary>
        /// The result is the union of two sets: observations linked in MercadoriasObservacoes to
        /// this merchandise with exactly this size string, and observations linked in
        /// CategoriasObservacoes to this category. UNION drops duplicate rows, so an observation
        /// linked both ways is listed once, and the final ORDER BY sorts the merged list by name.
        /// With the default empty registroTamanho, only link rows whose size column equals the
        /// empty string match, because a NULL size never equals it.
        /// </summary>
        public async Task<IEnumerable<Observacao>> ListarPorCodigosAsync(int registroMercadoria, int registroCategoria, string registroTamanho = "")
        {
            using(_session)
            {
                var querySql = @"SELECT o.CodigoObservacao, o.NomeObservacao
                                                     FROM Observacoes AS o
                                                     WHERE o.DataHoraExclusao IS NULL AND o.CodigoObservacao IN 
	                                                    (
		                                                    SELECT DISTINCT mo.RegistroObservacao FROM MercadoriasObservacoes AS mo
		                                                    WHERE mo.RegistroMercadoria = @registroMercadoria AND mo.RegistroMercadoriaTamanho = @registroTamanho
	                                                    )
	                                                    UNION
	                                            (SELECT o.CodigoObservacao, o.NomeObservacao                                                           
		                                            FROM Observacoes AS o
		                                            WHERE o.DataHoraExclusao IS NULL 
			                                        AND o.CodigoObservacao IN 
				                                        (
					                                        SELECT DISTINCT co.RegistroObservacao FROM CategoriasObservacoes AS co
					                                        WHERE co.RegistroCategoria = @registroCategoria
				                                        ))
	                                                ORDER BY NomeObservacao";

                // Dapper binds each property of the anonymous object to the @ parameter of the
                // same name.
                var lista = await _session.Connection.QueryAsync<Observacao>(querySql, new { registroMercadoria, registroCategoria, registroTamanho });
                return lista;
            }
        }
        /// <summary>
        /// Uses the same filter as the first half of ListarPorCodigosAsync, without the category
        /// set. For example, merchandise 12 with size "" returns only the links stored with an
        /// empty size, sorted by name.
        /// </summary>
        public async Task<IEnumerable<Observacao>> ListarPorMercadoriaAsync(int registroMercadoria, string registroTamanho = "")
        {
            using(_session)
            {
                var querySql = @"SELECT o.CodigoObservacao
                                                            , o.NomeObservacao
                                                           
                                                    FROM Observacoes AS o
                                                    WHERE o.DataHoraExclusao IS NULL AND o.CodigoObservacao IN 
                                                        (
                                                            SELECT DISTINCT mo.RegistroObservacao FROM MercadoriasObservacoes AS mo
                                                            WHERE mo.RegistroMercadoria = @registroMercadoria AND mo.RegistroMercadoriaTamanho = @registroTamanho
                                                        )
                                                    ORDER BY o.NomeObservacao";

                var lista = await _session.Connection.QueryAsync<Observacao>(querySql, new { registroMercadoria, registroTamanho });
                return lista;
            }
        }
    }
}
