/*
 * Declares one synchronization listing of users, which returns an untyped object task.
 */
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Pessoa;

public interface IUsuarioService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);
}
