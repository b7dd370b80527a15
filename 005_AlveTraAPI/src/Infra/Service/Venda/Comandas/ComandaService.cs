/*
 * Serves the comanda endpoints: each method checks the serial, calls the comanda or comanda-item
 * repository, and wraps a Retorno in an anonymous object whose single property is the operation
 * name plus Result. Exceptions never escape. They are logged through
 * Auxiliar.RecuperarErroServidor, and their message goes to retorno.erro, while lista keeps
 * whatever was added before the failure. Item writes trigger order printing through the static
 * Impressao helper, and the insert path reserves and releases a number in that helper's shared
 * print queue.
 */
using static Advanced.Domain.Entities.Parametros;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Venda.Comandas;
using AlveTra.API.Infra.Repository.Venda.Comandas;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Venda.Comandas;

public class ComandaService : IComandaService
{
    private readonly IComandaRepository _repo;
    private readonly IComandaItemRepository _repoItem;
    /// <summary>
    /// Every public method compares request.serial with this value first. A mismatch returns only
    /// an 'Autenticação inválida!' error, before any repository call.
    /// </summary>
    private const string Serial = "SERIAL_PLACEHOLDER";

    public ComandaService(IComandaRepository repo, IComandaItemRepository repoItem)
    {
        _repo = repo;
        _repoItem = repoItem;
    }

    public async Task<object> ExcluirItemComanda(ExcluirItemComandaRequest request)
    {
        var retorno = new Retorno<string>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ExcluirItemComandaResult = retorno }; }
        try
        {
            var result = await _repoItem.ExcluirAsync(request.registroComanda, request.codigoItem, request.registroUsuario);
            // Orders are reprinted only after the repository reports the deletion. A false result
            // sets erro without an exception and prints nothing. Comandas pass 1 as the first
            // argument, where DeliveryService passes 2.
            if (result) { Impressao.RealizarImpressoesPedidos(1, request.registroComanda, 0, true); retorno.lista.Add("Excluído com sucesso!"); }
            else retorno.erro = "Erro ao excluir item";
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ExcluirItemComandaResult = retorno };
    }

    public async Task<object> InserirItensComanda(InserirItensComandaRequest request)
    {
        var retorno = new Retorno<ComandaItem>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { InserirItensComandaResult = retorno }; }
        var cmd = Auxiliar.Deserializar<Comanda>(request.comanda);
        // A null deserialization becomes an empty array, so the Any check rejects it as
        // 'Requisição inválida' instead of throwing.
        var itens = Auxiliar.Deserializar<IEnumerable<ComandaItem>>(request.itens) ?? Array.Empty<ComandaItem>();
        if (!itens.Any() || cmd == null) { retorno.erro = "Requisição inválida"; return new { InserirItensComandaResult = retorno }; }
        // Taken after validation and outside the try, so rejected requests never reserve a queue
        // number. The finally always removes the reserved number and clears IsImprimindo under the
        // FilaImpressao lock.
        var numeroFila = Advanced.Servidor.Utils.FilaImpressao.DefinirFilaImpressao();
        try
        {
            // The header is written before its items. Items enter retorno.lista only once their
            // write returns, and printing uses cmd.CodigoComanda from the deserialized header.
            await _repo.GravarAsync(cmd);
            await _repoItem.GravarAsync(itens); retorno.lista.AddRange(itens);
            Impressao.RealizarImpressoesPedidos(1, cmd.CodigoComanda, 0, false);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        finally { lock (Impressao.FilaImpressao) { Impressao.FilaImpressao.Remove(numeroFila); Impressao.IsImprimindo = false; } }
        return new { InserirItensComandaResult = retorno };
    }

    public async Task<object> InserirNovaComanda(InserirNovaComandaRequest request)
    {
        var retorno = new Retorno<int>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { InserirNovaComandaResult = retorno }; }
        try
        {
            var codigo = await _repo.InserirNovaComandaAsync(request.registroUsuario);
            // A code of 0 or less, or a printer code of 0, skips the ticket, but the code is still
            // returned. For example, codigo 15 with printer 3 prints comanda 15 on printer 3 with
            // both decimal amounts 0.
            if (codigo > 0 && Configuracao.ImpressoraComandas.CodigoImpressora != 0)
                Impressao.ImprimirComanda(codigo, DateTime.Now, Configuracao.ImpressoraComandas.CodigoImpressora, 0m, 0m);
            retorno.lista.Add(codigo);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { InserirNovaComandaResult = retorno };
    }

    public async Task<object> ListarComandasAbertas(BaseRequest request, bool oldEndpoint = false)
    {
        var retorno = new Retorno<ComandaAberta>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarComandasAbertasResult = retorno }; }
        try { var dados = await _repo.ListarComandasAbertasAsync(); retorno.lista.AddRange(dados); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        // oldEndpoint only renames the wrapper property. The data is the same.
        if (oldEndpoint) return new { ListarComandasResult = retorno };
        return new { ListarComandasAbertasResult = retorno };
    }

    public async Task<object> ListarComandasCadastradas(SincronizacaoBaseRequest request)
    {
        var retorno = new Retorno<int>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarComandasCadastradasResult = retorno }; }
        // Convert.ToBoolean turns the numeric flag into a bool: 0 gives false and any other number
        // true.
        try { var dados = await _repo.ListarComandasCadastradasAsync(request.registroUsuario, Convert.ToBoolean(request.isSincronizacaoCompleta)); retorno.lista.AddRange(dados); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ListarComandasCadastradasResult = retorno };
    }

    public async Task<object> ListarComandasItens(BaseComandaRequest request)
    {
        var retorno = new Retorno<ComandaItem>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarComandasItensResult = retorno }; }
        try { var dados = await _repoItem.ListarAsync(request.registroComanda); retorno.lista.AddRange(dados); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ListarComandasItensResult = retorno };
    }

    public async Task<object> ListarInformacoesComanda(BaseComandaRequest request)
    {
        var retorno = new Retorno<Comanda>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarInformacoesComandaResult = retorno }; }
        // A missing comanda yields an empty lista with no erro.
        try { var cmd = await _repo.ObterAsync(request.registroComanda); if (cmd != null) retorno.lista.Add(cmd); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ListarInformacoesComandaResult = retorno };
    }
}
