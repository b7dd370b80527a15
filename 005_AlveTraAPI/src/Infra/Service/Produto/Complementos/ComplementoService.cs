/*
 * Declares complement service calls: synchronization listings of complements and complement types,
 * plus lookups by goods and by product codes. The last two lookups share one product request
 * model.
 */
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Produto.Complementos;

public interface IComplementoService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);

    Task<object> ListarTiposComplementosAsync(SincronizacaoBaseRequest request);

    Task<object> ListarPorMercadoriaAsync(ComplementoRequest request);

    Task<object> ListarPorCodigosAsync(ProductRequest request);

    Task<object> ListarTiposPorCodigosAsync(ProductRequest request);
}
