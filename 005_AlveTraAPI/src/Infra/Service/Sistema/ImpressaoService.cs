/*
 * Declares one asynchronous conference print from a request model, which returns an untyped
 * object.
 */
using AlveTra.API.RequestModel;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Sistema;

public interface IImpressaoService
{
    Task<object> ImprimirConferenciaAsync(ImprimirConferencia2Request request);
}
