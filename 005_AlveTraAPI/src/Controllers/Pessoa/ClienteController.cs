/*
 * Lists and saves customers over POST, forwarding each body to IClienteService. The list uses the
 * shared sync request, while saving takes GravarClienteRequest.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Pessoa;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Pessoa
{
    [Route("Alimentare/Service/")]
    public class ClienteController : BaseController
    {
        private readonly IClienteService _service;
        public ClienteController(IClienteService service)
        {
            _service = service;
        }

        [HttpPost("ListarClientes")]
        public async Task<object> ListarClientes([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }

        /// <summary>
        /// Whether GravarAsync inserts or updates is decided in the service. This action returns
        /// its result unchanged.
        /// </summary>
        [HttpPost("GravarCliente")]
        public async Task<object> GravarCliente([FromBody] GravarClienteRequest request)
        {
            return await _service.GravarAsync(request);
        }
    }
}
