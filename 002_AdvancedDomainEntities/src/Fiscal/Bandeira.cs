/*
 * Holds a numeric code and a name, with no CampoBD column mapping.
 */
namespace Advanced.Domain.Entities.Fiscal
{
    public class Bandeira
    {
        public int CodigoBandeira { get; set; }
        public string NomeBandeira { get; set; }
    }
}
