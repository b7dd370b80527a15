/*
 * Async contract for Usuario data: listing, lookup by name, password change, reading and setting a
 * user's caixa history and default caixa, and recording a mobile version string. Each of the four
 * write methods returns a bool.
 */
using AlveTra.API.Domain.Pessoa;

namespace AlveTra.API.Infra.Repository.Pessoa
{
    public interface IUsuarioRepository
    {
        Task<IEnumerable<Usuario>> ListarAsync();
        Task<bool> AlterarSenha(int codigoUsuario, string senhaUsuario);
        Task<int> RecuperarRegistroCaixaHistoricoPorUsuarioAsync(int codigoUsuario);
        Task<bool> AtualizarRegistroCaixaHistoricoAsync(int registroUsuario, int historico);
        Task<bool> AlterarRegistroCaixaPadraoAsync(int registroUsuario, int registroCaixa);
        Task<string> RecuperarCaixaPadraoAsync(int registroUsuario);
        Task<Usuario> RecuperarPorNomeAsync(string nomeUsuario);
        Task<bool> GravarUltimoAcessoVersaoMobileAsync(int codigoUsuario, string versaoMobile);
    }
}
