/*
 * Serves price-table data over two POST endpoints that share the SincronizacaoBaseRequest body and
 * forward it to ITabelaPrecoService.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Financeiro.TabelasPreco;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Financeiro
{
    [Route("Alimentare/Service/")]
    public class TabelaPrecoController : BaseController
    {
        private readonly ITabelaPrecoService _service;

        public TabelaPrecoController(ITabelaPrecoService service)
        {
            _service = service;
        }

        [HttpPost("ListarTabelasPreco")]
        public async Task<object> ListarTabelasPreco([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }

        /// <summary>
        /// Calls ListarMercadoriasAsync instead of ListarAsync. Both take the same request, so only
        /// the route decides which list comes back.
        /// </summary>
        [HttpPost("ListarTabelasPrecoMercadorias")]
        public async Task<object> ListarTabelasPrecoMercadorias([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarMercadoriasAsync(request);
        }
    }
}
