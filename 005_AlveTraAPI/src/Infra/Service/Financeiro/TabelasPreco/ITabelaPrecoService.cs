/*
 * Declares synchronization listings of price tables and of their goods. Both return untyped object
 * tasks.
 */
using AlveTra.API.RequestModel;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Financeiro.TabelasPreco;

public interface ITabelaPrecoService
{
    Task<object> ListarAsync(SincronizacaoBaseRequest request);

    Task<object> ListarMercadoriasAsync(SincronizacaoBaseRequest request);
}
