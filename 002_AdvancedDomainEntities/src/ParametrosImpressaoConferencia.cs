/*
 * Gathers what a check printout needs: the order code and items, payments, user name, service fee,
 * discount and artist cover charge, plus flags for server-side, VellaVik or stock-exit printing
 * and the Saida for that exit.
 */
using System.Collections.Generic;

namespace Advanced.Domain.Entities
{
    public class ParametrosImpressaoConferencia
    {
        public string Tipo { get; set; } = string.Empty;
        public string Itens { get; set; } = string.Empty;
        public int Agrupamento { get; set; }

        public int CodigoPedido { get; set; }

        /// <summary>
        /// ListaItens and Pagamentos have no initializer, so they stay null unless they are set.
        /// </summary>
        public List<Entities.Vendas.Pedido.Item> ListaItens { get; set; }
        public List<Entities.Financeiro.FormaPagamento> Pagamentos { get; set; }

        public bool IsImpressaoServidor { get; set; }
        public string NomeUsuario { get; set; } = string.Empty;
        public decimal TaxaGarcom { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorCouvertArtistico { get; set; }
        public bool IsImpressaoVellaVik { get; set; }
        public bool IsImpressaoSaida { get; set; }
        public Entities.Estoque.Saida Saida { get; set; } = new Entities.Estoque.Saida();
    }
}
