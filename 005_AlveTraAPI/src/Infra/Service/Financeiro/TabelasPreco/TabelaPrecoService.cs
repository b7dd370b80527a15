/*
 * Serves price tables and their item prices to synchronizing clients, following the same serial
 * check and error envelope as the other services. For tables, a full sync returns everything and
 * an incremental sync filters by the user's 'TabelasPreco' record. For item prices, an incremental
 * sync does not use the repository result. Instead it builds deletion markers from the
 * 'TabelasPrecoMercadorias' record entries.
 */
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Financeiro.TabelasPreco;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Financeiro.TabelasPreco;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Financeiro.TabelasPreco
{
    public class TabelaPrecoService : ITabelaPrecoService
    {
        private readonly ITabelaPrecoRepository _repo;
        private readonly IRepository _registroRepo;

        private const string Serial = "YOUR_SERIAL_HERE";

        public TabelaPrecoService(ITabelaPrecoRepository repo, IRepository registroRepo)
        {
            _repo = repo;
            _registroRepo = registroRepo;
        }

        public async Task<object> ListarAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<TabelaPreco>();
            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }
            try
            {
                var tabelas = await _repo.ListarAsync();

                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "TabelasPreco");
                    // IsNullOrEmpty means a whitespace-only record is not treated as empty. A null
                    // or empty record yields an empty list.
                    if (string.IsNullOrEmpty(registros?.Registro))
                        return retorno;
                    tabelas = tabelas.Where(t => registros.Registros.Contains(t.CodigoTabelaPreco.ToString()));
                }

                retorno.lista.AddRange(tabelas);
                return retorno;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErroServidor(ex);
                retorno.erro = ex.Message;
                return retorno;
            }
        }

        public async Task<object> ListarMercadoriasAsync(SincronizacaoBaseRequest request)
        {
            var retorno = new Retorno<TabelaPrecoMercadoria>();
            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return retorno;
            }
            try
            {
                // This list is loaded on every request but returned only for full syncs, so
                // incremental syncs discard it.
                var mercadorias = await _repo.ListarMercadoriasAsync();

                if (request.isSincronizacaoCompleta == 0)
                {
                    var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "TabelasPrecoMercadorias");
                    // A null or empty record makes an incremental sync return no items at all.
                    if (string.IsNullOrEmpty(registros?.Registro))
                        return retorno;
                    // Entries have the form 'table|item|size', so '2|150|M' gives table 2, item
                    // 150 and size text 'M'. The size stays a string, and every entry is marked
                    // isExcluido = 1. An entry with fewer than three parts throws
                    // IndexOutOfRangeException, which is caught below.
                    retorno.lista.AddRange(registros.Registros.Select(c => new TabelaPrecoMercadoria
                    {
                        RegistroTabelaPreco = Conversores.ToInteger(c.Split('|')[0].Trim()),
                        RegistroMercadoria = Conversores.ToInteger(c.Split('|')[1].Trim()),
                        RegistroTamanho = c.Split('|')[2].Trim(),
                        isExcluido = 1
                    }));
                    return retorno;
                }

                // Reached only on full syncs, and returns every item price as stored.
                retorno.lista.AddRange(mercadorias);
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
