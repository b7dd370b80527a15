/*
 * Groups complements for a company with a display order, a maximum complement count, an extra
 * charge value tied to that maximum, and a delivery flag.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class TipoComplementoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoTipoComplemento { get; set; }
        public string NomeTipoComplemento { get; set; }
        public int QuantidadeMaximaComplementos { get; set; }
        public int OrdemExibicao { get; set; }
        public decimal AcrescimoAposQuantidadeMaximaComplementos { get; set; }
        public bool ComercializavelDelivery { get; set; }

        public List<ComplementoVellaVik> Complementos { get; set; }
    }
}
