/*
 * Ties a customer name and table to a company, user, date and authentication code, with Aceito
 * held as an int.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class VimComer
    {
        public int Codigo { get; set; }
        public int CodigoEmpresa { get; set; }
        public int CodigoAutenticacao { get; set; }
        public DateTime Data { get; set; }
        public string NomeCliente { get; set; }
        public int Mesa { get; set; }
        public string Usuario { get; set; }
        public int Aceito { get; set; }
    }
}
