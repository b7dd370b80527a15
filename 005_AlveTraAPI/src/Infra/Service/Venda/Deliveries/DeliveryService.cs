/*
 * Serves the delivery endpoints in the same shape as the comanda service: reject on a serial
 * mismatch, call IDeliveryRepository, log any exception into retorno.erro, and return an anonymous
 * object with one property named for the operation. Writes use two GravarAsync overloads, one
 * taking an address record and one taking the item list. Item inserts and deletions then reprint
 * orders through Impressao with 2 as the first argument. Listing methods only read: one returns
 * all deliveries, and four return the items, complementos, mercadorias adicionais or observações
 * of one delivery.
 */
using Advanced.Functions;
using Advanced.Functions.Impressao;
using AlveTra.API.Domain;
using AlveTra.API.Domain.Venda.Deliveries;
using AlveTra.API.Infra.Repository.Venda.Deliveries;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Venda.Deliveries;

public class DeliveryService : IDeliveryService
{
    /// <summary>
    /// Compared with request.serial at the start of every method. A mismatch returns 'Autenticação
    /// inválida!' without any repository call.
    /// </summary>
    private const string Serial = "SERIAL_PLACEHOLDER";
    private readonly IDeliveryRepository _repo;

    public DeliveryService(IDeliveryRepository repo) => _repo = repo;

    public async Task<object> ExcluirItemDeliveryAsync(ExcluirItemDeliveryRequest request)
    {
        var retorno = new Retorno<string>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ExcluirItemDeliveryResult = retorno }; }
        try
        {
            var result = await _repo.ExcluirItemAsync(request.registroDelivery, request.codigoItem, request.registroUsuario);
            // Reprints happen only when ExcluirItemAsync returns true. The last argument is true
            // here and false after an insert, as in the comanda service.
            if (result) { Impressao.RealizarImpressoesPedidos(2, request.registroDelivery, 0, true); retorno.lista.Add("Excluído com sucesso!"); }
            else retorno.erro = "Erro ao excluir item";
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ExcluirItemDeliveryResult = retorno };
    }

    public async Task<object> GravarDeliveryAsync(GravarDeliveryRequest request)
    {
        var retorno = new Retorno<int>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { GravarDeliveryResult = retorno }; }
        try
        {
            // Deserialization runs inside the try here, so if it throws, the exception is logged
            // and reported through erro like a repository failure.
            var delivery = Auxiliar.Deserializar<Delivery>(request.delivery);
            if (delivery == null) { retorno.erro = "delivery inválido"; return new { GravarDeliveryResult = retorno }; }
            // The code returned by this overload is the only value put in lista. A null delivery
            // returns early with 'delivery inválido' and no code.
            var codigo = await _repo.GravarAsync(delivery, request.registroEndereco);
            retorno.lista.Add(codigo);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { GravarDeliveryResult = retorno };
    }

    public async Task<object> InserirItensDeliveryAsync(InserirItensDeliveryRequest request)
    {
        var retorno = new Retorno<DeliveryItem>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { InserirItensDeliveryResult = retorno }; }
        var delivery = Auxiliar.Deserializar<Delivery>(request.delivery);
        // A null item list becomes empty, so a missing delivery and zero items are both rejected
        // before a queue number is reserved.
        var itens = Auxiliar.Deserializar<IEnumerable<DeliveryItem>>(request.itens) ?? Array.Empty<DeliveryItem>();
        if (delivery == null || !itens.Any()) { retorno.erro = "serialização de delivery inválida!"; return new { InserirItensDeliveryResult = retorno }; }
        // Reserved outside the try so the finally always releases it. The number is removed from
        // Impressao.FilaImpressao and IsImprimindo is reset inside a lock on that queue, whether
        // saving or printing failed.
        var numeroFila = Advanced.Servidor.Utils.FilaImpressao.DefinirFilaImpressao();
        try
        {
            // Delivery and items are saved in one repository call with 0 as the third argument.
            // The returned code is written back into the delivery, so the print call below uses
            // the code of the stored delivery rather than any code the client sent.
            delivery.CodigoDelivery = await _repo.GravarAsync(delivery, itens.ToList(), 0);
            Impressao.RealizarImpressoesPedidos(2, delivery.CodigoDelivery, 0, false);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        finally { lock (Impressao.FilaImpressao) { Impressao.FilaImpressao.Remove(numeroFila); Impressao.IsImprimindo = false; } }
        return new { InserirItensDeliveryResult = retorno };
    }

    public async Task<object> ListarDeliverysAsync(BaseRequest request)
    {
        var retorno = new Retorno<Delivery>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarDeliverysResult = retorno }; }
        try { var dados = await _repo.ListarAsync(); retorno.lista.AddRange(dados); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ListarDeliverysResult = retorno };
    }

    public async Task<object> ListarDeliverysItensAsync(BaseDeliveryRequest request)
    {
        var retorno = new Retorno<DeliveryItem>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarDeliverysItensResult = retorno }; }
        // This and the three methods below share one shape. Each fetches rows for
        // request.registroDelivery and differs only in repository call, element type and wrapper
        // property name.
        try { var dados = await _repo.ListarItensAsync(request.registroDelivery); retorno.lista.AddRange(dados); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ListarDeliverysItensResult = retorno };
    }

    public async Task<object> ListarDeliverysItensComplementosAsync(BaseDeliveryRequest request)
    {
        var retorno = new Retorno<DeliveryItemComplemento>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarDeliverysItensComplementosResult = retorno }; }
        try { var dados = await _repo.ListarItensComplementosAsync(request.registroDelivery); retorno.lista.AddRange(dados); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ListarDeliverysItensComplementosResult = retorno };
    }

    public async Task<object> ListarDeliverysItensMercadoriasAsync(BaseDeliveryRequest request)
    {
        var retorno = new Retorno<DeliveryItemMercadoriaAdicional>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarDeliverysItensMercadoriasResult = retorno }; }
        try { var dados = await _repo.ListarItensAdicionaisAsync(request.registroDelivery); retorno.lista.AddRange(dados); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ListarDeliverysItensMercadoriasResult = retorno };
    }

    public async Task<object> ListarDeliverysItensObservacoesAsync(BaseDeliveryRequest request)
    {
        var retorno = new Retorno<DeliveryItemObservacao>();
        if (Serial != request.serial) { retorno.erro = "Autenticação inválida!"; return new { ListarDeliverysItensObservacoesResult = retorno }; }
        try { var dados = await _repo.ListarItensObservacoesAsync(request.registroDelivery); retorno.lista.AddRange(dados); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return new { ListarDeliverysItensObservacoesResult = retorno };
    }
}
