using Advanced.Functions.Extensions;
using Advanced.Functions.Responses;
using AlveTra.API.Domain.Impressao;
using AlveTra.API.Domain.Util;
using AlveTra.API.RequestModel;
using MySqlConnector;

namespace AlveTra.API.Infra.Service.Sistema;

public interface IImpressaoService
{
    Task<object> ImprimirConferenciaAsync(ImprimirConferencia2Request request);
}
