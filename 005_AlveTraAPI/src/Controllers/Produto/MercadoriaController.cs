/*
 * Product endpoints over POST: full and per-category listings, stock and image lookups, sizes,
 * complements, add-ons and the add-on limit. Each route maps one-to-one to an IMercadoriaService
 * method, which receives the bound body and whose result is returned unchanged.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Produto.Mercadorias;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Produto
{
    [Route("Alimentare/Service/")]
    public class MercadoriaController : BaseController
    {
        private readonly IMercadoriaService _service;

        public MercadoriaController(IMercadoriaService service)
        {
            _service = service;
        }

        [HttpPost("ListarMercadorias")]
        public async Task<object> ListarMercadorias([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }

        /// <summary>
        /// Filters by category using CategoriaRequest instead of the shared sync request.
        /// </summary>
        [HttpPost("ListarMercadoriasPorCategoria")]
        public async Task<object> ListarMercadoriasPorCategoria([FromBody] CategoriaRequest request)
        {
            return await _service.ListarPorCategoriaAsync(request);
        }

        [HttpPost("ObterEstoqueMercadoria")]
        public async Task<object> ObterEstoqueMercadoria([FromBody] ObterEstoqueMercadoriaRequest request)
        {
            return await _service.ObterEstoqueAsync(request);
        }

        /// <summary>
        /// Reuses ObterEstoqueMercadoriaRequest, the stock-lookup body, so both endpoints accept
        /// the same JSON shape and any change to that model affects both.
        /// </summary>
        [HttpPost("ObterImagemMercadoria")]
        public async Task<object> ObterImagemMercadoria([FromBody] ObterEstoqueMercadoriaRequest request)
        {
            return await _service.ObterImagemAsync(request);
        }

        /// <summary>
        /// Sizes come from ListarTamanhosAsync, using the shared sync request.
        /// </summary>
        [HttpPost("ListarMercadoriasTamanhos")]
        public async Task<object> ListarMercadoriasTamanhos([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarTamanhosAsync(request);
        }

        [HttpPost("ListarMercadoriasComplementos")]
        public async Task<object> ListarMercadoriasComplementos([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarMercadoriasComplementosAsync(request);
        }

        /// <summary>
        /// Both add-on endpoints take ProductRequest. This one returns the list and the next one
        /// returns the maximum quantity, through separate service calls.
        /// </summary>
        [HttpPost("ListarMercadoriasAdicionais")]
        public async Task<object> ListarMercadoriasAdicionais([FromBody] ProductRequest request)
        {
            return await _service.ListarMercadoriasAdicionaisAsync(request);
        }

        [HttpPost("ObterQuantidadeMaximaMercadoriasAdicionais")]
        public async Task<object> ObterQuantidadeMaximaMercadoriasAdicionais([FromBody] ProductRequest request)
        {
            return await _service.ObterQuantidadeMaximaMercadoriasAdicionaisAsync(request);
        }
    }
}
