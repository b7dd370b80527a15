/*
 * Declares access operations: a password change, clearing one synchronization table or all
 * synchronization records, and two variants of updating the last-access timestamp. It also
 * declares a daily price table read, a connection test and client authentication.
 */
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Configuracoes;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Sistema;

public interface IAcessoService
{
    Task<object> AlterarSenhaAsync(AlterarSenhaRequest request);

    Task<object> LimparTabelaRegistroSincronizacaoAsync(LimparTabelaRegistroSincronizacaoRequest request);

    Task<object> LimparRegistrosSincronizacaoAsync(LimparRegistrosSincronizacaoRequest request);

    Task<object> AtualizarDataHoraUltimoAcesso2Async(AtualizarDataHoraUltimoAcesso2Request request);

    Task<object> AtualizarDataHoraUltimoAcessoAsync(AtualizarDataHoraUltimoAcessoRequest request);

    /// <summary>
    /// This method and the two after it are synchronous, and this is the only method that takes no
    /// request.
    /// </summary>
    object RecuperarTabelaPrecoDia();

    object TestarConexao(BaseRequest request);

    object AutenticarCliente(AutenticarClienteRequest request);
}
