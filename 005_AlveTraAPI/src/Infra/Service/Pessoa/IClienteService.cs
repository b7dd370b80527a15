/*
 * Declares a synchronization listing of clients and a client save. Both return untyped object
 * tasks.
 */
using AlveTra.API.RequestModel;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Pessoa;

public interface IClienteService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);

    Task<object> GravarAsync(GravarClienteRequest request);
}
