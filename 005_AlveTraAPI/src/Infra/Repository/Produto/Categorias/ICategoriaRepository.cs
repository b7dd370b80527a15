/*
 * Async contract listing Categoria records and CategoriaTamanho, CategoriaComplemento and
 * CategoriaObservacao rows.
 */
using AlveTra.API.Domain.Produto.Categoria;

namespace AlveTra.API.Infra.Repository.Produto.Categorias
{
    public interface ICategoriaRepository
    {
        Task<IEnumerable<Categoria>> ListarAsync();
        Task<IEnumerable<CategoriaTamanho>> ListarTamanhosAsync();
        Task<IEnumerable<CategoriaComplemento>> ListarComplementosAsync();
        Task<IEnumerable<CategoriaObservacao>> ListarObservacoesAsync();
    }
}
