/*
 * Exposes delivery orders over POST. The actions list deliveries, add items, list a delivery's
 * items with their complements, observations and merchandise, delete an item and save a delivery.
 * Each action binds a body model, awaits the matching IDeliveryService method and returns its
 * result unchanged. The controller holds only that service.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Venda.Deliveries;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Venda
{
    [Route("Alimentare/Service/")]
    public class DeliveryController : BaseController
    {
        private readonly IDeliveryService _service;

        public DeliveryController(IDeliveryService service)
        {
            _service = service;
        }

        /// <summary>
        /// The route is spelled "ListarDeliverys", and clients must call that exact path.
        /// </summary>
        [HttpPost("ListarDeliverys")]
        public async Task<object> ListarDeliverys([FromBody] BaseRequest request)
        {
            var result = await _service.ListarDeliverysAsync(request);
            return result;
        }

        /// <summary>
        /// Adding items binds InserirItensDeliveryRequest, which is separate from the models used
        /// for listing.
        /// </summary>
        [HttpPost("InserirItensDelivery")]
        public async Task<object> InserirItensDelivery([FromBody] InserirItensDeliveryRequest request)
        {
            var result = await _service.InserirItensDeliveryAsync(request);
            return result;
        }

        /// <summary>
        /// The four item listings share BaseDeliveryRequest but each calls a separate service
        /// method, so a client fetches items, complements, observations and merchandise in separate
        /// round trips.
        /// </summary>
        [HttpPost("ListarDeliverysItens")]
        public async Task<object> ListarDeliverysItens([FromBody] BaseDeliveryRequest request)
        {
            var result = await _service.ListarDeliverysItensAsync(request);
            return result;
        }

        [HttpPost("ListarDeliverysItensComplementos")]
        public async Task<object> ListarDeliverysItensComplementos([FromBody] BaseDeliveryRequest request)
        {
            var result = await _service.ListarDeliverysItensComplementosAsync(request);
            return result;
        }

        [HttpPost("ListarDeliverysItensObservacoes")]
        public async Task<object> ListarDeliverysItensObservacoes([FromBody] BaseDeliveryRequest request)
        {
            var result = await _service.ListarDeliverysItensObservacoesAsync(request);
            return result;
        }
        
        [HttpPost("ListarDeliverysItensMercadorias")]
        public async Task<object> ListarDeliverysItensMercadorias([FromBody] BaseDeliveryRequest request)
        {
            var result = await _service.ListarDeliverysItensMercadoriasAsync(request);
            return result;
        }
        
        /// <summary>
        /// Deletion and saving each bind their own request model, unlike the listings above.
        /// </summary>
        [HttpPost("ExcluirItemDelivery")]
        public async Task<object> ExcluirItemDelivery([FromBody] ExcluirItemDeliveryRequest request)
        {
            var result = await _service.ExcluirItemDeliveryAsync(request);
            return result;
        }
        
        [HttpPost("GravarDelivery")]
        public async Task<object> GravarDelivery([FromBody] GravarDeliveryRequest request)
        {
            var result = await _service.GravarDeliveryAsync(request);
            return result;
        }
    }
}
