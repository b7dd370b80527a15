/*
 * Declares asynchronous storage for comandas: listings of open and registered comandas, and a
 * lookup that may return null. It also covers saving, creating a comanda for a user with an
 * integer result, deleting one with a nullable string result, and recording a conference print.
 */
using AlveTra.API.Domain.Venda.Comandas;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Venda.Comandas;

public interface IComandaRepository
{
    Task<IEnumerable<ComandaAberta>> ListarComandasAbertasAsync();

    Task<IEnumerable<int>> ListarComandasCadastradasAsync(int registroUsuario, bool isSincronizacaoCompleta);

    Task<Comanda?> ObterAsync(int codigoComanda);

    Task GravarAsync(Comanda model);

    Task<int> InserirNovaComandaAsync(int registroUsuario);

    Task<string?> ExcluirComandaAsync(int registroComanda);

    Task GravarImpressaoConferenciaComandaAsync(int registroComanda, int registroUsuario);
}
