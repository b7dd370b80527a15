/*
 * Groups access and system maintenance endpoints: password change, connection test, sync-record
 * cleanup, last-access updates, the day's price table and client authentication. Every action
 * delegates to IAcessoService. Four actions await async service calls, while three call
 * synchronous methods and return their object directly.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Sistema;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Sistema
{
    [Route("Alimentare/Service/")]
    public class AcessoController : BaseController
    {
        private readonly IAcessoService _service;

        public AcessoController(IAcessoService service)
        {
            _service = service;
        }

        [HttpPost("AlterarSenha")]
        public async Task<object> AlterarSenha([FromBody] AlterarSenhaRequest request)
        {
            var result = await _service.AlterarSenhaAsync(request);
            return result;
        }

        /// <summary>
        /// Synchronous, so the request thread waits until the service call returns.
        /// </summary>
        [HttpPost("TestarConexao")]
        public object TestarConexao([FromBody] BaseRequest request)
        {
            return _service.TestarConexao(request);
        }

        /// <summary>
        /// Each of the next two cleanup actions binds its own request model and calls its own
        /// service method, so their bodies are not interchangeable.
        /// </summary>
        [HttpPost("LimparTabelaRegistroSincronizacao")]
        public async Task<object> LimparTabelaRegistroSincronizacao([FromBody] LimparTabelaRegistroSincronizacaoRequest request)
        {
            var result = await _service.LimparTabelaRegistroSincronizacaoAsync(request);
            return result;
        }

        [HttpPost("LimparRegistrosSincronizacao")]
        public async Task<object> LimparRegistrosSincronizacao([FromBody] LimparRegistrosSincronizacaoRequest request)
        {
            var result = await _service.LimparRegistrosSincronizacaoAsync(request);
            return result;
        }

        /// <summary>
        /// The "2" variant has its own request type and service method, so the two routes are not
        /// aliases of each other.
        /// </summary>
        [HttpPost("AtualizarDataHoraUltimoAcesso2")]
        public async Task<object> AtualizarDataHoraUltimoAcesso2([FromBody] AtualizarDataHoraUltimoAcesso2Request request)
        {
            var result = await _service.AtualizarDataHoraUltimoAcesso2Async(request);
            return result;
        }

        [HttpPost("AtualizarDataHoraUltimoAcesso")]
        public async Task<object> AtualizarDataHoraUltimoAcesso([FromBody] AtualizarDataHoraUltimoAcessoRequest request)
        {
            var result = await _service.AtualizarDataHoraUltimoAcessoAsync(request);
            return result;
        }

        /// <summary>
        /// Takes no body, so the service works without any request data and anything the client
        /// posts is ignored.
        /// </summary>
        [HttpPost("RecuperarTabelaPrecoDia")]
        public object RecuperarTabelaPrecoDia()
        {
            return _service.RecuperarTabelaPrecoDia();
        }

        [HttpPost("AutenticarCliente")]
        public object AutenticarCliente([FromBody] AutenticarClienteRequest request)
        {
            return _service.AutenticarCliente(request);
        }
    }
}
