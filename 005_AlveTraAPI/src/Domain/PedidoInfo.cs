/*
 * Holds one order's totals and identity as plain settable properties: item value, promotional
 * value, discounts, rebates, surcharges, fees and artist cover, plus the order time and user kept
 * as strings.
 */
namespace AlveTra.API.Domain
{

    public class PedidoInfo
    {

        public int Codigo { get ; set ; }
        public decimal Abatimentos { get ; set ; }
        public decimal Acrescimos { get ; set ; }
        public decimal CouvertArtistico { get ; set ; }
        public decimal Descontos { get ; set ; }
        public decimal Taxas { get ; set ; }
        public decimal ValorItens { get ; set ; }
        public decimal ValorPromocional { get ; set ; }
        public string DataHoraPedido { get ; set ; }
        public string NomeUsuario { get ; set ; }
        public string RegistroUsuario { get ; set ; }
    }

}
