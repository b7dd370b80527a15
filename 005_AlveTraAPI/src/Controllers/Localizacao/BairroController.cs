/*
 * Single POST endpoint that returns the neighbourhood list from IBairroService.ListarAsync. It
 * takes the same synchronization request body as the other list endpoints.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Localizacao;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Localizacao
{
    [Route("Alimentare/Service/")]
    public class BairroController : BaseController
    {
        private readonly IBairroService _service;

        public BairroController(IBairroService service)
        {
            _service = service;
        }

        [HttpPost("ListarBairros")]
        public async Task<object> ListarBairros([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }
    }
}
