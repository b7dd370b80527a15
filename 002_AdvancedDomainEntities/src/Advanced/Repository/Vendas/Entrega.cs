/*
 * Holds the data for one delivery as plain settable properties with no behavior: codes,
 * description, fee, date and time, courier name, value and district.
 */
namespace Advanced.Repository.Vendas
{
    public class Entrega
    {
        public int CodigoDelivery { get; set; }

        public int CodigoEntregador { get; set; }

        public string Descricao { get; set; }

        public decimal TaxaEntrega { get; set; }

        public DateTime DataHoraDelivery { get; set; }

        public string NomeEntregador { get; set; }

        public decimal ValorDelivery { get; set; }

        public string Bairro { get; set; }

        public int CodigoOnline { get; set; }

    }
}
