namespace Advanced.Domain.Entities.VellaVik
{
    /// <summary>
    /// Values follow declaration order, so keep the existing order when adding members.
    /// </summary>
    public enum StatusPedido { Confirmado, Aceito, PedidoOnline_RecusadoEmpresa, PedidoOnilne_EmPreparo, PedidoOnline_Pronto, PedidoOnilne_SaiuEntrega, PedidoOnline_Finalizado, Concluido, Cancelado }
}
