/*
 * Async contract listing FormaPagamento records and FormaPagamentoOperadora rows.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;

namespace AlveTra.API.Infra.Repository.Financeiro.Pagamentos
{
    public interface IFormaPagamentoRepository
    {
        Task<IEnumerable<FormaPagamento>> ListarAsync();
        Task<IEnumerable<FormaPagamentoOperadora>> ListarFormasPagamentoOperadorasAsync();
    }
}
