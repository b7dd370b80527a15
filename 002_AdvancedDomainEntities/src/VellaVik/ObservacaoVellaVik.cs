/*
 * A company's observation option, with its code, name and whether it is offered for delivery.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class ObservacaoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoObservacao { get; set; }
        public string NomeObservacao { get; set; }
        public bool ComercializavelDelivery { get; set; }
    }
}
