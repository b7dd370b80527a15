/*
 * A complement chosen for a tab item, built empty or from an Advanced Cadastros Complemento. The
 * constructor copies code, name, value and quantity, stores the bool isCobrado as 1 or 0, and
 * takes the tab key from registroPedido. It leaves RegistroItem and RegistroMercadoria at 0 for
 * the caller to set.
 */
using Advanced.Domain.Entities.Cadastros;

namespace AlveTra.API.Domain.Venda.Comandas
{
    public class ComandaItemComplemento
    {
        public ComandaItemComplemento()
        {
        }

        public ComandaItemComplemento(int registroPedido, Complemento c)
        {
            RegistroComanda = registroPedido;
            CodigoComplemento = c.CodigoComplemento;
            NomeComplemento = c.NomeComplemento;
            ValorComplemento = c.ValorComplemento;
            isCobrado = c.isCobrado ? 1 : 0;
            Quantidade = c.Quantidade;
        }

        public int RegistroComanda { get; set; }
        public int RegistroItem { get; set; }

        public int CodigoComplemento { get; set; }
        public string NomeComplemento { get; set; } = string.Empty;

        public decimal ValorComplemento { get; set; }

        public int isCobrado { get; set; }
        public int Quantidade { get; set; }
        public int RegistroMercadoria { get; set; }
    }
}
