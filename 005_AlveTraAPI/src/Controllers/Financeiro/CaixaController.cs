/*
 * Exposes cash-register operations as POST endpoints. Each action binds the JSON body to its
 * request model, passes it to ICaixaService and returns the result unchanged as the response body.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Financeiro.Caixas;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Financeiro
{
    /// <summary>
    /// Every controller shares this prefix, so the final path is the prefix plus the action
    /// template, e.g. Alimentare/Service/AbrirCaixa. Two actions anywhere with the same template
    /// would make requests to that path fail as ambiguous.
    /// </summary>
    [Route("Alimentare/Service/")]
    public class CaixaController : BaseController
    {
        private readonly ICaixaService _service;

        public CaixaController(ICaixaService service)
        {
            _service = service;
        }

        [HttpPost("VerificarAberturaCaixa")]
        public async Task<object> VerificarAberturaCaixa([FromBody] VerificarAberturaCaixaRequest request)
        {
            return await _service.VerificarAberturaAsync(request);
        }

        [HttpPost("AbrirCaixa")]
        public async Task<object> AbrirCaixa([FromBody] AbrirCaixaRequest request)
        {
            return await _service.AbrirAsync(request);
        }

        [HttpPost("RecuperarCaixaPadraoUsuario")]
        public async Task<object> RecuperarCaixaPadraoUsuario([FromBody] RecuperarCaixaPadraoUsuarioRequest request)
        {
            return await _service.ObterPorUsuarioAsync(request);
        }

        [HttpPost("AlterarRegistroCaixaPadraoUsuario")]
        public async Task<object> AlterarRegistroCaixaPadraoUsuario([FromBody] AlterarRegistroCaixaPadraoUsuarioRequest request)
        {
            return await _service.AlterarRegistroPorUsuarioAsync(request);
        }

        [HttpPost("ListarCaixas")]
        public async Task<object> ListarCaixas([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }
    }
}
