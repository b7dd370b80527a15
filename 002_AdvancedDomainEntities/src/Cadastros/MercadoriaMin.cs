/*
 * Product code and name, the base of Mercadoria; IsMarcado has no CampoBD attribute.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class MercadoriaMin
    {
        [CampoBD("CodigoMercadoria", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoMercadoria { get; set; }

        [CampoBD("NomeMercadoria", TipoCampo.String, "150", false, false, false, "")]
        public string NomeMercadoria { get; set; } = string.Empty;

        public bool IsMarcado { get; set; }
    }
}
