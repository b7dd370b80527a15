/*
 * Pairs a type code with its name.
 */
namespace Advanced.Domain.Entities.Cadastros
{
    public class MercadoriaComps
    {
        public int CodigoTipo { get; set; }
        public string Tipo { get; set; } = string.Empty;
    }
}
