/*
 * Declares observation service calls: a synchronization listing, plus lookups by goods and by
 * product codes. Each returns an untyped object task.
 */
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Produto.Observacoes;

public interface IObservacaoService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);

    Task<object> ListarPorMercadoriaAsync(ComplementoRequest request);

    Task<object> ListarPorCodigosAsync(ProductRequest request);
}
