/*
 * Declares synchronization listings of categories and of their complements, observations and
 * sizes. All four take the same request model and return an untyped task.
 */
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Produto.Categorias;

public interface ICategoriaService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);

    Task<object> ListarComplementosAsync(SincronizacaoBaseRequest request);

    Task<object> ListarObservacoesAsync(SincronizacaoBaseRequest request);

    Task<object> ListarTamanhosAsync(SincronizacaoBaseRequest request);
}
