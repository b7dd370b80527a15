/*
 * Handles account and sync-housekeeping calls for the mobile clients. Every method except
 * RecuperarTabelaPrecoDia checks the serial before doing any work. Most methods return a
 * Retorno<int> whose lista holds 1 on success, or which carries text in erro on failure.
 * AutenticarCliente instead returns the matched Usuario. Exceptions are logged through
 * Auxiliar.RecuperarErroServidor, and their message is copied into erro.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Pessoa;
using AlveTra.API.Infra.Repository.Pessoa;
using AlveTra.API.Infra.Repository.Sistema;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Sistema;

public class AcessoService(IUsuarioRepository usuarioRepo, IConfiguracaoRepository configuracaoRepo) : IAcessoService
{
    private readonly IUsuarioRepository _usuarioRepo = usuarioRepo;
    private readonly IConfiguracaoRepository _configuracaoRepo = configuracaoRepo;

    public async Task<object> AlterarSenhaAsync(AlterarSenhaRequest request)
    {
        var retorno = new Retorno<int>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // The serial is checked first, so a wrong serial reports the authentication error even
        // when the password is also blank; whitespace-only passwords count as blank.
        if (string.IsNullOrWhiteSpace(request.senhaUsuario)) { retorno.erro = "Senha não informada."; return retorno; }
        try
        {
            // A false result from the repository becomes an error message, not an exception, so
            // the caller can tell "not changed" apart from a server fault.
            if (await _usuarioRepo.AlterarSenha(request.registroUsuario, request.senhaUsuario)) retorno.lista.Add(1);
            else retorno.erro = "Não foi possível alterar a senha";
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    /// <summary>
    /// Makes no database call, so 1 in lista only shows that the serial matched and the server
    /// answered.
    /// </summary>
    public object TestarConexao(BaseRequest request)
    {
        var retorno = new Retorno<int>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        retorno.lista.Add(1);
        return retorno;
    }

    public async Task<object> LimparTabelaRegistroSincronizacaoAsync(LimparTabelaRegistroSincronizacaoRequest request)
    {
        var retorno = new Retorno<int>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // 1 is added only after the repository call completes without throwing; otherwise lista
        // stays empty and erro holds the message.
        try { await _configuracaoRepo.LimparTabelaRegistroSincronizacaoAsync(request.registroUsuario, request.nomeTabela); retorno.lista.Add(1); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> LimparRegistrosSincronizacaoAsync(LimparRegistrosSincronizacaoRequest request)
    {
        var retorno = new Retorno<int>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try { await _configuracaoRepo.LimparRegistrosSincronizacaoAsync(request.registroUsuario); retorno.lista.Add(1); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    /// <summary>
    /// The v2 request derives from the v1 request, so it is forwarded as is, and the shared method
    /// recovers the version by a cast.
    /// </summary>
    public Task<object> AtualizarDataHoraUltimoAcesso2Async(AtualizarDataHoraUltimoAcesso2Request request) => AtualizarDataHoraUltimoAcessoAsync(request);

    public async Task<object> AtualizarDataHoraUltimoAcessoAsync(AtualizarDataHoraUltimoAcessoRequest request)
    {
        var retorno = new Retorno<int>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            // For a plain v1 request the as-cast yields null, so an empty version is stored; a v2
            // request with versaoMobile null also stores an empty version.
            var versao = (request as AtualizarDataHoraUltimoAcesso2Request)?.versaoMobile ?? string.Empty;
            // A false result is reported as "Usuário não encontrado".
            if (await _usuarioRepo.GravarUltimoAcessoVersaoMobileAsync(request.registroUsuario, versao)) retorno.lista.Add(1);
            else retorno.erro = "Usuário não encontrado";
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    /// <summary>
    /// Takes no request and checks no serial; it reads the default price table code from the
    /// configuration held in Parametros.Configuracao. A null along that path throws, and the
    /// exception is reported in erro.
    /// </summary>
    public object RecuperarTabelaPrecoDia()
    {
        var retorno = new Retorno<int>();
        try { retorno.lista.Add(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public object AutenticarCliente(AutenticarClienteRequest request)
    {
        var retorno = new Retorno<Usuario>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            // The method is synchronous, so it blocks on the async lookup until it finishes.
            var usuario = _usuarioRepo.RecuperarPorNomeAsync(request.nomeUsuario).GetAwaiter().GetResult();
            // An unknown user and a wrong password give the same message; passwords are compared
            // with ordinal string equality.
            if (usuario == null || usuario.SenhaUsuario != request.senhaUsuario) retorno.erro = "Usuário ou senha inválidos!";
            else retorno.lista.Add(usuario);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
