namespace Advanced.Domain.Entities.Enums.Vendas
{
    public enum TipoFinalizacao { Comanda, Delivery, Balcao, FinalizarConta, FinalizarPedido, PDV, Ticket }

    public enum TipoPedido { Comandas, Deliverys, PDV }
}

namespace Advanced.Domain.Entities.Enums.Financeiro
{
    public enum TipoSaida { Comanda, Delivery, PDV, Livre, Outros }
}
