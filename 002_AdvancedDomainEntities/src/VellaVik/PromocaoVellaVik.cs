/*
 * Describes a promotion for a company: quantity, price, a list of day numbers, and the merchandise
 * and size pairs it covers.
 */
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Domain.Entities.VellaVik
{
    public class PromocaoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoPromocao { get; set; }
        public string Descricao { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }

        public IEnumerable<int> Dias { get; set; } = new List<int>();
        public IEnumerable<PromocaoMercadoriaVellaVik> Mercadorias { get; set; } = new List<PromocaoMercadoriaVellaVik>();
    }

    public class PromocaoMercadoriaVellaVik
    {
        public int RegistroMercadoria { get; }
        public string RegistroTamanho { get; }

        /// <summary>
        /// Copies the merchandise code and size from a PromocaoMercadoria into get-only properties.
        /// model.Mercadoria is dereferenced, so a null one throws.
        /// </summary>
        public PromocaoMercadoriaVellaVik(PromocaoMercadoria model)
        {
            RegistroMercadoria = model.Mercadoria.CodigoMercadoria;
            RegistroTamanho = model.RegistroTamanho;
        }
    }
}
