/*
 * An item on a tab, built empty or from an Advanced Pedido.Item, together with its chosen
 * complements, additional products and observations. The item constructor copies product, size,
 * quantity, price, surcharge, user and notes. It maps each nested list through the matching
 * ComandaItem* constructor, using the same tab key. Equals compares the scalar fields and list
 * sizes, then compares each non-empty list in sorted order using comparers from Advanced.Servidor.
 * As a result, items with the same choices in a different order compare equal.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Vendas;
using static Advanced.Domain.Entities.Utils.Formatacao;

namespace AlveTra.API.Domain.Venda.Comandas
{
    /// <summary>
    /// Through IEquatable, EqualityComparer&lt;ComandaItem&gt;.Default calls the typed Equals
    /// below, so List.Contains and IndexOf use this comparison.
    /// </summary>
    public class ComandaItem : IEquatable<ComandaItem>
    {
        public ComandaItem()
        {
        }

        /// <summary>
        /// Leaves CodigoItem at 0, and leaves the exclusion user, time and name at their defaults.
        /// </summary>
        public ComandaItem(int comanda, Pedido.Item item)
        {
            // Rejects zero or negative keys before anything is copied; for example, comanda = 0
            // throws an ArgumentException naming the comanda parameter.
            if (comanda <= 0) throw new ArgumentException("Registro da comanda inválido", nameof(comanda));

            RegistroComanda = comanda;
            RegistroMercadoria = item.Mercadoria.CodigoMercadoria;
            NomeMercadoria = item.Mercadoria.NomeMercadoria;
            // The size key comes from the product's TamanhoPadrao, which must be non-null here.
            RegistroTamanho = item.Mercadoria.TamanhoPadrao.CodigoTamanho;
            Quantidade = item.Quantidade;
            Preco = item.Preco;
            Acrescimo = item.Acrescimo;
            // The item time is stored as text from FormatarDateTimeStr, the same formatter Comanda
            // uses for its time.
            DataHoraItem = FormatarDateTimeStr(item.DataHoraItem);

            RegistroUsuario = item.Usuario.CodigoUsuario;
            NomeUsuario = item.Usuario.NomeUsuario;

            NomeCliente = item.NomeCliente;
            Observacao = item.Observacao;

            // Items built from a Pedido get a null IsMaisUm and Uuid, so null marks them as unset.
            IsMaisUm = null;
            Uuid = null;
            
            // Each list is replaced only when its source has entries, otherwise the empty-array
            // default stays. Select is lazy, so new ComandaItem* objects are created each time a
            // list is enumerated, and the source list is read at that moment.
            if (item.Complementos.Count > 0)
            {
                ListaComplementos = item.Complementos.Select(c => new ComandaItemComplemento(comanda, c));
            }

            if (item.Mercadorias.Count > 0)
            {
                ListaMercadoriasAdicionais = item.Mercadorias.Select(m => new ComandaItemMercadoriaAdicional(comanda, m));
            }

            if (item.Observacoes.Count > 0)
            {
                ListaObservacoes = item.Observacoes.Select(o => new ComandaItemObservacao(comanda, o));
            }            
        }

        /// <summary>
        /// Chave da comanda ( alguns itens podem pertencer ao pedido, e outros a um delivery )
        /// </summary>
        public int RegistroComanda { get; set; }

        /// <summary>
        /// Chave do item na comanda
        /// </summary>
        public int CodigoItem { get; set; }

        /// <summary>
        /// Chave da mercadoria
        /// </summary>
        public int RegistroMercadoria { get; set; }
        public string NomeMercadoria { get; set; } = string.Empty;
        
        /// <summary>
        /// Chave do tamanho
        /// </summary>
        public string RegistroTamanho { get; set; } = string.Empty;
        
        /// <summary>
        /// Quantidade do item
        /// </summary>
        public decimal Quantidade { get; set; }

        /// <summary>
        /// Preço de venda
        /// </summary>
        public decimal Preco { get; set; }

        /// <summary>
        /// Acrésimo do item
        /// </summary>
        public decimal Acrescimo { get; set; }

        /// <summary>
        /// Data e hora do item
        /// </summary>
        public string DataHoraItem { get; set; } = string.Empty;

        #region Dados do funcionário
        public int RegistroUsuario { get; set; } = 0;
        /// <summary>
        /// Neither constructor sets the exclusion user, time or name, so they stay 0 or empty until
        /// a caller fills them.
        /// </summary>
        public int RegistroUsuarioExclusao { get; set; } = 0;
        public string NomeUsuario { get; set; } = string.Empty;

        public string DataHoraExclusao { get; set; } = string.Empty;
        public string NomeUsuarioExclusao { get; set; } = string.Empty;
        #endregion

        public string NomeCliente { get; set; } = string.Empty;

        public string Observacao { get; set; } = string.Empty;

        public int? IsMaisUm { get; set; }

        public string? Uuid { get; set; }

        #region Listas para armazenar os dados do item

        /// <summary>
        /// Defaults to an empty array, which lets Equals call Count and Any on it without a null
        /// check.
        /// </summary>
        public IEnumerable<ComandaItemObservacao> ListaObservacoes { get; set; } = Array.Empty<ComandaItemObservacao>();

        /// <summary>
        /// Lista com os complementos escolhidos pelo cliente.
        /// </summary>
        public IEnumerable<ComandaItemComplemento> ListaComplementos { get; set; } = Array.Empty<ComandaItemComplemento>();

        /// <summary>
        /// Lista com as mercadorias adicionais selecionadas.
        /// </summary>
        public IEnumerable<ComandaItemMercadoriaAdicional> ListaMercadoriasAdicionais { get; set; } = Array.Empty<ComandaItemMercadoriaAdicional>();
        #endregion

        /// <summary>
        /// Two items are equal when these all match: tab, product, size, quantity, price, customer,
        /// user, note and surcharge; the three list sizes; and each non-empty list element by
        /// element after sorting. CodigoItem, NomeMercadoria, DataHoraItem and the exclusion fields
        /// are not compared, so the same product added at two different times compares equal.
        /// </summary>
        public bool Equals(ComandaItem other)
        {
            // Null is never equal to an item.
            if (other is null) return false;

            
            //comparando o registro da comanda, o registro da mercadoria, quantidades, precos, status da observacao e do cliente
            bool basicEquals = RegistroComanda.Equals(other.RegistroComanda) &&
                RegistroMercadoria.Equals(other.RegistroMercadoria) &&
                RegistroTamanho == other.RegistroTamanho &&
                Quantidade.Equals(other.Quantidade) &&
                Preco.Equals(other.Preco) &&
                NomeCliente == other.NomeCliente &&
                RegistroUsuario.Equals(other.RegistroUsuario) &&
                Observacao == other.Observacao &&
                Acrescimo.Equals(other.Acrescimo) &&
                ListaComplementos.Count() == other.ListaComplementos.Count() &&
                ListaMercadoriasAdicionais.Count() == other.ListaMercadoriasAdicionais.Count() &&
                ListaObservacoes.Count() == other.ListaObservacoes.Count();

            // Each flag stays false when a list is empty on either side. basicEquals has already
            // required equal counts, so if one side is empty, both are.
            bool complementosEqual = false;
            bool adicionaisEqual = false;
            bool observacoesEqual = false;

            /* Tratamento se algum item não tiver complementos, adicionais ou observações */
            if (ListaComplementos.Any() && other.ListaComplementos.Any())
            {
                // Sorting both sides by CodigoComplemento makes order irrelevant: codes [5, 2] and
                // [2, 5] are both compared as [2, 5]. The pairwise check uses the criteria in
                // ComandaItemComplementoComparer.
                complementosEqual = ListaComplementos.OrderBy(x => x.CodigoComplemento).SequenceEqual(other.ListaComplementos.OrderBy(x => x.CodigoComplemento), new Advanced.Servidor.Domain.Comparers.Venda.Comandas.ComandaItemComplementoComparer());
            }

            if (ListaMercadoriasAdicionais.Any() && other.ListaMercadoriasAdicionais.Any())
            {
                // Additional products are sorted by RegistroMercadoria on both sides before the
                // pairwise ComandaItemAdicionalComparer check.
                adicionaisEqual = ListaMercadoriasAdicionais.OrderBy(x => x.RegistroMercadoria).SequenceEqual(other.ListaMercadoriasAdicionais.OrderBy(x => x.RegistroMercadoria), new Advanced.Servidor.Domain.Comparers.Venda.Comandas.ComandaItemAdicionalComparer());
            }

            if (ListaObservacoes.Any() && other.ListaObservacoes.Any())
            {
                // Observations are sorted by CodigoObservacao on both sides, then compared with
                // ComandaItemObservacaoComparer.
                observacoesEqual = ListaObservacoes.OrderBy(x => x.CodigoObservacao).SequenceEqual(other.ListaObservacoes.OrderBy(x => x.CodigoObservacao), new Advanced.Servidor.Domain.Comparers.Venda.Comandas.ComandaItemObservacaoComparer());
            }

            // An empty list passes because its flag is skipped. For example, if this item has no
            // complements and the counts match, then (false || true) holds. Two items with no
            // lists and equal scalar fields therefore return true.
            return basicEquals && (complementosEqual || !ListaComplementos.Any()) && (adicionaisEqual || !ListaMercadoriasAdicionais.Any()) && (observacoesEqual || !ListaObservacoes.Any());
        }
    }
}
