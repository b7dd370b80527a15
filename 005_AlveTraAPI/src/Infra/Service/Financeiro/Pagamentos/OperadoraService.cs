/*
 * Lists payment operators to synchronizing clients and rejects any request whose serial differs
 * from the constant. Full syncs get every operator. Incremental syncs keep only operators whose
 * code appears in the user's 'Operadoras' record, and they get an empty list when that record is
 * blank. Failures are reported and returned as erro text.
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
    public class OperadoraService : IOperadoraService
    {
        private readonly IOperadoraRepository _repo;
        private readonly IRepository _registroRepo;

        private const string Serial = "YOUR_SERIAL_HERE";

        public OperadoraService(IOperadoraRepository repo, IRepository registroRepo)
        {
            _repo = repo;
            _registroRepo = registroRepo;
        }

        public async Task<object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<Operadora>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }

            try
            {
                // The full list is loaded before the sync mode is known, so incremental requests
                // also query every operator.
                var operadoras = await _repo.ListarAsync();

                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "Operadoras");
                    if (string.IsNullOrWhiteSpace(registros?.Registro))
                        return retorno;
                    // Matching compares each operator code, converted with ToString, against the
                    // record's Registros.
                    operadoras = operadoras.Where(op => registros.Registros.Contains(op.CodigoOperadora.ToString()));
                }

                retorno.lista.AddRange(operadoras);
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
