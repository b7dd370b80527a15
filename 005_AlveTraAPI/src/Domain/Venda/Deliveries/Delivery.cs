/*
 * Describes a delivery order as flat records: the order header, its items, and the complements,
 * observations and additional merchandise of each item. Child records carry RegistroDelivery and,
 * below the item level, RegistroItem, and DeliveryItem also holds its children directly in three
 * collections. Every string property starts as an empty string and every collection starts as an
 * empty array, so a new instance has no null text or lists until something assigns one.
 */
namespace AlveTra.API.Domain.Venda.Deliveries
{
     public class Delivery
    {
        public int CodigoDelivery { get; set; }
        public int RegistroUsuario { get; set; }
        public int RegistroEntidade { get; set; }
        public decimal QuantidadeItens { get; set; }
        public decimal Subtotal { get; set; }
        public decimal ValorTroco { get; set; }
        public decimal Desconto { get; set; }
        public decimal TaxaEntregaDelivery { get; set; }
        public int RegistroFormaPagamento { get; set; }
        public int RegistroOperadora { get; set; }
        public int RegistroCidade { get; set; }
        public int isPago { get; set; }
        public int isRetiradaEstabelecimento { get; set; }


        /// <summary>
        /// Date and time are kept as text, not DateTime, so formatting and parsing are left to
        /// whoever fills or reads these values.
        /// </summary>
        public string DataHoraDelivery { get; set; } = string.Empty;
        public string NomeUsuario { get; set; } = string.Empty;
        public string NomeEntidade { get; set; } = string.Empty;
        public string HoraEntrega { get; set; } = string.Empty;
        public string NomeEndereco { get; set; } = string.Empty;
        public string Bairro { get; set; } = string.Empty;
        public string Numero { get; set; } = string.Empty;
        public string Complemento { get; set; } = string.Empty;

    }

    /// <summary>
    /// One item line of a delivery, with price, quantity, surcharge and subtotal as separate
    /// values. Nothing here computes one of them from the others.
    /// </summary>
    public class DeliveryItem
    {
        public int RegistroDelivery { get; set; }
        public int CodigoItem { get; set; }
        public int RegistroMercadoria { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }
        public decimal Acrescimo { get; set; }
        public int RegistroUsuario { get; set; }
        public int RegistroUsuarioExclusao { get; set; }
        public decimal Subtotal { get; set; }

        public string NomeMercadoria { get; set; } = string.Empty;
        /// <summary>
        /// Size is a string code, and MercadoriaQuery uses the empty string for the no-size stock
        /// row.
        /// </summary>
        public string RegistroTamanho { get; set; } = string.Empty;
        public string DataHoraItem { get; set; } = string.Empty;
        public string NomeUsuario { get; set; } = string.Empty;
        public string DataHoraExclusao { get; set; } = string.Empty;
        public string NomeUsuarioExclusao { get; set; } = string.Empty;
        public string Observacao { get; set; } = string.Empty;

        //Auxiliares dos itens
        public IEnumerable<DeliveryItemObservacao> ListaObservacoes { get; set; } = Array.Empty<DeliveryItemObservacao>();
        /// <summary>
        /// These default to empty arrays, so loops over them need no null check unless something
        /// assigns null.
        /// </summary>
        public IEnumerable<DeliveryItemComplemento> ListaComplementos { get; set; } = Array.Empty<DeliveryItemComplemento>();
        public IEnumerable<DeliveryItemMercadoriaAdicional> ListaMercadoriasAdicionais { get; set; } = Array.Empty<DeliveryItemMercadoriaAdicional>();
    }

    /// <summary>
    /// A complement attached to one item, found by the pair RegistroDelivery and RegistroItem. Its
    /// Quantidade is a whole number, unlike the decimal item quantity.
    /// </summary>
    public class DeliveryItemComplemento
    {
        public int RegistroDelivery { get; set; }
        public int RegistroItem { get; set; }
        public int CodigoComplemento { get; set; }       
        public decimal ValorComplemento { get; set; }
        public int isCobrado { get; set; }
        public int Quantidade { get; set; }
        public int RegistroMercadoria { get; set; }
        public string NomeComplemento { get; set; } = string.Empty;

    }

    /// <summary>
    /// Another merchandise added to an item, identified by merchandise code and size text.
    /// </summary>
    public class DeliveryItemMercadoriaAdicional
    {
        public int RegistroDelivery { get; set; }
        public int RegistroItem { get; set; }
        public int RegistroMercadoria { get; set; }
        public string NomeMercadoria { get; set; } = string.Empty;
        public string RegistroTamanho { get; set; } = string.Empty;
    }

    /// <summary>
    /// An observation attached to an item, keyed like the other item children by delivery and item
    /// numbers.
    /// </summary>
    public class DeliveryItemObservacao
    {
        public int RegistroDelivery { get; set; }
        public int RegistroItem { get; set; }
        public int CodigoObservacao { get; set; }
        public int RegistroMercadoria { get; set; }
        public string NomeObservacao { get; set; } = string.Empty;
    }
}
