/*
 * Declares asynchronous listing, saving and deletion of addresses. Each call has its own request
 * model and returns an untyped object.
 */
using MySqlConnector;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Localizacao;

public interface IEnderecoService
{
    Task<object> ListarEnderecosAsync(ListarEnderecosRequest request);

    Task<object> GravarEnderecoAsync(GravarEnderecoRequest request);

    Task<object> ExcluirEnderecoAsync(ExcluirEnderecoRequest request);
}
