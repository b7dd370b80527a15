/*
 * Reads product categories and their size settings, complement-type links and observations, each
 * method running one fixed SQL query through Dapper on the injected DbSession's connection and
 * mapping columns to domain properties by name. Every method wraps its work in a using block on
 * that shared session, so Dispose is called on it when the query completes or throws, and the
 * instance keeps no other state between calls.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Domain.Produto.Categoria;
using AlveTra.API.Infra.Data;
using Dapper;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Produto.Categorias
{
    public class CategoriaRepository : ICategoriaRepository
{
    private readonly ILogger<FormaPagamento> _logger;
    private readonly DbSession _session;

    public CategoriaRepository(DbSession session , ILogger<FormaPagamento> logger)
    {
        _logger = logger;
        _session = session;
    }

    public async Task<IEnumerable<Categoria>> ListarAsync()
    {
        using (_session)
        {
            // Only categories whose DataHoraExclusao is null are returned, so soft-deleted ones
            // are left out; the listed column names must match Categoria properties for Dapper to
            // fill them.
            var sql = @"SELECT c.CodigoCategoria
                                            , c.NomeCategoria
                                            , c.isPersonalizavel
                                            , c.DataHoraExclusao
                                            , c.Imagem
                                            , c.OrdemExibicao
                                            , c.isOcultarObservacaoCliente
                                            , c.isConsiderarPromocoesMercadoriasAdicionais
                                            , c.isPrevisaoEstoque
                                            , c.RegistroGrupo 
                                    FROM Categorias AS c
                                    WHERE c.DataHoraExclusao IS NULL";


            return await _session.Connection.QueryAsync<Categoria>(sql);

        }
    }

    public async Task<IEnumerable<CategoriaTamanho>> ListarTamanhosAsync()
    {
        using (_session)
        {
            // No deletion filter applies here; the alias renames
            // QuantidadeMaximaMercadoriasAdicionais so it maps onto the QuantidadeMaximaAdicional
            // property.
            var sql = @"SELECT ct.RegistroCategoria
                                                        , ct.CodigoTamanho
                                                        , ct.PrecoMercadoriaAdicional
                                                        , ct.isMercadoriaAdicional
                                                        , ct.QuantidadeMaximaMercadoriasAdicionais AS QuantidadeMaximaAdicional
                                                FROM CategoriasTamanhos AS ct";

            return await _session.Connection.QueryAsync<CategoriaTamanho>(sql);

        }
    }

    /// <summary>
    /// Busca complementos por categoria.
    /// </summary>
    public async Task<IEnumerable<CategoriaComplemento>> ListarComplementosAsync()
    {
        using (_session)
        {
            // RegistroTipoComplemento is aliased to RegistroComplemento so it fills that property
            // of CategoriaComplemento.
            var sql = @"SELECT RegistroCategoria, RegistroTipoComplemento AS RegistroComplemento FROM CategoriasTiposComplementos";


            return await _session.Connection.QueryAsync<CategoriaComplemento>(sql);

        }
    }

    public async Task<IEnumerable<CategoriaObservacao>> ListarObservacoesAsync()
    {
        using (_session)
        {
            // SELECT * maps every column by name, and Dapper ignores columns that have no matching
            // property.
            var sql = @"SELECT * FROM CategoriasObservacoes";


            return await _session.Connection.QueryAsync<CategoriaObservacao>(sql);

        }
    }

    }
}
