/*
 * Groups everything needed to finish an order into one object: the order, its items and payments,
 * the discount, the change, NFC-e choices and flags. None of its properties has a CampoBD
 * attribute.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Vendas;
using Advanced.Domain.Entities.Enums.Vendas;

namespace Advanced.Domain.Entities.Constants
{
    public class FinalizacaoPedido
    {
        /// <summary>
        /// Pedido and EntidadeNFCe have no initializer, so they are null until assigned. The lists,
        /// by contrast, start empty.
        /// </summary>
        public Pedido Pedido { get; set; }
        public TipoPedido TipoPedido { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorTroco { get; set; }
        public string NomeTabela { get; set; } = string.Empty;
        public int RegistroCaixaHistoricoPadrao { get; set; }
        public string Texto { get; set; } = string.Empty;
        public List<Pedido.Item> Itens { get; set; } = [];
        public List<FormaPagamento> FormasPagamento { get; set; } = [];
        public int RegistroEntidadeConvenioPDV { get; set; }
        public bool IsEmitirNFCe { get; set; }
        /// <summary>
        /// IsFinalizarLoadingNFCe and IsExcluirItensPedido start true, and the other bools start
        /// false.
        /// </summary>
        public bool IsFinalizarLoadingNFCe { get; set; } = true;
        public Entidade EntidadeNFCe { get; set; }
        public bool IsImprimirDanfeNFCe { get; set; }
        public bool IsExcluirItensPedido { get; set; } = true;
        public bool IsChamouDoMobile { get; set; } = false;
    }
}
