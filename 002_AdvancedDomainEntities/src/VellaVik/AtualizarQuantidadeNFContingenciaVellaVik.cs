/*
 * Reports the contingency invoice count for the company given by its CNPJ.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class AtualizarQuantidadeNFContingenciaVellaVik
    {
        public string cnpj { get; set; }
        public int quantidadeNFContingencia { get; set; }
    }
}
