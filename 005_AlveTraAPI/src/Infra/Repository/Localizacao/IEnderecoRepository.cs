/*
 * Async contract for Endereco records: list by entity, delete by code, and save one, returning an
 * int.
 */
using AlveTra.API.Domain.Localizacao;

namespace AlveTra.API.Infra.Repository.Localizacao
{
    public interface IEnderecoRepository
    {
        Task<IEnumerable<Endereco>> ListarAsync(int registroEntidade);
      
        Task ExcluirAsync(int registroEndereco);

        Task<int> GravarAsync(Endereco model);
    }
}
