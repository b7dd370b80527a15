namespace Advanced.Domain.Entities.VellaVik
{
    public enum StatusPedido { Confirmado, Aceito, PedidoOnilne_EmPreparo, PedidoOnline_Pronto, PedidoOnilne_SaiuEntrega, PedidoOnline_Finalizado, Concluido, PedidoOnline_RecusadoEmpresa, Cancelado }
}
