/*
 * Declares asynchronous operations on comanda items: listing them by comanda code, deleting one
 * item for a user register with a boolean result, and saving a batch of items.
 */
using AlveTra.API.Domain.Venda.Comandas;
using MySqlConnector;
using System.Data.Common;

namespace AlveTra.API.Infra.Repository.Venda.Comandas;

public interface IComandaItemRepository
{
    Task<IEnumerable<ComandaItem>> ListarAsync(int codigoComanda);

    Task<bool> ExcluirAsync(int codigoComanda, int codigoItem, int registroUsuario);

    Task GravarAsync(IEnumerable<ComandaItem> itens);
}
