/*
 * Declares the caixa service: checking whether a caixa is open, opening one, reading and changing
 * a user's default caixa, and a synchronization listing. Every method takes its own request model
 * and returns an untyped object task.
 */
using Advanced.Functions;
using AlveTra.API.Controllers.Financeiro;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Financeiro;
using AlveTra.API.RequestModel;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Financeiro.Caixas;

public interface ICaixaService
{
    Task<object> VerificarAberturaAsync(VerificarAberturaCaixaRequest request);

    Task<object> AbrirAsync(AbrirCaixaRequest request);

    Task<object> ObterPorUsuarioAsync(RecuperarCaixaPadraoUsuarioRequest request);

    Task<object> AlterarRegistroPorUsuarioAsync(AlterarRegistroCaixaPadraoUsuarioRequest request);

    Task<object> ListarAsync(SincronizacaoBaseRequest request);
}
