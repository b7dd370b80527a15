/*
 * Provides configuration reads over POST. The operating-hours list is awaited from
 * IConfiguracaoService, and the settings list is fetched synchronously. Both are driven only by
 * the BaseRequest body.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Sistema;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Sistema
{
    [Route("Alimentare/Service/")]
    public class ConfiguracaoController : BaseController
    {
        private readonly IConfiguracaoService _service;

        public ConfiguracaoController(IConfiguracaoService service)
        {
            _service = service;
        }

        [HttpPost("ListarHorarioFuncionamento")]
        public async Task<object> ListarHorarioFuncionamento([FromBody] BaseRequest request)
        {
            var result = await _service.ListarHorarioFuncionamentoAsync(request);
            return result;
        }

        /// <summary>
        /// Unlike the action above, blocks on a synchronous service call and returns its object
        /// unchanged.
        /// </summary>
        [HttpPost("ListarConfiguracoes")]
        public object ListarConfiguracoes([FromBody] BaseRequest request)
        {
            return _service.ListarConfiguracoes(request);
        }
    }
}
