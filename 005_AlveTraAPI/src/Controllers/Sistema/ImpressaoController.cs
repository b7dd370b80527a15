/*
 * Offers one printing endpoint that passes an ImprimirConferencia2Request to IImpressaoService and
 * returns its result untouched.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Sistema;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Sistema
{
    [Route("Alimentare/Service/")]
    public class ImpressaoController : BaseController
    {
        private readonly IImpressaoService _service;

        public ImpressaoController(IImpressaoService service)
        {
            _service = service;
        }

        /// <summary>
        /// The route carries a "2" but the service method does not, and clients call the route
        /// name.
        /// </summary>
        [HttpPost("ImprimirConferencia2")]
        public async Task<object> ImprimirConferencia2([FromBody] ImprimirConferencia2Request request)
        {
            var result = await _service.ImprimirConferenciaAsync(request);
            return result;
        }
    }
}
