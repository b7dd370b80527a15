using System.Windows.Media.Imaging;
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Model
{
    /// <summary>
    /// Mercadoria exibida com a sua imagem na aba Tickets do Frente de Caixa (lvwMercadoriasTicket).
    /// </summary>
    public class MercadoriaImagem
    {
        public int CodigoMercadoria { get; set; }
        public decimal Preco { get; set; }
        public string NomeMercadoria { get; set; } = string.Empty;
        public Mercadoria.Tamanho TamanhoPadrao { get; set; } = new();
        public Categoria Categoria { get; set; } = new();
        public string ImagemMercadoria { get; set; } = string.Empty;
        /// <summary>
        /// Null until an image is loaded, unlike the other references, which start as empty
        /// instances.
        /// </summary>
        public BitmapImage Imagem { get; set; }
    }
}
