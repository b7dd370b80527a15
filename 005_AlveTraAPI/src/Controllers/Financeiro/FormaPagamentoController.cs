/*
 * Serves payment-method lists over POST, forwarding a SincronizacaoBaseRequest body to
 * IFormaPagamentoService and returning its result as-is.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Financeiro.Pagamentos;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Financeiro
{
    [Route("Alimentare/Service/")]
    public class FormaPagamentoController : BaseController
    {
        private readonly IFormaPagamentoService _service;

        public FormaPagamentoController(IFormaPagamentoService service)
        {
            _service = service;
        }

        [HttpPost("ListarFormasPagamento")]
        public async Task<object> ListarFormasPagamento([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }

        /// <summary>
        /// Goes to ListarOperadorasAsync on the payment-method service, not to IOperadoraService,
        /// so it is separate from the ListarOperadoras endpoint.
        /// </summary>
        [HttpPost("ListarFormasPagamentoOperadora")]
        public async Task<object> ListarFormasPagamentoOperadora([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarOperadorasAsync(request);
        }
    }
}
