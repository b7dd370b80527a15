/*
 * A city record with an id, IBGE code, city name and state.
 */
namespace Advanced.Domain.Entities
{
    public class Municipio
    {
        public int Id { get; set; }
        public int CodigoIBGE { get; set; }
        public string NomeCidade { get; set; }
        public string Estado { get; set; }
    }
}
