/*
 * An additional product on a tab item, built empty or from an Advanced Cadastros Mercadoria. The
 * constructor puts the product code into both RegistroItem and RegistroMercadoria. It takes the
 * size from TamanhoPadrao, which must be non-null.
 */
using Advanced.Domain.Entities.Cadastros;

namespace AlveTra.API.Domain.Venda.Comandas
{
    public class ComandaItemMercadoriaAdicional
    {
        public ComandaItemMercadoriaAdicional()
        {
        }

        public ComandaItemMercadoriaAdicional(int registroPedido, Mercadoria m)
        {
            RegistroComanda = registroPedido;
            RegistroItem = m.CodigoMercadoria;
            RegistroMercadoria = m.CodigoMercadoria;
            NomeMercadoria = m.NomeMercadoria;
            RegistroTamanho = m.TamanhoPadrao.CodigoTamanho;
        }

        public int RegistroComanda { get; set; }
        public int RegistroItem { get; set; }
        public int RegistroMercadoria { get; set; }

        public string NomeMercadoria { get; set; } = string.Empty;
        public string RegistroTamanho { get; set; } = string.Empty;
    }
}
