/*
 * Async contract for Caixa data: listing, writing a history entry with an initial balance, and
 * finding a user's default caixa name and code.
 */
using AlveTra.API.Domain.Financeiro.Caixas;

namespace AlveTra.API.Infra.Repository.Financeiro.Caixas
{
    public interface ICaixaRepository
    {
        Task<IEnumerable<Caixa>> ListarAsync();
        Task<int> GravarHistoricoAsync(int registroCaixa, decimal saldoInicial);
        Task<string> ObterNomeCaixaPadraoAsync(int registroUsuario);
        Task<int> ObterCodigoCaixaPorUsuarioAsync(int registroUsuario);
    }
}
