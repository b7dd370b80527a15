/*
 * Serves product complement data through five POST actions that forward the body model to
 * IComplementoService and return its result as is. Two actions take a sync request, one takes a
 * ComplementoRequest for a given merchandise, and two take a ProductRequest for lookups by code.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Produto.Complementos;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Produto
{
    [Route("Alimentare/Service/")]
    public class ComplementoController : BaseController
    {
        private readonly IComplementoService _service;

        public ComplementoController(IComplementoService service)
        {
            _service = service;
        }

        [HttpPost("ListarComplementos")]
        public async Task<object> ListarComplementos([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarAsync(request);
            return result;
        }
        
        [HttpPost("ListarTiposComplementos")]
        public async Task<object> ListarTiposComplementos([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarTiposComplementosAsync(request);
            return result;
        }
        
        /// <summary>
        /// Only this action binds ComplementoRequest, so its body must match that model rather than
        /// the sync request the actions above use.
        /// </summary>
        [HttpPost("ListarComplementosPorMercadoria")]
        public async Task<object> ListarComplementosPorMercadoria([FromBody] ComplementoRequest request)
        {
            var result = await _service.ListarPorMercadoriaAsync(request);
            return result;
        }
        
        [HttpPost("ListarComplementosPorCodigo")]
        public async Task<object> ListarComplementosPorCodigo([FromBody] ProductRequest request)
        {
            var result = await _service.ListarPorCodigosAsync(request);
            return result;
        }
        
        /// <summary>
        /// Takes the same ProductRequest as ListarComplementosPorCodigo but calls a separate
        /// service method for the types.
        /// </summary>
        [HttpPost("ListarTiposComplementosPorCodigo")]
        public async Task<object> ListarTiposComplementosPorCodigo([FromBody] ProductRequest request)
        {
            var result = await _service.ListarTiposPorCodigosAsync(request);
            return result;
        }
    }
}
