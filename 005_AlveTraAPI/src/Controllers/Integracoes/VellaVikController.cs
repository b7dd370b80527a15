/*
 * Groups the VellaVik POST endpoints: delivery acceptance, order counts and lists, order items,
 * status updates, VimComer listing and replies, and intranet logging. Each action only binds the
 * body and returns what IVellaVikService produces, so validation, outside calls and error handling
 * all sit in that service.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Integracoes;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Integracoes
{
    [Route("Alimentare/Service/")]
    public class VellaVikController : BaseController
    {
        private readonly IVellaVikService _service;

        public VellaVikController(IVellaVikService service)
        {
            _service = service;
        }

        /// <summary>
        /// The only synchronous action in this controller: AceitarDelivery is called without await,
        /// so the request thread blocks until it returns.
        /// </summary>
        [HttpPost("AceitarDeliveryVellaVik")]
        public object AceitarDeliveryVellaVik([FromBody] AceitarDeliveryVellaVikRequest request)
        {
            return _service.AceitarDelivery(request);
        }

        [HttpPost("ObterQuantidadePedidosPorRegistroPedidoZTR")]
        public async Task<object> ObterQuantidadePedidosPorRegistroPedidoZTR([FromBody] ObterQuantidadePedidosPorRegistroPedidoZTRRequest request)
        {
            return await _service.ObterQuantidadePedidosPorRegistroPedidoZTR(request);
        }

        /// <summary>
        /// Takes the plain BaseRequest rather than SincronizacaoBaseRequest.
        /// ListarQuantidadePedidosAguardandoVellaVik, ListarPedidosVellaVik and
        /// ObterQuantidadeVimComer do the same.
        /// </summary>
        [HttpPost("ListarVimComer")]
        public async Task<object> ListarVimComer([FromBody] BaseRequest request)
        {
            return await _service.ListarVimComer(request);
        }

        [HttpPost("ResponderVimComer")]
        public async Task<object> ResponderVimComer([FromBody] ResponderVimComerRequest request)
        {
            return await _service.ResponderVimComer(request);
        }

        [HttpPost("ListarQuantidadePedidosAguardandoVellaVik")]
        public async Task<object> ListarQuantidadePedidosAguardandoVellaVik([FromBody] BaseRequest request)
        {
            return await _service.ListarQuantidadePedidosAguardandoVellaVik(request);
        }

        [HttpPost("ListarPedidosVellaVik")]
        public async Task<object> ListarPedidosVellaVik([FromBody] BaseRequest request)
        {
            return await _service.ListarPedidosVellaVik(request);
        }

        [HttpPost("ListarItensPedidoVellaVik")]
        public async Task<object> ListarItensPedidoVellaVik([FromBody] ListarItensPedidoVellaVikRequest request)
        {
            return await _service.ListarItensPedidoVellaVik(request);
        }

        /// <summary>
        /// Status changes go straight to the service's EnviarStatusPedidoVellaVik. This action does
        /// not check which transition is requested.
        /// </summary>
        [HttpPost("EnviarStatusPedidoVellaVik")]
        public async Task<object> EnviarStatusPedidoVellaVik([FromBody] EnviarStatusPedidoVellaVikRequest request)
        {
            return await _service.EnviarStatusPedidoVellaVik(request);
        }

        /// <summary>
        /// Writes a log entry rather than reading VellaVik data, yet still returns the service's
        /// result to the caller.
        /// </summary>
        [HttpPost("GravarLogIntranet")]
        public async Task<object> GravarLogIntranet([FromBody] GravarLogIntranetRequest request)
        {
            return await _service.GravarLogIntranet(request);
        }

        [HttpPost("ObterQuantidadeVimComer")]
        public async Task<object> ObterQuantidadeVimComer([FromBody] BaseRequest request)
        {
            return await _service.ObterQuantidadeVimComer(request);
        }
    }
}
