/*
 * A Mercadoria.Tamanho tied to a product through RegistroMercadoria; CodigoMercadoria reads and
 * writes that same value.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class MercadoriaTamanho : Mercadoria.Tamanho
    {
        [CampoBD("RegistroMercadoria", TipoCampo.Int, "", true, false, false, "")]
        public int RegistroMercadoria { get; set; }

        public int CodigoMercadoria { get => RegistroMercadoria; set => RegistroMercadoria = value; }
        public string NomeMercadoria { get; set; } = string.Empty;

        /// <summary>
        /// Name "X" with size "G" shows as "X (G)"; an empty size shows only the name.
        /// </summary>
        public override string ToString() => string.IsNullOrEmpty(CodigoTamanho) ? NomeMercadoria : $"{NomeMercadoria} ({CodigoTamanho})";
    }
}
