/*
 * Async contract listing TabelaPreco records and TabelaPrecoMercadoria rows.
 */
using AlveTra.API.Domain.Financeiro.TabelasPreco;

namespace AlveTra.API.Infra.Repository.Financeiro.TabelasPreco
{
    public interface ITabelaPrecoRepository
    {
        Task<IEnumerable<TabelaPreco>> ListarAsync();
        Task<IEnumerable<TabelaPrecoMercadoria>> ListarMercadoriasAsync();
    }
}
