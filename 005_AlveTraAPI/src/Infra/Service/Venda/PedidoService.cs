/*
 * Declares one synchronous order-info read from a base comanda request, which returns an untyped
 * object.
 */
using AlveTra.API.Infra.Repository.Sistema;
using AlveTra.API.RequestModel;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Venda;

public interface IPedidoService
{
    object ObterInfo(BaseComandaRequest request);
}
