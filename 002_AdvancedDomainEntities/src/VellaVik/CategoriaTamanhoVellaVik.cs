/*
 * A size option for a category: the size code, add-on price, an integer add-on flag and the
 * maximum number of add-ons.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class CategoriaTamanhoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int RegistroCategoria { get; set; }
        public string CodigoTamanho { get; set; }
        public decimal PrecoMercadoriaAdicional { get; set; }
        public int IsMercadoriaAdicional { get; set; }
        public int QuantidadeMaximaMercadoriasAdicionais { get; set; }
    }
}
