/*
 * Exposes comanda operations over POST: listing registered and open comandas, reading items and
 * details, inserting and deleting items, and opening a new one. These go through IComandaService,
 * while the one value lookup goes to IPedidoService instead. Every action returns the service
 * result untouched, and all except ObterValoresPedido await it.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Domain;
using AlveTra.API.Infra.Service.Venda;
using AlveTra.API.Infra.Service.Venda.Comandas;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Venda
{
    [Route("Alimentare/Service/")]
    public class ComandaController : BaseController
    {
        private readonly IComandaService _service;
        private readonly IPedidoService _pedidoService;

        public ComandaController(IComandaService service, IPedidoService pedidoService)
        {
            _service = service;
            _pedidoService = pedidoService;
        }

        [HttpPost("ListarComandasCadastradas")]
        public async Task<object> ListarComandasCadastradas([FromBody] SincronizacaoBaseRequest request)
        {
            var result = await _service.ListarComandasCadastradas(request);
            return result;
        }

        /// <summary>
        /// ListarComandasAbertas2 and ListarComandasAbertas call the same service method and differ
        /// only in the boolean they pass: false here, true below.
        /// </summary>
        [HttpPost("ListarComandasAbertas2")]
        public async Task<object> ListarComandasAbertas2([FromBody] BaseRequest request)
        {
            var result = await _service.ListarComandasAbertas(request, false);
            return result;
        }

        [HttpPost("ListarComandasAbertas")]
        public async Task<object> ListarComandasAbertas([FromBody] BaseRequest request)
        {
            var result = await _service.ListarComandasAbertas(request, true);
            return result;
        }
        
        /// <summary>
        /// The next two actions, and ObterValoresPedido, bind BaseComandaRequest instead of the
        /// sync or base request used above.
        /// </summary>
        [HttpPost("ListarComandasItens")]
        public async Task<object> ListarComandasItens([FromBody] BaseComandaRequest request)
        {
            var result = await _service.ListarComandasItens(request);
            return result;
        }

        [HttpPost("ListarInformacoesComanda")]
        public async Task<object> ListarInformacoesComanda([FromBody] BaseComandaRequest request)
        {
            var result = await _service.ListarInformacoesComanda(request);
            return result;
        }

        [HttpPost("InserirItensComanda")]
        public async Task<object> InserirItensComanda([FromBody] InserirItensComandaRequest request)
        {
            var result = await _service.InserirItensComanda(request);
            return result;
        }
        /// <summary>
        /// Deletion binds its own request model rather than the comanda request used for listing.
        /// </summary>
        [HttpPost("ExcluirItemComanda")]
        public async Task<object> ExcluirItemComanda([FromBody] ExcluirItemComandaRequest request)
        {
            var result = await _service.ExcluirItemComanda(request);
            return result;
        }
        
        [HttpPost("InserirNovaComanda")]
        public async Task<object> InserirNovaComanda([FromBody] InserirNovaComandaRequest request)
        {
            var result = await _service.InserirNovaComanda(request);
            return result;
        }

        /// <summary>
        /// The only action that uses the second injected service, and the only synchronous one
        /// here, so the thread waits for ObterInfo to finish.
        /// </summary>
        [HttpPost("ObterValoresPedido")]
        public object ObterValoresPedido([FromBody] BaseComandaRequest request)
        {
            return _pedidoService.ObterInfo(request);
        }
    }
}
