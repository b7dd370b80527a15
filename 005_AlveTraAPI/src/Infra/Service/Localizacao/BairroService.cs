/*
 * Returns the Bairro records for the requesting user in a Retorno envelope. The request's serial
 * must equal the Serial constant; on a mismatch it returns only an error message and an empty
 * list.
 */
using AlveTra.API.Domain;
using AlveTra.API.Domain.Localizacao;
using AlveTra.API.Infra.Repository.Localizacao;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Localizacao
{
    public class BairroService:IBairroService
    {
        const string Serial = "SERIAL_PLACEHOLDER";
        private readonly IBairroRepository _repository;
        public BairroService(IBairroRepository repository) {
            _repository = repository;
        }
        public async Task<Object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<Bairro>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            // There is no try/catch here, so a repository exception propagates to the caller
            // instead of being written to erro.
            var bairro = await _repository.ListarAsync(request.registroUsuario);

            retorno.lista.AddRange(bairro);

            return retorno;
        }

    }
}
