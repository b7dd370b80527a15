/*
 * Request data selecting an order, a type and a deletion flag, all as strings.
 */
namespace Advanced.Domain.Entities.Servidor
{
    public class RealizarImpressoesPedidosDesktopRequest
    {
		public string serial { get; set; }
		public string tipo { get; set; }
		public string codigoPedido { get; set; }
		public string isImpressaoExclusao { get; set; }
	}
}
