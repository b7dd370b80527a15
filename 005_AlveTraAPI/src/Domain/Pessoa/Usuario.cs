/*
 * A user account with a password string and a last-access time that stays DateTime.MinValue until
 * it is set. It also has a set of int flags named after areas such as delivery, comandas,
 * conference printing, tickets and the dashboard, and the key of the printer used for tickets.
 */
namespace AlveTra.API.Domain.Pessoa
{
    public class Usuario
    {
        public int CodigoUsuario { get; set; }
        public string NomeUsuario { get; set; } = string.Empty;
        public string SenhaUsuario { get; set; } = string.Empty;
        public int isExcluido { get; set; }
        public DateTime DataHoraUltimoAcesso { get; set; } = DateTime.MinValue;
        public int isDelivery { get; set; }
        public int isComanda { get; set; }
        public int isImprimirConferencia { get; set; }
        public int isSolicitacao { get; set; }
        public int isPedidosBalcao { get; set; }
        public int isDashboard { get; set; }
        public int isTickets { get; set; }
        public int isVisualizarTotalConta { get; set; }

        public int isDeliverysVellaVik { get; set; }

        public int RegistroImpressoraTicket { get; set; }
    }
}
