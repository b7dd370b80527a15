/*
 * Serves complements and complement types to clients. All requests pass the same serial check and
 * Retorno error wrapping. The two sync lists return everything on a full sync. Otherwise they keep
 * only the records that the shared IRepository lists for that user and table name. The by-code
 * methods combine mercadoria, categoria and tamanho. ListarTiposPorCodigosAsync groups the
 * resulting complements under their types.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Produto.Complemento;
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Produto.Complementos;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Produto.Complementos;

public class ComplementoService(IComplementorRepository repo, ITipoComplementoRepository tipoRepo, IRepository registroRepo) : IComplementoService
{
    private readonly IComplementorRepository _repo = repo;
    private readonly ITipoComplementoRepository _tipoRepo = tipoRepo;
    private readonly IRepository _registroRepo = registroRepo;

    public async Task<object> ListarAsync(SincronizacaoBaseRequest request)
    {
        var retorno = new Retorno<Complemento>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            var complementos = await _repo.ListarAsync();
            // Any value other than 0 means a full sync and skips the filter.
            if (request.isSincronizacaoCompleta == 0)
            {
                var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "Complementos");
                // Codes are compared as text; for example, Registros {"3","7"} keeps only
                // complements 3 and 7. The filter is deferred and runs during the AddRange below,
                // still inside the try.
                complementos = complementos.Where(c => registros.Registros.Contains(c.CodigoComplemento.ToString()));
            }
            retorno.lista.AddRange(complementos);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> ListarTiposComplementosAsync(SincronizacaoBaseRequest request)
    {
        var retorno = new Retorno<TipoComplemento>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            var tipos = await _tipoRepo.ListarAsync();
            if (request.isSincronizacaoCompleta == 0)
            {
                var registros = await _registroRepo.ListarRegistrosAsync(request.registroUsuario, "TiposComplementos");
                // Same incremental filter as for complements, keyed on the "TiposComplementos"
                // records.
                tipos = tipos.Where(t => registros.Registros.Contains(t.CodigoTipoComplemento.ToString()));
            }
            retorno.lista.AddRange(tipos);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> ListarPorMercadoriaAsync(ComplementoRequest request)
    {
        var retorno = new Retorno<Complemento>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // A null tamanho is sent as an empty string rather than null.
        try { retorno.lista.AddRange(await _repo.ListarPorMercadoriaAsync(request.registroMercadoria, request.registroTamanho ?? string.Empty)); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> ListarPorCodigosAsync(ProductRequest request)
    {
        var retorno = new Retorno<Complemento>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try { retorno.lista.AddRange(await _repo.ListarPorCodigosAsync(request.registroMercadoria, request.registroCategoria, request.registroTamanho ?? string.Empty)); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    // Tipos de complemento da mercadoria/categoria, cada um com os seus complementos
    public async Task<object> ListarTiposPorCodigosAsync(ProductRequest request)
    {
        var retorno = new Retorno<TipoComplemento>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            // Materialised once so the list can be scanned for every type below.
            var complementos = (await _repo.ListarPorCodigosAsync(request.registroMercadoria, request.registroCategoria, request.registroTamanho ?? string.Empty)).ToList();
            // Types without any complement are dropped, and the order follows
            // _tipoRepo.ListarAsync. For example, complements of types 1, 1 and 4 give type 1 with
            // two complements and type 4 with one.
            foreach (var tipo in (await _tipoRepo.ListarAsync()).Where(t => complementos.Any(c => c.RegistroTipoComplemento == t.CodigoTipoComplemento)))
            {
                tipo.Complementos = complementos.Where(c => c.RegistroTipoComplemento == tipo.CodigoTipoComplemento).ToList();
                retorno.lista.Add(tipo);
            }
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
