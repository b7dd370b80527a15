/*
 * Stock quantity of one product in one size, keyed by RegistroMercadoria plus RegistroTamanho;
 * Tipo and CFOP have no CampoBD attribute.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class MercadoriaEstoque
    {
        [CampoBD("RegistroMercadoria", TipoCampo.Int, "", true, false, false, "")]
        public int RegistroMercadoria { get; set; }

        [CampoBD("RegistroTamanho", TipoCampo.String, Parametros.QTD_CARACTERES_TAMANHO_MERCADORIA, true, false, false, "")]
        public string RegistroTamanho { get; set; } = string.Empty;

        [CampoBD("Estoque", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal Estoque { get; set; }

        public int Tipo { get; set; }
        public int CFOP { get; set; }
    }
}
