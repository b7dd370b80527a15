/*
 * Lists, saves and deletes addresses over POST. Each endpoint has its own request model and
 * forwards it unchanged to the matching IEnderecoService method.
 */
using AlveTra.API.Core.Controllers;
using AlveTra.API.Infra.Service.Localizacao;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Localizacao
{
    [Route("Alimentare/Service/")]
    public class EnderecoController : BaseController
    {
        private readonly IEnderecoService _service;

        public EnderecoController(IEnderecoService service)
        {
            _service = service;
        }

        /// <summary>
        /// Takes ListarEnderecosRequest rather than the shared sync request, so that model and the
        /// service define which addresses are returned.
        /// </summary>
        [HttpPost("ListarEnderecos")]
        public async Task<object> ListarEnderecos([FromBody] ListarEnderecosRequest request)
        {
            return await _service.ListarEnderecosAsync(request);
        }

        [HttpPost("GravarEndereco")]
        public async Task<object> GravarEndereco([FromBody] GravarEnderecoRequest request)
        {
            return await _service.GravarEnderecoAsync(request);
        }

        [HttpPost("ExcluirEndereco")]
        public async Task<object> ExcluirEndereco([FromBody] ExcluirEnderecoRequest request)
        {
            return await _service.ExcluirEnderecoAsync(request);
        }
    }
}
