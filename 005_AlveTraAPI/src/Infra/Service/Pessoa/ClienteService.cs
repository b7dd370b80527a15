/*
 * Saves a client entity sent as serialized text and lists client entities for synchronization.
 * Each reply is a Retorno envelope. Both methods first compare the request serial with Serial and
 * stop with an error on a mismatch. Listing reads every entity. For an incremental sync, it then
 * narrows them using the records that IRepository returns for the user under the key "Entidades".
 */
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Pessoa;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Pessoa;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Pessoa
{
    public class ClienteService(IClienteRepository repo, IRepository registroRepo) : IClienteService
    {
        const string Serial = "SERIAL_PLACEHOLDER";
        
        private readonly IClienteRepository _repo = repo;
        private readonly IRepository _registroRepo = registroRepo;

        public async Task<Object> GravarAsync(GravarClienteRequest request)
        {
            var retorno = new Retorno<Int32>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // Failures in deserialization or validation fall into the catch, so the reply
                // carries the exception message and no code.
                var entidade =  Auxiliar.Deserializar<Entidade>(request.cliente);

                if (ValidateCliente(entidade))
                {
                    await _repo.GravarAsync(entidade);

                    // CodigoEntidade is read after GravarAsync, so the returned code is whatever
                    // the entity holds once the repository has saved it.
                    retorno.lista.Add(entidade.CodigoEntidade);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        public async Task<Object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<Entidade>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                var entidades = await _repo.ListarAsync();

                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "Entidades");

                    // When the user has no records, the filter is skipped and the full list is
                    // sent. Otherwise only entities whose code, as text, appears in Registros are
                    // kept; for example, code 7 matches the entry "7".
                    if (!string.IsNullOrWhiteSpace(registros?.Registro))
                        entidades = entidades.Where(c => registros.Registros.Contains(c.CodigoEntidade.ToString()));
                }

                retorno.lista.AddRange(entidades);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
        /// <summary>
        /// Returns true or throws. GravarAsync catches the InvalidDataException and uses its
        /// message as erro.
        /// </summary>
        private Boolean ValidateCliente(Entidade model)
        {
            if (String.IsNullOrWhiteSpace(model.NomeEntidade))
                throw new InvalidDataException("Nome é obrigatório");

            return true;
        }


    }
}
