/*
 * Declares asynchronous reads for goods: listings, a listing per category, stock and image
 * lookups, and the maximum count of additional goods. The stock and image lookups may return null,
 * so callers must check for it.
 */
using AlveTra.API.Domain.Produto.Mercadoria;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Produto.Mercadorias;

public interface IMercadoriaRepository
{
    Task<IEnumerable<Mercadoria>> ListarAsync();

    Task<IEnumerable<Mercadoria>> ListarPorCategoriaAsync(int registroCategoria);

    Task<MercadoriaEstoque?> ObterEstoqueAsync(int mercadoria, string tamanho);

    Task<IEnumerable<MercadoriaTamanho>> ListarTamanhosAsync();

    Task<IEnumerable<MercadoriaComplemento>> ListarComplementosAsync();

    /// <summary>
    /// Size defaults to an empty string and group defaults to null, so callers may leave out both.
    /// </summary>
    Task<IEnumerable<Mercadoria>> ListarMercadoriasAdicionaisAsync(int categoria, int mercadoria, string tamanho = "", int? grupo = null);

    Task<string?> ObterImagemAsync(int registroMercadoria);

    Task<int> ObterQuantidadeMaximaMercadoriasAdicionaisAsync(int categoria, string tamanho = "");
}
