/*
 * Declares an order-integration service. It accepts a delivery, counts and lists orders and their
 * items, sends an order status, and writes an intranet log. It also lists, answers and counts
 * VimComer entries. Every method takes a request model and returns an untyped object.
 */
using AlveTra.API.Domain.Configuracoes;
using AlveTra.API.Domain.Venda.Comandas;
using AlveTra.API.Infra.Repository.Sistema;
using AlveTra.API.RequestModel;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Integracoes;

public interface IVellaVikService
{
    /// <summary>
    /// This is the only synchronous method in the interface; all the others return tasks.
    /// </summary>
    object AceitarDelivery(AceitarDeliveryVellaVikRequest request);

    Task<object> ObterQuantidadePedidosPorRegistroPedidoZTR(ObterQuantidadePedidosPorRegistroPedidoZTRRequest request);

    Task<object> ListarVimComer(BaseRequest request);

    Task<object> ResponderVimComer(ResponderVimComerRequest request);

    Task<object> ListarQuantidadePedidosAguardandoVellaVik(BaseRequest request);

    Task<object> ListarPedidosVellaVik(BaseRequest request);

    Task<object> ListarItensPedidoVellaVik(ListarItensPedidoVellaVikRequest request);

    Task<object> EnviarStatusPedidoVellaVik(EnviarStatusPedidoVellaVikRequest request);

    Task<object> GravarLogIntranet(GravarLogIntranetRequest request);

    Task<object> ObterQuantidadeVimComer(BaseRequest request);
}
