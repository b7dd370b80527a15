/*
 * Each public method checks the server serial, then works either against the local base or,
 * through Obter and Enviar, against the platform over HTTP. Results always come back as a Retorno:
 * data in lista, and on failure a message in erro instead of a thrown exception. The counting
 * endpoints fetch the full list and count on this side.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Vendas;
using AlveTra.API.Domain;
using AlveTra.API.Infra.Repository.Venda.Deliveries;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Integracoes;

// Pedidos e "Vim Comer" vêm da plataforma VellaVik (URL da configuração); aceitar e contar pedidos usa a base local
public class VellaVikService(IDeliveryRepository deliveryRepo, HttpClientService client) : IVellaVikService
{
    private readonly IDeliveryRepository _deliveryRepo = deliveryRepo;
    private readonly HttpClientService _client = client;

    /// <summary>
    /// For example, "Pedido/EnviarStatus" becomes
    /// "{URL_API_VELLAVIK}/api/VellaVik/v1/Pedido/EnviarStatus".
    /// </summary>
    private static string Url(string caminho) => $"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/{caminho}";

    /// <summary>
    /// Read from the configuration on every call, so it follows any configuration change.
    /// </summary>
    private static string Empresa => Parametros.Configuracao.CodigoEmpresaAlimentare.ToString();

    public object AceitarDelivery(AceitarDeliveryVellaVikRequest request)
    {
        var retorno = new Retorno<int>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            var delivery = Auxiliar.Deserializar<Pedido>(request.delivery);
            // Missing items become an empty list, but a missing delivery stops the request on the
            // next line.
            var itens = Auxiliar.Deserializar<List<Pedido.Item>>(request.itens) ?? new List<Pedido.Item>();
            if (delivery == null) { retorno.erro = "delivery inválido"; return retorno; }
            // Only the CodigoPedido of the accepted order is returned to the caller.
            retorno.lista.Add(PedidosDAO.AceitarDeliveryVellaVik(delivery, itens, true).CodigoPedido);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> ObterQuantidadePedidosPorRegistroPedidoZTR(ObterQuantidadePedidosPorRegistroPedidoZTRRequest request)
    {
        var retorno = new Retorno<int>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try { retorno.lista.Add(await _deliveryRepo.ObterQtdPedidosPorCodigoOnlineAsync(request.registroPedidoZTR)); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    public async Task<object> ListarVimComer(BaseRequest request) => await Obter<VimComer>(request, $"VimComer/ListarPorEmpresa?empresa={Empresa}", l => l);

    /// <summary>
    /// Returns a one-element list; for example, 5 entries of which 2 have Aceito 0 give [2].
    /// </summary>
    public async Task<object> ObterQuantidadeVimComer(BaseRequest request) => await Obter<VimComer, int>(request, $"VimComer/ListarPorEmpresa?empresa={Empresa}", l => [l.Count(v => v.Aceito == 0)]);

    public async Task<object> ListarPedidosVellaVik(BaseRequest request) => await Obter<PedidoVellaVik>(request, $"Pedido/ListarPorEmpresa?empresa={Empresa}", l => l);

    /// <summary>
    /// Fetches the same list as ListarPedidosVellaVik and returns only how many are Confirmado.
    /// </summary>
    public async Task<object> ListarQuantidadePedidosAguardandoVellaVik(BaseRequest request) => await Obter<PedidoVellaVik, int>(request, $"Pedido/ListarPorEmpresa?empresa={Empresa}", l => [l.Count(p => p.Status == StatusPedido.Confirmado)]);

    public async Task<object> ListarItensPedidoVellaVik(ListarItensPedidoVellaVikRequest request) => await Obter<PedidoItemVellaVik>(request, $"PedidoItem/ListarPorPedido?pedido={request.registroPedidoZTR}", l => l);

    public async Task<object> ResponderVimComer(ResponderVimComerRequest request) => await Enviar(request, "VimComer/Responder", new VimComer { Codigo = request.codigo, Aceito = request.aceito });

    public async Task<object> EnviarStatusPedidoVellaVik(EnviarStatusPedidoVellaVikRequest request) => await Enviar(request, "Pedido/EnviarStatus", new EnviarStatusVellaVik { CodigoPedido = request.registroPedidoZTR, Status = (StatusPedido)request.status, MotivoStatus = request.motivo });

    public async Task<object> GravarLogIntranet(GravarLogIntranetRequest request) => await Enviar(request, $"Log/Gravar?empresa={Empresa}", new { Log = request.log });

    /// <summary>
    /// Shortcut for endpoints that return the fetched items unchanged, with TRetorno equal to T.
    /// </summary>
    private Task<object> Obter<T>(BaseRequest request, string caminho, Func<List<T>, IEnumerable<T>> selecionar) => Obter<T, T>(request, caminho, selecionar);

    private async Task<object> Obter<T, TRetorno>(BaseRequest request, string caminho, Func<List<T>, IEnumerable<TRetorno>> selecionar)
    {
        var retorno = new Retorno<TRetorno>();
        // The serial check is repeated here, so the one-line public wrappers rely on it.
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            var resposta = await _client.GetAsync<List<T>>(Url(caminho));
            // A non-blank Mensagem is treated as failure even if data came along. A null Retorno
            // is treated as an empty list before projecting.
            if (!string.IsNullOrWhiteSpace(resposta.Mensagem)) retorno.erro = resposta.Mensagem;
            else retorno.lista.AddRange(selecionar(resposta.Retorno ?? new List<T>()));
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }

    private async Task<object> Enviar(BaseRequest request, string caminho, object dados)
    {
        var retorno = new Retorno<string>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            var resposta = await _client.PostAsync<object>(Url(caminho), dados);
            if (!string.IsNullOrWhiteSpace(resposta.Mensagem)) retorno.erro = resposta.Mensagem;
            else retorno.lista.Add(resposta.Retorno?.ToString() ?? string.Empty);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
