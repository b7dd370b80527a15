/*
 * Declares comanda service calls: listings of registered and open comandas, item listings and
 * comanda details, inserting items, deleting an item and creating a new comanda. Every call
 * returns an untyped object task.
 */
using AlveTra.API.Domain.Venda.Comandas;
using AlveTra.API.RequestModel;
using System.Net.Http;
using Advanced.Functions;
using MySqlConnector;
using AlveTra.API.Domain;
using AlveTra.API.Infra.Repository.Sistema;

namespace AlveTra.API.Infra.Service.Venda.Comandas;

public interface IComandaService
{
    Task<object> ListarComandasCadastradas(SincronizacaoBaseRequest request);

    /// <summary>
    /// oldEndpoint defaults to false, so callers that pass nothing get the false case.
    /// </summary>
    Task<object> ListarComandasAbertas(BaseRequest request, bool oldEndpoint = false);

    Task<object> ListarComandasItens(BaseComandaRequest request);

    Task<object> ListarInformacoesComanda(BaseComandaRequest request);

    Task<object> InserirItensComanda(InserirItensComandaRequest request);

    Task<object> ExcluirItemComanda(ExcluirItemComandaRequest request);

    Task<object> InserirNovaComanda(InserirNovaComandaRequest request);
}
