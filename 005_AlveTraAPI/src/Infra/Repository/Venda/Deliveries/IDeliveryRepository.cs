/*
 * Declares asynchronous storage for deliveries. It lists deliveries, and per delivery their items,
 * item complements, additional goods and observations. It also counts orders that match an online
 * code, saves deliveries through two overloads, and deletes an item with a boolean result.
 */
using AlveTra.API.Domain.Venda.Deliveries;
using AlveTra.API.Domain.Venda.Promocoes;
using MySqlConnector;
using MySqlConnector.Core;
using System.Data.Common;

namespace AlveTra.API.Infra.Repository.Venda.Deliveries;

public interface IDeliveryRepository
{
    Task<IEnumerable<Delivery>> ListarAsync();

    /// <summary>
    /// The register defaults to zero, so this is the only item listing here that can be called with
    /// no argument.
    /// </summary>
    Task<IEnumerable<DeliveryItem>> ListarItensAsync(int registroDelivery = 0);

    Task<IEnumerable<DeliveryItemComplemento>> ListarItensComplementosAsync(int registroDelivery);

    Task<IEnumerable<DeliveryItemMercadoriaAdicional>> ListarItensAdicionaisAsync(int registroDelivery);

    Task<IEnumerable<DeliveryItemObservacao>> ListarItensObservacoesAsync(int registroDelivery);

    Task<int> ObterQtdPedidosPorCodigoOnlineAsync(int registroPedidoZTR);

    Task<int> GravarAsync(Delivery delivery, int registroEndereco);

    /// <summary>
    /// This overload also takes the item list. Both overloads need an address register and return
    /// an integer.
    /// </summary>
    Task<int> GravarAsync(Delivery delivery, IList<DeliveryItem> itens, int registroEndereco);

    Task<bool> ExcluirItemAsync(int registroDelivery, int codigoItem, int registroUsuario);
}
