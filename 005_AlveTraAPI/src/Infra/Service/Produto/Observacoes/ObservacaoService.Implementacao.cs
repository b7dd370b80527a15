/*
 * Serves observation lists to clients. Each method first compares the request's serial with
 * Parametros.SERIAL_SERVIDOR, then fills a Retorno<Observacao> from IObservacaoRepository.
 * Failures never propagate to the caller: they are handed to Auxiliar.RecuperarErroServidor, and
 * their message goes into retorno.erro. ListarAsync also supports an incremental sync, in which it
 * uses IRepository to narrow the full list to the codes recorded for the user under "Observacoes".
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Produto.Observacao;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Produto.Observacoes;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Produto.Observacoes;

/// <summary>
/// _repo supplies the observations, and _registroRepo supplies the per-user sync records that only
/// ListarAsync reads.
/// </summary>
public class ObservacaoService(IObservacaoRepository repo, IRepository registroRepo) : IObservacaoService
{
    private readonly IObservacaoRepository _repo = repo;
    private readonly IRepository _registroRepo = registroRepo;

    public async Task<object> ListarAsync(SincronizacaoBaseRequest request)
    {
        var retorno = new Retorno<Observacao>();
        // A serial mismatch returns before any repository call, so the caller gets the error text
        // and an empty lista.
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            var observacoes = await _repo.ListarAsync();
            // Only 0 selects the incremental path; any other value, such as 1, returns every
            // observation.
            if (request.isSincronizacaoCompleta == 0)
            {
                var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "Observacoes");
                // Codes are matched as text, so an observation with CodigoObservacao 15 is kept
                // only if "15" is among registros.Registros.
                observacoes = observacoes.Where(o => registros.Registros.Contains(o.CodigoObservacao.ToString()));
            }
            retorno.lista.AddRange(observacoes);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> ListarPorMercadoriaAsync(ComplementoRequest request)
    {
        var retorno = new Retorno<Observacao>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // A JSON null in registroTamanho overrides the property's empty default, so it is
        // coalesced here and the repository never receives null.
        try { retorno.lista.AddRange(await _repo.ListarPorMercadoriaAsync(request.registroMercadoria, request.registroTamanho ?? string.Empty)); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> ListarPorCodigosAsync(ProductRequest request)
    {
        var retorno = new Retorno<Observacao>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // The same null-to-empty rule applies to the size; registroGrupo from ProductRequest is
        // not passed on.
        try { retorno.lista.AddRange(await _repo.ListarPorCodigosAsync(request.registroMercadoria, request.registroCategoria, request.registroTamanho ?? string.Empty)); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
