/*
 * A link row between a category and a complement, with a deletion flag.
 */
namespace AlveTra.API.Domain.Produto.Categoria
{
    public class CategoriaComplemento
    {
        public int RegistroCategoria { get; set; }
        public int RegistroComplemento { get; set; }
        public int isExcluido { get; set; }
    }
}
