/*
 * A complement option whose unit value, quantity and Subtotal are stored as separate fields, so
 * nothing here recomputes Subtotal from value times quantity. The type's name is stored next to
 * its key.
 */
namespace AlveTra.API.Domain.Produto.Complemento
{
    public class Complemento
    {
        public int CodigoComplemento { get; set; }
        public string NomeComplemento { get; set; } = string.Empty;

        public decimal ValorComplemento { get; set; }
        public int RegistroTipoComplemento { get; set; }

        public string NomeTipoComplemento { get; set; } = string.Empty;

        public int isCobrado { get; set; }
        public int isAlterarQuantidade { get; set; }
        public int Quantidade { get; set; }
        public int isExcluido { get; set; }

        public decimal Subtotal { get; set; }
    }
}
