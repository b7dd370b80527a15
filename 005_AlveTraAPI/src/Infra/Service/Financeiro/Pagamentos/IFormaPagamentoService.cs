/*
 * Declares two synchronization listings, one of payment forms and one of operators. Each returns
 * an untyped object task.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Financeiro.Pagamentos;

public interface IFormaPagamentoService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);

    Task<object> ListarOperadorasAsync(SincronizacaoBaseRequest request);
}
