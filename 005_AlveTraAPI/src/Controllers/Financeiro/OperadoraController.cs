/*
 * Single POST endpoint, ListarOperadoras, that passes a SincronizacaoBaseRequest body to
 * IOperadoraService.ListarAsync and returns the result unchanged. It is distinct from
 * ListarFormasPagamentoOperadora, which the payment-method service handles.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Financeiro.Pagamentos;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Financeiro
{
    [Route("Alimentare/Service/")]
    public class OperadoraController : BaseController
    {
        private readonly IOperadoraService _service;

        public OperadoraController(IOperadoraService service)
        {
            _service = service;
        }

        [HttpPost("ListarOperadoras")]
        public async Task<object> ListarOperadoras([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }
    }
}
