/*
 * Pairs a finalized order's code with a reply to its review.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class ResponderAvaliacaoVellaVik
    {

        public int CodigoPedidoFinalizado { get; set; }
        public string? RespostaAvaliacao { get; set; }
    }
}
