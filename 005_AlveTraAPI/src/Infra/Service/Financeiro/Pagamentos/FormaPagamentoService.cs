/*
 * Serves payment methods and their links to operators to synchronizing clients, after a serial
 * check. A full sync returns everything from the repository. An incremental sync uses the user's
 * synchronization record for the matching table. For payment methods, the record filters the
 * loaded list. For method–operator links, each record entry is turned directly into a deletion
 * marker. Exceptions are reported and returned as the envelope's erro text.
 */
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Financeiro.Pagamentos;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Financeiro.Pagamentos
{
    public class FormaPagamentoService : IFormaPagamentoService
    {
        private readonly IFormaPagamentoRepository _repo;
        private readonly IRepository _registroRepo;

        private const string Serial = "YOUR_SERIAL_HERE";

        public FormaPagamentoService(IFormaPagamentoRepository repo, IRepository registroRepo)
        {
            _repo = repo;
            _registroRepo = registroRepo;
        }

        public async Task<object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<FormaPagamento>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // All payment methods are loaded before the sync mode is checked, even when an
                // incremental sync filters most of them out.
                var formas = await _repo.ListarAsync();

                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "FormasPagamento");
                    // An incremental sync with an empty or whitespace-only record returns an empty
                    // list, not the full set.
                    if (string.IsNullOrWhiteSpace(registros?.Registro))
                        return retorno;
                    formas = formas.Where(c => registros.Registros.Contains(c.CodigoFormaPagamento.ToString()));
                }

                retorno.lista.AddRange(formas);
                return retorno;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
                return retorno;
            }
        }

        public async Task<object> ListarOperadorasAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<FormaPagamentoOperadora>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // Incremental syncs never query the repository. The repository query at the end
                // serves only full syncs.
                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "FormasPagamentoOperadoras");
                    // IsNullOrEmpty lets a whitespace-only record through to the parsing below,
                    // whereas ListarAsync would stop at it.
                    if (string.IsNullOrEmpty(registros?.Registro))
                        return retorno;
                    // Each entry is split on '|', with the payment method code first and the
                    // operator code second, so '3|7' gives 3 and 7. Every produced item is flagged
                    // isExcluido = 1. An entry without '|' throws IndexOutOfRangeException, which
                    // the catch below turns into erro.
                    retorno.lista.AddRange(registros.Registros.Select(c => new FormaPagamentoOperadora
                    {
                        RegistroFormaPagamento = Auxiliar.IsInt(c.Split('|')[0].Trim()),
                        RegistroOperadora = Auxiliar.IsInt(c.Split('|')[1].Trim()),
                        isExcluido = 1
                    }));
                    return retorno;
                }

                var formas = await _repo.ListarFormasPagamentoOperadorasAsync();

                retorno.lista.AddRange(formas);
                return retorno;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
                return retorno;
            }
        }
    }
}
