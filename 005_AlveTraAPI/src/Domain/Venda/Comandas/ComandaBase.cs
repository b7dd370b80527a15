/*
 * Minimal tab data. ComandaAberta treats a non-null DataHoraImpressaoConferencia as a blocked tab.
 */
namespace AlveTra.API.Domain.Venda.Comandas
{
    public class ComandaBase
    {
        public int CodigoComanda { get; set; }
        public string NomeCliente { get; set; } = string.Empty;
        public DateTime? DataHoraImpressaoConferencia { get; set; }
    }
}
