/*
 * Adds per-category columns to the size type nested in Mercadoria: the owning category code, a
 * price and a flag for additional goods, and a maximum count of them. Each added property name
 * ends in BD, while its column name does not.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class CategoriaTamanho : Mercadoria.Tamanho
    {
        [CampoBD("RegistroCategoria", TipoCampo.Int, "", true, false, false, "")]
        public int RegistroCategoria { get; set; }
        
        [CampoBD("PrecoMercadoriaAdicional", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal PrecoMercadoriaAdicionalBD
        {
            get;
            set;
        }

        /// <summary>
        /// The attribute carries "1" as its last argument, while the bool starts false.
        /// </summary>
        [CampoBD("isMercadoriaAdicional", TipoCampo.Int, "", false, false, false, "1")]
        public bool isMercadoriaAdicionalBD
        {
            get;
            set;
        }

        [CampoBD("QuantidadeMaximaMercadoriasAdicionais", TipoCampo.Int, "", false, false, false, "")]
        public int QuantidadeMaximaMercadoriasAdicionaisBD { get; set; }
    }
}
