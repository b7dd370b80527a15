/*
 * Lists promotion data for sync clients: the promotions themselves, their days and their
 * merchandise. Each goes through a separate POST that forwards a SincronizacaoBaseRequest to
 * IPromocaoService and returns the result as is.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Venda.Promocoes;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Venda
{
    [Route("Alimentare/Service/")]
    public class PromocaoController : BaseController
    {
        private readonly IPromocaoService _service;

        public PromocaoController(IPromocaoService service)
        {
            _service = service;
        }

        /// <summary>
        /// Only the "2" route exists here for promotions, and it maps to the service's plain
        /// ListarAsync.
        /// </summary>
        [HttpPost("ListarPromocoes2")]
        public async Task<object> ListarPromocoes2([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarAsync(request);
            return result;
        }
        
        [HttpPost("ListarPromocoesDias")]
        public async Task<object> ListarPromocoesDias([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarDiasAsync(request);
            return result;
        }
        
        [HttpPost("ListarPromocoesMercadorias")]
        public async Task<object> ListarPromocoesMercadorias([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarMercadoriasAsync(request);
            return result;
        }
    }
}
