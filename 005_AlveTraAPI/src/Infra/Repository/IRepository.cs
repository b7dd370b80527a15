/*
 * Contract returning a RegistroSincronizacao for a user and table name; filtros is optional.
 */
using AlveTra.API.Domain;

namespace AlveTra.API.Infra.Repository
{
    public interface IRepository
    {
        Task<RegistroSincronizacao> ListarRegistrosAsync(int usuario, string nomeTabela, string filtros = "");
    }
}
