/*
 * Single POST endpoint, ListarUsuarios, that forwards a SincronizacaoBaseRequest body to
 * IUsuarioService.ListarAsync and returns the result as the response body.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Pessoa;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Pessoa
{
    [Route("Alimentare/Service/")]
    public class UsuarioController : BaseController
    {
        private readonly IUsuarioService _service;

        public UsuarioController(IUsuarioService service)
        {
            _service = service;
        }

        [HttpPost("ListarUsuarios")]
        public async Task<object> ListarUsuarios([FromBody] SincronizacaoBaseRequest request)
        {
            return await _service.ListarAsync(request);
        }
    }
}
