/*
 * Exposes product category lists over HTTP POST. Each action takes a SincronizacaoBaseRequest from
 * the JSON body and hands it straight to the injected ICategoriaService. The controller holds no
 * state besides that service and does no checking of its own, and it passes back whatever the
 * service returns, unchanged, for ASP.NET Core to serialize.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Produto.Categorias;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Produto
{
    /// <summary>
    /// Shares the "Alimentare/Service/" prefix with the other controllers, so an action path such
    /// as ListarCategorias must not repeat in another controller under the same prefix.
    /// </summary>
    [Route("Alimentare/Service/")]
    public class CategoriaController : BaseController
    {
        private readonly ICategoriaService _service;

        public CategoriaController(ICategoriaService service)
        {
            _service = service;
        }

        [HttpPost("ListarCategorias")]
        public async Task<object> ListarCategorias([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarAsync(request);
            return result;
        }
        
        [HttpPost("ListarCategoriasComplementos")]
        public async Task<object> ListarCategoriasComplementos([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarComplementosAsync(request);
            return result;
        }
        
        [HttpPost("ListarCategoriasObservacoes")]
        public async Task<object> ListarCategoriasObservacoes([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarObservacoesAsync(request);
            return result;
        }
        
        [HttpPost("ListarCategoriasTamanhos")]
        public async Task<object> ListarCategoriasTamanhos([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarTamanhosAsync(request);
            return result;
        }
    }
}
