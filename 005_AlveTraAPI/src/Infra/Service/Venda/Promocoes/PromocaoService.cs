/*
 * Serves promotion data for client synchronization in three parts: promotions, their days and
 * their mercadorias. A nonzero isSincronizacaoCompleta returns every row from IPromocaoRepository.
 * With 0, the method asks the shared IRepository for the records logged for this user under a
 * table name built from NomeTabela, and answers from those records alone. Every method checks the
 * serial first, and any exception is logged and returned as erro with whatever lista already
 * holds.
 */
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Venda.Promocoes;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Venda.Promocoes;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Venda.Promocoes;

public class PromocaoService : IPromocaoService
{
    private readonly IPromocaoRepository _repo;
    private readonly IRepository _registroRepo;
    private const string Serial = "SERIAL_PLACEHOLDER";
    /// <summary>
    /// Base of the three registro table names: 'Promocoes', 'PromocoesDias' and
    /// 'PromocoesMercadorias'.
    /// </summary>
    private const string NomeTabela = "Promocoes";

    public PromocaoService(IPromocaoRepository repo, IRepository registroRepo)
    {
        _repo = repo;
        _registroRepo = registroRepo;
    }

    public async Task<object> ListarAsync(SincronizacaoBaseRequest request)
    {
        var retorno = new Retorno<Promocao>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarPromocoesResult = retorno }; }
        try
        {
            IEnumerable<Promocao> promocoes = await _repo.ListarAsync();
            if (request.isSincronizacaoCompleta == 0)
            {
                var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, NomeTabela, "");
                // A null result or an empty Registro string ends the incremental path with an
                // empty lista and no erro.
                if (string.IsNullOrEmpty(registros?.Registro)) return new { ListarPromocoesResult = retorno };
                // Keeps promotions whose code, as a string, equals one of the Registros entries;
                // for example, entry "12" keeps CodigoPromocao 12. The full list is read first, so
                // incremental sync filters in memory.
                promocoes = promocoes.Where(p => registros.Registros.Contains(p.CodigoPromocao.ToString()));
                retorno.lista.AddRange(promocoes);
                return new { ListarPromocoesResult = retorno };
            }
            retorno.lista.AddRange(promocoes);
            return new { ListarPromocoesResult = retorno };
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; return new { ListarPromocoesResult = retorno }; }
    }

    public async Task<object> ListarDiasAsync(SincronizacaoBaseRequest request)
    {
        var retorno = new Retorno<PromocaoDia>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarPromocoesDiasResult = retorno }; }
        try
        {
            IEnumerable<PromocaoDia> dias;
            if (request.isSincronizacaoCompleta == 0)
            {
                var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, $"{NomeTabela}Dias", "");
                if (string.IsNullOrEmpty(registros?.Registro)) return new { ListarPromocoesDiasResult = retorno };
                // Days are not read from the repository on this path. Each entry is split on '|'
                // into promotion and weekday: "7|3" gives RegistroPromocao from "7" and DiaSemana
                // from "3", sent with isExcluido 1. An entry without '|' throws
                // IndexOutOfRangeException while AddRange enumerates, and the catch reports it as
                // erro.
                retorno.lista.AddRange(registros.Registros.Select(c => new PromocaoDia
                {
                    RegistroPromocao = Auxiliar.IsInt(c.Split('|')[0].Trim()),
                    DiaSemana = Auxiliar.IsInt(c.Split('|')[1].Trim()),
                    isExcluido = 1
                }));
                return new { ListarPromocoesDiasResult = retorno };
            }
            dias = await _repo.ListarDiasAsync();
            retorno.lista.AddRange(dias);
            return new { ListarPromocoesDiasResult = retorno };
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; return new { ListarPromocoesDiasResult = retorno }; }
    }

    public async Task<object> ListarMercadoriasAsync(SincronizacaoBaseRequest request)
    {
        var retorno = new Retorno<PromocaoMercadoria>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarPromocoesMercadoriasResult = retorno }; }
        try
        {
            IEnumerable<PromocaoMercadoria> mercadorias;
            if (request.isSincronizacaoCompleta == 0)
            {
                var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, $"{NomeTabela}Mercadorias", "");
                if (string.IsNullOrEmpty(registros?.Registro)) return new { ListarPromocoesMercadoriasResult = retorno };
                // Same as the days path but with three '|' fields. Promotion and mercadoria are
                // converted by Conversores.ToInteger, the trimmed third field stays a string in
                // RegistroTamanho, and every row is marked isExcluido 1.
                retorno.lista.AddRange(registros.Registros.Select(c => new PromocaoMercadoria
                {
                    RegistroPromocao = Conversores.ToInteger(c.Split('|')[0].Trim()),
                    RegistroMercadoria = Conversores.ToInteger(c.Split('|')[1].Trim()),
                    RegistroTamanho = c.Split('|')[2].Trim(),
                    isExcluido = 1
                }));
                return new { ListarPromocoesMercadoriasResult = retorno };
            }
            mercadorias = await _repo.ListarMercadoriasAsync();
            retorno.lista.AddRange(mercadorias);
            return new { ListarPromocoesMercadoriasResult = retorno };
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; return new { ListarPromocoesMercadoriasResult = retorno }; }
    }
}
