/*
 * Wraps a single observation text.
 */
namespace Advanced.Domain.Entities.Cadastros
{
    public class MercadoriaObs
    {
        public string Observacao { get; set; } = string.Empty;
    }
}
