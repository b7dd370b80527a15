/*
 * A complement offered by a company: its code, name, price, complement type and an integer flag
 * that allows quantity changes.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class ComplementoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoComplemento { get; set; }
        public string NomeComplemento { get; set; }
        public decimal ValorComplemento { get; set; }
        public int RegistroTipoComplemento { get; set; }
        public int isAlterarQuantidade { get; set; }
    }
}
