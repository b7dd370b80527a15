/*
 * Prints a conference ticket on the server through Impressao.ImprimirConferencia and, for comandas
 * only, then records the print. The printer call returns error text, and null or empty means
 * success. That text becomes retorno.erro directly, so an empty erro is the success signal to the
 * caller.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using AlveTra.API.Domain;
using AlveTra.API.Infra.Repository.Venda.Comandas;
using AlveTra.API.RequestModel;

namespace AlveTra.API.Infra.Service.Sistema;

public class ImpressaoService(IComandaRepository comandaRepo) : IImpressaoService
{
    private readonly IComandaRepository _comandaRepo = comandaRepo;

    public async Task<object> ImprimirConferenciaAsync(ImprimirConferencia2Request request)
    {
        var retorno = new Retorno<string>();
        if (Parametros.SERIAL_SERVIDOR != request.serial) { retorno.erro = "Autenticação inválida!"; return retorno; }
        try
        {
            // This is computed from the raw tipo: a null tipo is printed as "COMANDA", yet
            // isComanda is false, so no print record is written.
            var isComanda = string.Equals(request.tipo, "COMANDA", StringComparison.OrdinalIgnoreCase);
            retorno.erro = Impressao.ImprimirConferencia(new ParametrosImpressaoConferencia
            {
                Tipo = request.tipo ?? "COMANDA",
                CodigoPedido = request.registroPedido,
                Itens = request.itens ?? string.Empty,
                Agrupamento = request.agrupamento,
                IsImpressaoServidor = true
            }) ?? string.Empty;

            // Recording runs only after printing succeeded; a printing error leaves its text in
            // erro and skips the record.
            if (isComanda && string.IsNullOrEmpty(retorno.erro))
                await _comandaRepo.GravarImpressaoConferenciaComandaAsync(request.registroPedido, request.registroUsuario);
        }
        catch (Exception ex) { Auxiliar.RecuperarErroServidor(ex); retorno.erro = ex.Message; }
        return retorno;
    }
}
