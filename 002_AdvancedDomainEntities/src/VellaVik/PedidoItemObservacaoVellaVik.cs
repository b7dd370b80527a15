/*
 * An observation on an order item: its reference and name, plus the full observation object.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class PedidoItemObservacaoVellaVik
    {
        public int RegistroObservacao { get; set; }
        public String NomeObservacao { get; set; }
        public ObservacaoVellaVik Observacao { get; set; }
    }
}
