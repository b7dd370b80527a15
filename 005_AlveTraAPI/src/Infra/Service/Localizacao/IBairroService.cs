/*
 * Declares one synchronization listing of neighbourhoods, which returns an untyped object task.
 */
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Localizacao;

public interface IBairroService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);
}
