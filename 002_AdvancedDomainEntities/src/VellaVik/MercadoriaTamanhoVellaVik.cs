/*
 * A size variant of a product: the size code, index, price, add-on price and limit, an integer
 * add-on flag, and bool flags for delivery sale and menu display.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class MercadoriaTamanhoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int RegistroMercadoria { get; set; }
        public String CodigoTamanho { get; set; }
        public int Indice { get; set; }
        public decimal PrecoMercadoriaAdicional { get; set; }
        public int isMercadoriaAdicional { get; set; }
        public int QuantidadeMaximaMercadoriasAdicionais { get; set; }
        public decimal Preco { get; set; }
        public bool ComercializavelDelivery { get; set; }

        public bool ExibirCardapio { get; set; }
    }
}
