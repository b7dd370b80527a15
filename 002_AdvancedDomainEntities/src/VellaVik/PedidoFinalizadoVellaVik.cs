/*
 * A finished order with its rating, rating text, rating time and reply, plus the customer.
 * DataHoraAvaliacao is nullable.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class PedidoFinalizadoVellaVik
    {
        public int CodigoPedidoFinalizado { get; set; }
        public int RegistroPedido { get; set; }
        public int Avaliacao { get; set; }
        public String DescricaoAvaliacao { get; set; }
        public DateTime? DataHoraAvaliacao { get; set; }
        public string RespostaAvaliacao { get; set; }
        public ClienteVellaVik Cliente { get; set; }
    }
}
