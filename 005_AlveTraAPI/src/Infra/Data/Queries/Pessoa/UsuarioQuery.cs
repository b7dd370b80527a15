/*
 * Holds SQL for users: reading them with their mobile menu permissions, changing the password,
 * setting the default cash register and its history row, and recording the mobile app version on
 * access. Each permission flag is a correlated subquery against permissoesmenu for module 'Mobile'
 * and one menu name, aliased to a column such as isComanda or isDelivery.
 */
namespace AlveTra.API.Infra.Data.Queries.Pessoa
{
    public static class UsuarioQuery
    {
        /// <summary>
        /// Each flag subquery yields the user's isVisualizar for that menu, or NULL when the user
        /// has no entry. There is no DataHoraExclusao filter; the column is returned so callers can
        /// tell deleted users apart.
        /// </summary>
        public const string LISTAR = @"SELECT u.CodigoUsuario, u.NomeUsuario, u.SenhaUsuario, u.DataHoraExclusao, u.RegistroImpressoraTicket, u.DataHoraUltimoAcesso,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Comandas') isComanda,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys') isDelivery,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Impressão de Conferência') isImprimirConferencia,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Pedidos no Balcão') isPedidosBalcao,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Dashboard') isDashboard,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Tickets') isTickets,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Visualizar Total da Conta') isVisualizarTotalConta,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys VellaVik') isDeliverysVellaVik
                    FROM Usuarios AS u";

        /// <summary>
        /// Same columns and flag subqueries as LISTAR, filtered by NomeUsuario, so adding or
        /// renaming a permission means editing both strings alike.
        /// </summary>
        public const string OBTER = @"SELECT u.CodigoUsuario, u.NomeUsuario, u.SenhaUsuario, u.DataHoraExclusao, u.RegistroImpressoraTicket, u.DataHoraUltimoAcesso,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Comandas') isComanda,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys') isDelivery,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Impressão de Conferência') isImprimirConferencia,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Pedidos no Balcão') isPedidosBalcao,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Dashboard') isDashboard,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Tickets') isTickets,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Visualizar Total da Conta') isVisualizarTotalConta,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys VellaVik') isDeliverysVellaVik
                    FROM Usuarios AS u 
                    WHERE u.NomeUsuario = @nomeUsuario";

        public const string ATUALIZAR_SENHA = @"UPDATE Usuarios SET SenhaUsuario = @senha WHERE CodigoUsuario = @codigoUsuario";


        /// <summary>
        /// Points the user at one specific CaixasHistorico row.
        /// </summary>
        public const string ATUALIZAR_CAIXA_HISTORICO = @"UPDATE Usuarios SET RegistroCaixaHistoricoPadrao = @historico WHERE CodigoUsuario = @registroUsuario";

        /// <summary>
        /// Switching register also resets RegistroCaixaHistoricoPadrao to 0, so the user has no
        /// history row until ATUALIZAR_CAIXA_HISTORICO sets one again.
        /// </summary>
        public const string ATUALIZAR_CAIXA_ATUAL = @"UPDATE Usuarios SET RegistroCaixaPadrao = @registroCaixa, RegistroCaixaHistoricoPadrao = 0 WHERE CodigoUsuario = @registroUsuario";

        /// <summary>
        /// Same text as CaixaQuery.OBTER_NOME. The join joins the given user to every register, and
        /// the WHERE keeps the register whose CodigoCaixa equals that user's RegistroCaixaPadrao;
        /// an unknown user leaves the joined columns NULL, so no row returns.
        /// </summary>
        public const string OBTER_CAIXA_ATUAL = @"SELECT NomeCaixa FROM Caixas LEFT JOIN Usuarios ON Usuarios.CodigoUsuario = @registroUsuario WHERE CodigoCaixa = RegistroCaixaPadrao";

        /// <summary>
        /// Same text as CaixaQuery.OBTER_CODIGO_HISTORICO: the open history row, with
        /// DataHoraFechamento NULL, of the user's default register.
        /// </summary>
        public const string OBTER_CAIXA_HISTORICO = @"SELECT CodigoCaixaHistorico FROM CaixasHistorico 
                WHERE RegistroCaixa=(SELECT RegistroCaixaPadrao FROM Usuarios WHERE CodigoUsuario= @codigoUsuario) AND DataHoraFechamento IS NULL";

        /// <summary>
        /// Stamps the access time from the database clock via now(), not from the caller's clock.
        /// </summary>
        public const string ATUALIZAR_ULTIMA_VERSAO = @"UPDATE Usuarios SET DataHoraUltimoAcessoMobile = now(),VersaoMobile = @versao WHERE CodigoUsuario = @codigoUsuario";
    }
}
