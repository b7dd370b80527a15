/*
 * Nested Tipo of PlanoContaMin, with explicit values 1 to 3.
 */
namespace Advanced.Domain.Entities.Financeiro
{
    public partial class PlanoContaMin
    {
        public enum Tipo { Receita = 1, Despesa = 2, Outros = 3 }
    }
}
