/*
 * Lists complements, either all non-deleted ones or those that apply to a given product, size and
 * category, by running SQL through Dapper on the injected DbSession connection. The product-based
 * queries resolve complement types through the MercadoriasTiposComplementos link table, and
 * ListarPorCodigosAsync adds the types linked to the product's category through
 * CategoriasTiposComplementos. Each method disposes the shared session through its using block
 * once its query ends.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Domain.Produto.Complemento;
using AlveTra.API.Infra.Data;
using Dapper;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Produto.Complementos
{
    public class ComplementoRepository : IComplementorRepository
    {
        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public ComplementoRepository(DbSession session , ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }
        public async Task<IEnumerable<Complemento>> ListarAsync()
        {
            using (_session)
            {
                // Soft-deleted complements, those with a DataHoraExclusao, are excluded; the
                // column list feeds the Complemento properties of the same names.
                var sql = @"SELECT c.CodigoComplemento
                                            , c.NomeComplemento
                                            , c.ValorComplemento
                                            , c.RegistroTipoComplemento
                                            , c.isAlterarQuantidade
                                            , c.DataHoraExclusao 
                                    FROM Complementos AS c
                                    WHERE c.DataHoraExclusao IS NULL";
              return await _session.Connection.QueryAsync<Complemento>(sql);

            }
        }

        /// <summary>
        /// The size defaults to an empty string, which matches only link rows whose
        /// RegistroMercadoriaTamanho is exactly empty, so link rows stored with an empty size are
        /// found by omitting it, while rows stored with a size code need that code passed.
        /// </summary>
        public async Task<IEnumerable<Complemento>> ListarPorMercadoriaAsync(int registroMercadoria, string registroTamanho = "")
        {
            using (_session)
            {
                // A complement qualifies when its type is linked to this product and size; results
                // are sorted by name, and NomeTipoComplemento and DataHoraExclusao are not
                // selected, so those Complemento properties keep their defaults.
                var sql = @"SELECT c.CodigoComplemento
                                                            , c.NomeComplemento
                                                            , c.ValorComplemento
                                                            , c.RegistroTipoComplemento
                                                            , c.isAlterarQuantidade
                                                    FROM Complementos AS c
                                                    WHERE c.DataHoraExclusao IS NULL AND  c.RegistroTipoComplemento IN 
                                                        (
                                                            SELECT DISTINCT RegistroTipoComplemento FROM MercadoriasTiposComplementos AS mt
                                                            WHERE mt.RegistroMercadoria = @registroMercadoria AND mt.RegistroMercadoriaTamanho = @registroTamanho
                                                        )
                                                    ORDER BY c.NomeComplemento";

                return await _session.Connection.QueryAsync<Complemento>(sql, new {  registroMercadoria, registroTamanho });

            }
        }

        // a solução por essa rota traz os complementos por grupo
        public async Task<IEnumerable<Complemento>> ListarPorCodigosAsync(int registroMercadoria, int registroCategoria, string registroTamanho = "")
        {
            using (_session)
            {
                // UNION joins two sets, complements whose type is linked to the product and size
                // and complements whose type is linked to the category, and drops identical rows,
                // so a complement reached both ways appears once; ORDER BY sorts the combined
                // result. For example, product 10 with size 'G' linked to type 3, and category 2
                // linked to types 3 and 5, yields the non-deleted complements of types 3 and 5,
                // each once, with the type name taken from TiposComplementos.
                var sql = @"SELECT c.CodigoComplemento
		                                                , c.NomeComplemento
                                                        , t.NomeTipoComplemento
		                                                , c.ValorComplemento
		                                                , c.RegistroTipoComplemento
		                                                , c.isAlterarQuantidade
                                                   FROM Complementos AS c
                                                   INNER JOIN TiposComplementos AS t 
                                                       ON t.CodigoTipoComplemento = c.RegistroTipoComplemento
                                                       WHERE c.DataHoraExclusao IS NULL AND  c.RegistroTipoComplemento IN 
	                                                    (
		                                                    SELECT DISTINCT RegistroTipoComplemento FROM MercadoriasTiposComplementos AS mt
		                                                    WHERE mt.RegistroMercadoria = @registroMercadoria AND mt.RegistroMercadoriaTamanho = @registroTamanho
	                                                    )
                                                    UNION
                                                (SELECT c.CodigoComplemento
		                                               , c.NomeComplemento
                                                       , t.NomeTipoComplemento
		                                               , c.ValorComplemento
		                                               , c.RegistroTipoComplemento
		                                               , c.isAlterarQuantidade
                                               FROM Complementos AS c
                                                    INNER JOIN TiposComplementos AS t 
                                                   ON t.CodigoTipoComplemento = c.RegistroTipoComplemento
                                               WHERE c.DataHoraExclusao IS NULL
		                                            AND c.RegistroTipoComplemento IN 
	                                               (
		                                               SELECT DISTINCT ct.RegistroTipoComplemento FROM CategoriasTiposComplementos AS ct
		                                               WHERE ct.RegistroCategoria = @registroCategoria
	                                               ))
                                               ORDER BY NomeComplemento";


                // Dapper binds the three anonymous-object members to @registroMercadoria,
                // @registroCategoria and @registroTamanho by name.
                return await _session.Connection.QueryAsync<Complemento>(sql, new { registroMercadoria, registroCategoria, registroTamanho });

            }
        }
    }
}
