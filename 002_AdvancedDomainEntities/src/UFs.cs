/*
 * Shapes a list of Brazilian states, each with an abbreviation, a name and city names. Both lists
 * start empty.
 */
using System.Collections.Generic;

namespace Advanced.Domain.Entities
{
    public class UFArquivo
    {
        public string sigla { get; set; }
        public string nome { get; set; }
        public List<string> cidades { get; set; } = new List<string>();
    }

    public class UFs
    {
        public List<UFArquivo> estados { get; set; } = new List<UFArquivo>();
    }
}
