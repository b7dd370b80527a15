namespace Advanced.Domain.Entities.Enums.Vendas
{
    /// <summary>
    /// Members take implicit values from 0 in listed order, so inserting one shifts every later
    /// value.
    /// </summary>
    public enum TipoFinalizacao { Comanda, Delivery, Balcao, FinalizarConta, FinalizarPedido, PDV, Ticket }

    public enum TipoPedido { PDV, Comandas, Deliverys }
}

namespace Advanced.Domain.Entities.Enums.Financeiro
{
    public enum TipoSaida { Livre = 0, Comanda = 1, Delivery = 2, Outros = 3, PDV = 4 } // values the SQL reads: saídas of sales are > 0, 1 comandas, 2 deliverys, 3 tickets, 4 PDV
}
