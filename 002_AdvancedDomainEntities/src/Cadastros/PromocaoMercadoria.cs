/*
 * Links a promotion, a product and a size; all three columns carry true in the first flag, as the
 * code columns of the other records do.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class PromocaoMercadoria
    {
        [CampoBD("RegistroPromocao", TipoCampo.Int, "", true, false, false, "")]
        public Promocao Promocao { get; set; } = new();

        [CampoBD("RegistroMercadoria", TipoCampo.Int, "", true, false, false, "")]
        public MercadoriaMin Mercadoria { get; set; } = new();

        [CampoBD("RegistroTamanho", TipoCampo.String, Parametros.QTD_CARACTERES_TAMANHO_MERCADORIA, true, false, false, "")]
        public string RegistroTamanho { get; set; } = string.Empty;
    }
}
