/*
 * Returns the store's opening hours and its system configuration, each only after the request's
 * serial matches the server serial. Parametros is written fully qualified because
 * Advanced.Domain.Entities is not imported here. Results are wrapped in a Retorno, and any
 * exception is logged and its message placed in erro.
 */
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Configuracoes;
using AlveTra.API.Infra.Repository.Sistema;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Sistema;

public class ConfiguracaoService(IConfiguracaoRepository repo) : IConfiguracaoService
{
    private readonly IConfiguracaoRepository _repo = repo;

    public async Task<object> ListarHorarioFuncionamentoAsync(BaseRequest request)
    {
        var retorno = new Retorno<HorarioFuncionamento>();
        if (Advanced.Domain.Entities.Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try { retorno.lista.AddRange(await _repo.ListarHorariosFuncionamentoAsync()); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public object ListarConfiguracoes(BaseRequest request)
    {
        var retorno = new Retorno<Configuracao>();
        if (Advanced.Domain.Entities.Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // Listar yields a single Configuracao, so a successful lista holds exactly one entry.
        try { retorno.lista.Add(_repo.Listar()); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
