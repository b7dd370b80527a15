/*
 * Declares one synchronous weight read from a request model, which returns an untyped object.
 */
using System.Net.Http;
using System.Text.Json;

using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Integracoes;

public interface IBalancaService
{
    object ObterPeso(ObterPesoBalanca2Request request);
}
