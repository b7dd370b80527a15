/*
 * A link row between a category and an observation, with a deletion flag.
 */
namespace AlveTra.API.Domain.Produto.Categoria
{
    public class CategoriaObservacao
    {
        public int RegistroCategoria { get; set; }
        public int RegistroObservacao { get; set; }
        public int isExcluido { get; set; }
    }
}
