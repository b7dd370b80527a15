/*
 * Declares asynchronous reads of observations. There is an unfiltered list, a lookup by goods
 * register with an optional size, and a lookup that also takes a category register.
 */
using AlveTra.API.Domain.Produto.Observacao;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Produto.Observacoes;

public interface IObservacaoRepository
{
    Task<IEnumerable<Observacao>> ListarAsync();

    Task<IEnumerable<Observacao>> ListarPorMercadoriaAsync(int registroMercadoria, string registroTamanho = "");

    Task<IEnumerable<Observacao>> ListarPorCodigosAsync(
        int registroMercadoria,
        int registroCategoria,
        string registroTamanho = "");
}
