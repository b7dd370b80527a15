using Advanced.Repository.Cadastros;

namespace Advanced.Functions
{
    public static partial class Functions
    {
        /// <summary>
        /// As imagens que uma categoria pode ter no aplicativo dos garçons (Categoria.Imagem): a padrão e as que as categorias já usam.
        /// O conjunto de imagens do aplicativo não está neste repositório.
        /// </summary>
        public static List<string> RecuperarImagensCategorias() =>
            new[] { "Padrão" }.Concat(CategoriasDAO.Listar().Select(c => c.Imagem))
                .Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().ToList();
    }
}
