/*
 * A product category with a display order, an image and a group link through RegistroGrupo. Its
 * other int flags are named for customisation, hiding the customer note, promotions on additional
 * products, stock forecasting and deletion.
 */
namespace AlveTra.API.Domain.Produto.Categoria
{
    public class Categoria
    {
        public int CodigoCategoria { get; set; }
        public string NomeCategoria { get; set; } = string.Empty;
        public string Imagem { get; set; } = string.Empty;
        public int isPersonalizavel { get; set; }
        public int isExcluido { get; set; }
        public int OrdemExibicao { get; set; }
        public int isOcultarObservacaoCliente { get; set; }
        public int isConsiderarPromocoesMercadoriasAdicionais { get; set; }
        public int isPrevisaoEstoque { get; set; }
        public int RegistroGrupo { get; set; }
    }
}
