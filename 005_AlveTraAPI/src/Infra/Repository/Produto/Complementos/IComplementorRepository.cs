/*
 * Declares asynchronous reads of complements. There is an unfiltered list, a lookup by goods
 * register, and a lookup that also takes a category register. Size is optional in both lookups and
 * defaults to an empty string.
 */
using AlveTra.API.Domain.Produto.Complemento;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Produto.Complementos;

public interface IComplementorRepository
{
    Task<IEnumerable<Complemento>> ListarAsync();

    Task<IEnumerable<Complemento>> ListarPorMercadoriaAsync(int registroMercadoria, string registroTamanho = "");

    Task<IEnumerable<Complemento>> ListarPorCodigosAsync(
        int registroMercadoria,
        int registroCategoria,
        string registroTamanho = "");
}
