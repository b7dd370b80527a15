/*
 * Async contract that lists Operadora records.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;

namespace AlveTra.API.Infra.Repository.Financeiro.Pagamentos
{
    public interface IOperadoraRepository
    {
        Task<IEnumerable<Operadora>> ListarAsync();
    }
}
