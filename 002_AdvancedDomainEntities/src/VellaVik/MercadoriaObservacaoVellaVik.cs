/*
 * Links an observation to a product, with the size kept as a string reference.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class MercadoriaObservacaoVellaVik
    {
        public int RegistroEmpresa { get; set; }

        public int RegistroMercadoria { get; set; }

        public int RegistroObservacao { get; set; }

        public string RegistroMercadoriaTamanho { get; set; }
    }
}
