/*
 * Returns the order values for one comanda after the serial check, as a single PedidoInfo inside a
 * Retorno.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using AlveTra.API.Domain;
using AlveTra.API.Infra.Repository.Venda;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Venda;

public class PedidoService(IPedidoRepository repo) : IPedidoService
{
    private readonly IPedidoRepository _repo = repo;

    public object ObterInfo(BaseComandaRequest request)
    {
        var retorno = new Retorno<PedidoInfo>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        // registroComanda is passed as the order key; an exception leaves lista empty, with its
        // message in erro.
        try { retorno.lista.Add(_repo.ObterValoresPedido(request.registroComanda, false)); }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
