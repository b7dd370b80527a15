/*
 * Declares an asynchronous listing of opening hours and a synchronous listing of configurations.
 * Both take a base request.
 */
using AlveTra.API.Domain.Configuracoes;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Sistema;

public interface IConfiguracaoService
{
    Task<object> ListarHorarioFuncionamentoAsync(BaseRequest request);

    object ListarConfiguracoes(BaseRequest request);
}
