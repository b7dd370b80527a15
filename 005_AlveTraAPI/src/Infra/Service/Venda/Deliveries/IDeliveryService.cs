/*
 * Declares delivery service calls: listing deliveries, inserting items, and listing items with
 * their complements, observations and goods. It also covers deleting an item and saving a
 * delivery. Every method is asynchronous and returns an untyped object.
 */
using Advanced.Functions;
using AlveTra.API.Domain.Venda.Comandas;
using AlveTra.API.Domain.Venda.Deliveries;
using AlveTra.API.RequestModel;
using MySqlConnector;
using AlveTra.API.Domain;
using System.Net.Http;
using AlveTra.API.Infra.Repository.Sistema;

namespace AlveTra.API.Infra.Service.Venda.Deliveries;

public interface IDeliveryService
{
    Task<object> ListarDeliverysAsync(BaseRequest request);

    Task<object> InserirItensDeliveryAsync(InserirItensDeliveryRequest request);

    /// <summary>
    /// This call and the three item-detail listings after it all take the same base delivery
    /// request model.
    /// </summary>
    Task<object> ListarDeliverysItensAsync(BaseDeliveryRequest request);

    Task<object> ListarDeliverysItensComplementosAsync(BaseDeliveryRequest request);

    Task<object> ListarDeliverysItensObservacoesAsync(BaseDeliveryRequest request);

    Task<object> ListarDeliverysItensMercadoriasAsync(BaseDeliveryRequest request);

    Task<object> ExcluirItemDeliveryAsync(ExcluirItemDeliveryRequest request);

    Task<object> GravarDeliveryAsync(GravarDeliveryRequest request);
}
