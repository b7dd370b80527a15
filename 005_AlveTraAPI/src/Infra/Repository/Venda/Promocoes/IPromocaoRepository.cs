/*
 * Declares asynchronous reads of promotions, their days and their goods. Each result may be null,
 * so callers must check it.
 */
using AlveTra.API.Domain.Venda.Promocoes;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Venda.Promocoes;

public interface IPromocaoRepository
{
    Task<IEnumerable<Promocao>?> ListarAsync();

    Task<IEnumerable<PromocaoDia>?> ListarDiasAsync();

    Task<IEnumerable<PromocaoMercadoria>?> ListarMercadoriasAsync();
}
