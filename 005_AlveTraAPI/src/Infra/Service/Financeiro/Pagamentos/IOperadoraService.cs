/*
 * Declares one synchronization listing of operators, which returns an untyped object task.
 */
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Financeiro.Pagamentos;

public interface IOperadoraService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);
}
