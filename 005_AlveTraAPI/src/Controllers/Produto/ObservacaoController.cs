/*
 * Lists observations over POST in three ways: all of them, by product, or by code, each through
 * its own IObservacaoService method.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Produto.Observacoes;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Produto
{
    [Route("Alimentare/Service/")]
    public class ObservacaoController : BaseController
    {
        private readonly IObservacaoService _service;

        public ObservacaoController(IObservacaoService service)
        {
            _service = service;
        }

        [HttpPost("ListarObservacoes")]
        public async Task<object> ListarObservacoes([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }

        /// <summary>
        /// The per-product lookup binds ComplementoRequest, the same model used for complements,
        /// and calls ListarPorMercadoriaAsync.
        /// </summary>
        [HttpPost("ListarObservacoesPorMercadoria")]
        public async Task<object> ListarObservacoesPorMercadoria([FromBody] ComplementoRequest request)
        {
            return await _service.ListarPorMercadoriaAsync(request);
        }

        /// <summary>
        /// Takes ProductRequest and calls ListarPorCodigosAsync, the plural-code variant.
        /// </summary>
        [HttpPost("ListarObservacoesPorCodigo")]
        public async Task<object> ListarObservacoesPorCodigo([FromBody] ProductRequest request)
        {
            return await _service.ListarPorCodigosAsync(request);
        }
    }
}
