/*
 * Request data with item JSON and a discount value, both carried as strings.
 */
namespace Advanced.Domain.Entities.Servidor;

public class ImprimirTicketsDesktopRequest
{
	public string serial { get; set; }
	public string jsonItens { get; set; }
	public string valorDesconto { get; set; }

}
