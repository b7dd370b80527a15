/*
 * Thin layer over IEnderecoRepository for listing, saving and deleting addresses. Each method
 * first rejects a serial that differs from the server's. It then calls the repository and wraps
 * the result in a Retorno. Exceptions are logged through RecuperarErroServidor, and their message
 * goes into erro.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Localizacao;
using AlveTra.API.Infra.Repository.Localizacao;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Localizacao;

public class EnderecoService(IEnderecoRepository repo) : IEnderecoService
{
    private readonly IEnderecoRepository _repo = repo;

    public async Task<object> ListarEnderecosAsync(ListarEnderecosRequest request)
    {
        var retorno = new Retorno<Endereco>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try { retorno.lista.AddRange(await _repo.ListarAsync(request.registroEntidade)); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> GravarEnderecoAsync(GravarEnderecoRequest request)
    {
        var retorno = new Retorno<int>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            var endereco = Auxiliar.Deserializar<Endereco>(request.endereco);
            // A body that does not deserialise into an Endereco is answered with an error, without
            // reaching the repository.
            if (endereco == null) { retorno.erro = "Endereço inválido"; return retorno; }
            // Returns whatever int GravarAsync produces for the saved address.
            retorno.lista.Add(await _repo.GravarAsync(endereco));
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> ExcluirEnderecoAsync(ExcluirEnderecoRequest request)
    {
        var retorno = new Retorno<string>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // The confirmation text is added only if ExcluirAsync finishes without throwing.
        try { await _repo.ExcluirAsync(request.registroEndereco); retorno.lista.Add("Excluído com sucesso!"); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
