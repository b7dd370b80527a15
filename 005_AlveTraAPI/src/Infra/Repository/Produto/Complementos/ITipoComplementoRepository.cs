/*
 * Declares one asynchronous listing of complement types, with no filter parameters.
 */
using AlveTra.API.Domain.Produto.Complemento;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Produto.Complementos;

public interface ITipoComplementoRepository
{
    Task<IEnumerable<TipoComplemento>> ListarAsync();
}
