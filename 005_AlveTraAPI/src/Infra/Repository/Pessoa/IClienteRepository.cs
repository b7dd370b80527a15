/*
 * Async contract for Entidade records: list all, save one, and look up by ZTR code, returning a
 * nullable int.
 */
using AlveTra.API.Domain.Pessoa;

namespace AlveTra.API.Infra.Repository.Pessoa
{
    public interface IClienteRepository
    {
        Task<IEnumerable<Entidade>> ListarAsync();
        Task<int?> ObterPorCodigoOnlineAsync(int registroClienteZTR);
        Task GravarAsync(Entidade model);
    }
}
