/*
 * Decide when two parts of a comanda item count as the same. A complement matches by code and
 * quantity, an addition by merchandise and an observation by code. Two nulls compare equal, and a
 * null against a present item does not.
 */
using AlveTra.API.Domain.Venda.Comandas;

namespace Advanced.Servidor.Domain.Comparers.Venda.Comandas
{
    public class ComandaItemComplementoComparer : IEqualityComparer<ComandaItemComplemento>
    {
        /// <summary>
        /// The same complement with a different quantity is a different entry; for example, code 5
        /// with quantity 1 does not equal code 5 with quantity 2.
        /// </summary>
        public bool Equals(ComandaItemComplemento x, ComandaItemComplemento y) =>
            x?.CodigoComplemento == y?.CodigoComplemento && x?.Quantidade == y?.Quantidade;

        /// <summary>
        /// Hashes the same two fields Equals compares, so equal items always hash alike.
        /// </summary>
        public int GetHashCode(ComandaItemComplemento obj) => HashCode.Combine(obj.CodigoComplemento, obj.Quantidade);
    }

    public class ComandaItemAdicionalComparer : IEqualityComparer<ComandaItemMercadoriaAdicional>
    {
        public bool Equals(ComandaItemMercadoriaAdicional x, ComandaItemMercadoriaAdicional y) => x?.RegistroMercadoria == y?.RegistroMercadoria;

        public int GetHashCode(ComandaItemMercadoriaAdicional obj) => obj.RegistroMercadoria.GetHashCode();
    }

    public class ComandaItemObservacaoComparer : IEqualityComparer<ComandaItemObservacao>
    {
        public bool Equals(ComandaItemObservacao x, ComandaItemObservacao y) => x?.CodigoObservacao == y?.CodigoObservacao;

        public int GetHashCode(ComandaItemObservacao obj) => obj.CodigoObservacao.GetHashCode();
    }
}
