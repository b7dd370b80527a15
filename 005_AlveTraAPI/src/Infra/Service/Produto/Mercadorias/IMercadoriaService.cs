
/*
 * Declares the goods service. Synchronization listings cover goods, their complements and their
 * sizes. Request-specific calls cover category listings, stock, image, additional goods and the
 * maximum count of additional goods. Every result is an untyped object task.
 */
using AlveTra.API.Domain.Configuracoes;
using AlveTra.API.RequestModel;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Produto.Mercadorias;

public interface IMercadoriaService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);

    Task<object> ListarPorCategoriaAsync(CategoriaRequest request);

    Task<object> ObterEstoqueAsync(ObterEstoqueMercadoriaRequest request);

    Task<object> ListarMercadoriasComplementosAsync(SincronizacaoBaseRequest request);

    Task<object> ListarMercadoriasAdicionaisAsync(ProductRequest request);

    Task<object> ListarTamanhosAsync(SincronizacaoBaseRequest request);

    /// <summary>
    /// Takes the same request model as the stock lookup.
    /// </summary>
    Task<object> ObterImagemAsync(ObterEstoqueMercadoriaRequest request);

    Task<object> ObterQuantidadeMaximaMercadoriasAdicionaisAsync(ProductRequest request);
}
