/*
 * Serves cash-register operations: recording an opening with its initial balance, setting a user's
 * default register, listing registers, and looking up a user's register. Each method returns a
 * Retorno envelope typed as object. Every method first compares request.serial with a constant,
 * and on a mismatch it returns an error without touching storage. Repository exceptions are
 * reported through Auxiliar.RecuperarErroServidor and surface only as the envelope's erro text.
 * ListarAsync also reads the user's synchronization record so that incremental syncs receive only
 * listed registers.
 */
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Financeiro.Caixas;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Financeiro.Caixas;
using AlveTra.API.Infra.Repository.Pessoa;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Financeiro.Caixas
{
    public class CaixaService : ICaixaService
    {
        private readonly ICaixaRepository _repo;
        private readonly IUsuarioRepository _usuarioRepo; 
        /// <summary>
        /// Reads the per-user synchronization records that narrow ListarAsync.
        /// </summary>
        private readonly IRepository _registroRepo; 

        /// <summary>
        /// Each request's serial must equal this value exactly, using an ordinal, case-sensitive
        /// string comparison.
        /// </summary>
        private const string Serial = "YOUR_SERIAL_HERE";
        public CaixaService(ICaixaRepository repo, IUsuarioRepository usuarioRepo, IRepository registroRepo)
        {
            _repo = repo;
            _usuarioRepo = usuarioRepo; 
            _registroRepo = registroRepo;
        }

        /// <summary>
        /// Opening performs two writes in order. The history entry is created first, and its
        /// returned code is then stored on the user. If the second call throws, the history entry
        /// already exists and the envelope carries only the error.
        /// </summary>
        public async Task<object> AbrirAsync(AbrirCaixaRequest request)
        {
            var retorno = new Retorno<int>();
            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }
            try
            {
                var CodigoHistorico = await _repo.GravarHistoricoAsync(request.registroCaixa, request.saldoInicial);
                await _usuarioRepo.AtualizarRegistroCaixaHistoricoAsync(request.registroUsuario, CodigoHistorico);
                retorno.lista.Add(CodigoHistorico);
            }
            catch (Exception ex)
            {
                // Errors are reported and returned in erro instead of being rethrown, so callers
                // must check erro rather than catch.
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }
            return retorno;
        }

        public async Task<object> AlterarRegistroPorUsuarioAsync(AlterarRegistroCaixaPadraoUsuarioRequest request)
        {
            var retorno = new Retorno<int>();
            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }
            try
            {
                var atualizado = await _usuarioRepo.AlterarRegistroCaixaPadraoAsync(request.registroUsuario, request.registroCaixa);
                // A false result from the repository becomes an error message. Success adds the
                // value 1 as the only list entry.
                if (!atualizado)
                {
                    retorno.erro = "Erro ao Atulizar o codigo caixa";
                    return retorno;
                }
                retorno.lista.Add(1);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }
            return retorno;
        }


        public async Task<object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<Caixa>();
            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }
            try
            {
                var caixas = await _repo.ListarAsync();

                // An isSincronizacaoCompleta value of 0 means an incremental sync, which keeps
                // only registers whose code appears in the user's 'Caixas' record.
                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "Caixas");
                    // The check reads Registro while the filter reads Registros. Unlike the other
                    // listings, an empty record here keeps the full list instead of returning
                    // nothing.
                    if (!string.IsNullOrWhiteSpace(registros?.Registro))
                        caixas = caixas.Where(c => registros.Registros.Contains(c.CodigoCaixa.ToString()));
                }
                retorno.lista.AddRange(caixas);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }
            return retorno;
        }

        public async Task<object> ObterPorUsuarioAsync(RecuperarCaixaPadraoUsuarioRequest request)
        {
            var retorno = new Retorno<string>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // The name returned by the repository, null included, is added as the single list
                // entry.
                var nomeCaixa = await _repo.ObterNomeCaixaPadraoAsync(request.registroUsuario);
               retorno.lista.Add(nomeCaixa);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
            }

            return retorno;
        }

        public async Task<object> VerificarAberturaAsync(VerificarAberturaCaixaRequest request)
        {
            var retorno = new Retorno<int>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // The register code found for the user is wrapped as the only list entry.
                var codigoCaixa = await _repo.ObterCodigoCaixaPorUsuarioAsync(request.registroUsuario);
                retorno.lista.Add(codigoCaixa);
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
