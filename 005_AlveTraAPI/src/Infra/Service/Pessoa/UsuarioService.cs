/*
 * Lists users for synchronization after the serial check, returning a Retorno envelope of Usuario.
 * Any isSincronizacaoCompleta value other than 0 sends every user. A value of 0 keeps only users
 * whose CodigoUsuario appears in the "Usuarios" records for the requesting user.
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
    public class UsuarioService(IUsuarioRepository repo, IRepository registroRepo) : IUsuarioService
    {
        private readonly IUsuarioRepository _repo = repo;
        private readonly IRepository _registroRepo = registroRepo;

        const string Serial = "SERIAL_PLACEHOLDER";
        public async Task<Object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<Usuario>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                var usuarios = await _repo.ListarAsync();

                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "Usuarios");

                    // Unlike the client and category listings, a missing or empty record yields an
                    // empty list rather than all users.
                    if (string.IsNullOrEmpty(registros?.Registro))
                        return retorno;

                    // For example, if Registros holds "3" and "9", only the users coded 3 and 9
                    // are sent.
                    usuarios = usuarios.Where(t => registros.Registros.Contains(t.CodigoUsuario.ToString()));
                }

                retorno.lista.AddRange(usuarios);

                return retorno;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }
    }
}
