/*
 * Synchronous contract: ObterPeso returns a string for a user registration.
 */
namespace AlveTra.API.Infra.Repository.Integracoes
{
    public interface IBalancaRepository
    {
        string ObterPeso(int registroUsuario);
    }
}
