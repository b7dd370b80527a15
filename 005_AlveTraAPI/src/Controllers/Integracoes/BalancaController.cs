/*
 * Exposes one POST endpoint that reads a weight through IBalancaService.ObterPeso.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Integracoes;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Integracoes
{
    [Route("Alimentare/Service/")]
    public class BalancaController : BaseController
    {
        private readonly IBalancaService _service;

        public BalancaController(IBalancaService service)
        {
            _service = service;
        }


        /// <summary>
        /// Synchronous, unlike most actions: the request thread waits for ObterPeso to return
        /// before the result is written.
        /// </summary>
        [HttpPost("ObterPesoBalanca2")]
        public object ObterPesoBalanca2([FromBody] ObterPesoBalanca2Request request)
        {
            return _service.ObterPeso(request);
        }
    }
}
