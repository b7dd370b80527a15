/*
 * Holds an order header in the VellaVik shape: customer reference, status, payment method and
 * operator references, change value, delivery address, time and fee, a pickup flag held as an int,
 * and table data. The type has no behaviour. Its nullable Registro fields let an order carry no
 * customer, payment method or operator.
 */
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Utils;

namespace Advanced.Domain.Entities.VellaVik
{
    public class PedidoVellaVik
    {
        public int CodigoPedido { get; set; }
        public DateTime DataHoraPedido { get; set; }
        public int? RegistroCliente { get; set; }
        public StatusPedido Status { get; set; }
        public decimal ValorTroco { get; set; }
        public int? RegistroFormaPagamento { get; set; }
        public int? RegistroOperadora { get; set; }
        public string? HoraEntrega { get; set; }
        public int isRetiradaEstabelecimento { get; set; }
        public string? NomeEndereco { get; set; }
        public string? Bairro { get; set; }
        public string? Numero { get; set; }
        public string? Complemento { get; set; }
        public decimal TaxaEntrega { get; set; }
        public string? CPFCNPJCliente { get; set; }
        public int Mesa { get; set; }
        public string? ClienteMesa { get; set; }

        public ClienteVellaVik Cliente { get; set; }
    }
}
