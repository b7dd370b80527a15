/*
 * Async contract listing Bairro records for a given user registration.
 */
using AlveTra.API.Domain.Localizacao;

namespace AlveTra.API.Infra.Repository.Localizacao
{
    public interface IBairroRepository
    {
        Task<IEnumerable<Bairro>> ListarAsync(int registroUsuario);
    }
}
