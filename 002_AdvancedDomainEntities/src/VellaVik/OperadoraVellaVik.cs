/*
 * A company's card operator, with its code and name.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class OperadoraVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoOperadora { get; set; }
        public string NomeOperadora { get; set; }
    }
}
