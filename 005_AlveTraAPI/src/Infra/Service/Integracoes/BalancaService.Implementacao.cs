using Advanced.Domain.Entities;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Infra.Repository.Integracoes;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Integracoes;

/// <summary>
/// Weighs for the user's pending scale entry. Only an error message comes back, never the weight.
/// </summary>
public class BalancaService(IBalancaRepository repo) : IBalancaService
{
    private readonly IBalancaRepository _repo = repo;

    // O repositório devolve a mensagem de erro da balança (vazia quando o peso foi lançado na comanda)
    public object ObterPeso(ObterPesoBalanca2Request request)
    {
        var retorno = new Retorno<string>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // A null message becomes empty, so callers only have to test erro for emptiness.
        try { retorno.erro = _repo.ObterPeso(request.registroUsuario) ?? string.Empty; }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
