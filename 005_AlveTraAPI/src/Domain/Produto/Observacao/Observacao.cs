/*
 * An observation option with a numeric key, a name and a deletion flag.
 */
namespace AlveTra.API.Domain.Produto.Observacao
{
    public class Observacao
    {
        public int CodigoObservacao { get; set; }
        public string NomeObservacao { get; set; } = string.Empty;
        public int isExcluido { get; set; }
    }
}
