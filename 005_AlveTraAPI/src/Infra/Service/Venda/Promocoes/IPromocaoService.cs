/*
 * Declares synchronization listings of promotions, their days and their goods. Each returns an
 * untyped object task.
 */
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Venda.Promocoes;

public interface IPromocaoService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);

    Task<object> ListarDiasAsync(SincronizacaoBaseRequest request);

    Task<object> ListarMercadoriasAsync(SincronizacaoBaseRequest request);
}
