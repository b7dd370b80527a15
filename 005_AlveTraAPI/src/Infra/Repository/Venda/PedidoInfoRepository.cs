/*
 * Declares one synchronous read of order values, with a flag that tells whether the order is a
 * delivery.
 */
using AlveTra.API.Domain;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Venda;

public interface IPedidoRepository
{
    PedidoInfo ObterValoresPedido(int registroPedido, bool isDelivery);
}
