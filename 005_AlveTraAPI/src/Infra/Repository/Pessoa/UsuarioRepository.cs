/*
 * Reads and updates user rows in Usuarios with Dapper on an injected DbSession, including each
 * user's Mobile menu permissions, default cash register and last mobile access. Passwords go
 * through Criptografia: they are encrypted before being written and decrypted on every read, so
 * callers receive decrypted values. Each method wraps its work in a using block on the session, so
 * Dispose runs on it when the method returns.
 */
using AlveTra.API.Infra.Data;
using Dapper;
using Advanced.Functions;
using AlveTra.API.Domain.Pessoa;
using AlveTra.API.Domain.Financeiro.Pagamento;
using System.Data;

namespace AlveTra.API.Infra.Repository.Pessoa
{
    public class UsuarioRepository : IUsuarioRepository
    {
        #region _

        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public UsuarioRepository(DbSession session
          , ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }

        #endregion
        #region Metodos Publicos

        public async Task<IEnumerable<Usuario>> ListarAsync()
        {
            using (_session)
            {
                // Each flag column is a correlated subquery on permissoesmenu for module 'Mobile'
                // and one menu name; a user with no row for that menu gets NULL in that column.
                IEnumerable<Usuario> consulta = await _session.Connection.QueryAsync<Usuario>(@"SELECT u.CodigoUsuario, u.NomeUsuario, u.SenhaUsuario, u.DataHoraExclusao, u.RegistroImpressoraTicket, u.DataHoraUltimoAcesso,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Comandas') isComanda,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys') isDelivery,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Impressão de Conferência') isImprimirConferencia,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Pedidos no Balcão') isPedidosBalcao,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Dashboard') isDashboard,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Tickets') isTickets,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Visualizar Total da Conta') isVisualizarTotalConta,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys VellaVik') isDeliverysVellaVik
                    FROM Usuarios AS u");

                // The Select is lazy, so decryption happens when the caller enumerates the result,
                // and it changes SenhaUsuario on the mapped objects themselves.
                return consulta.Select(u => { u.SenhaUsuario = new Criptografia().Descriptografar(u.SenhaUsuario); return u; });
            }
        }

        public async Task<bool> AlterarSenha(int codigoUsuario, string senhaUsuario)
        {
            using (_session)
            {
                // The plain password is encrypted here, so the column holds only the Criptografia
                // output.
                var parameters = new { codigoUsuario, senha = new Criptografia().Encriptografar(senhaUsuario) };

                int totRegistrosAfetados = await _session.Connection.ExecuteAsync("UPDATE Usuarios SET SenhaUsuario = @senha WHERE CodigoUsuario = @codigoUsuario", parameters);

                // False when no user has this code.
                return totRegistrosAfetados > 0;
            }
        }

        public async Task<int> RecuperarRegistroCaixaHistoricoPorUsuarioAsync(int codigoUsuario)
        {
            using (_session)
            {
                // Looks for an open history (DataHoraFechamento IS NULL) of the user's default
                // cash register, RegistroCaixaPadrao.
                var query = @"SELECT CodigoCaixaHistorico FROM CaixasHistorico 
                WHERE RegistroCaixa=(SELECT RegistroCaixaPadrao FROM Usuarios WHERE CodigoUsuario= @codigoUsuario) AND DataHoraFechamento IS NULL";

                // No open history or an unknown user gives 0; with several open rows, the first
                // one the database returns is used.
                int consulta = await _session.Connection.QueryFirstOrDefaultAsync<int>(query, new { codigoUsuario });

                return consulta;
            }
        }

        public async Task<bool> AtualizarRegistroCaixaHistoricoAsync(int registroUsuario, int historico)
        {
            using (_session)
            {
                // Stores the history code chosen by the caller as the user's default; the result
                // is true when any row was affected.
                var sql = @"UPDATE Usuarios SET RegistroCaixaHistoricoPadrao = @historico WHERE CodigoUsuario = @registroUsuario";

                int atualizacao = await _session.Connection.ExecuteAsync(sql, new { registroUsuario, historico });

                return atualizacao > 0;
            }
        }

        public async Task<string> RecuperarCaixaPadraoAsync(int registroUsuario)
        {
            using (_session)
            {
                // The join condition only restricts Usuarios, and the WHERE then keeps the cash
                // register matching that user's RegistroCaixaPadrao. The result is its NomeCaixa,
                // or null when none matches.
                var sql = "SELECT NomeCaixa FROM Caixas LEFT JOIN Usuarios ON Usuarios.CodigoUsuario = @registroUsuario WHERE CodigoCaixa = RegistroCaixaPadrao";

                var consulta = await _session.Connection.QueryFirstOrDefaultAsync<string>(sql, new { registroUsuario });

                return consulta;
            }
        }

        public async Task<bool> AlterarRegistroCaixaPadraoAsync(int registroUsuario, int registroCaixa)
        {
            using (_session)
            {
                // Switching the default register also resets RegistroCaixaHistoricoPadrao to 0, so
                // the stored history no longer refers to the previous register.
                var sql = @"UPDATE Usuarios SET RegistroCaixaPadrao = @registroCaixa, RegistroCaixaHistoricoPadrao = 0 WHERE CodigoUsuario = @registroUsuario";
                var atualizacao = await _session.Connection.ExecuteAsync(sql, new { registroUsuario, registroCaixa });

                return atualizacao > 0;
            }
        }

        public async Task<Usuario> RecuperarPorNomeAsync(string nomeUsuario)
        {
            using (_session)
            {
                // Uses the same columns and permission flags as ListarAsync, narrowed to one
                // NomeUsuario; with duplicates, the first returned row wins.
                var consulta = await _session.Connection.QueryFirstOrDefaultAsync<Usuario>(@"SELECT u.CodigoUsuario, u.NomeUsuario, u.SenhaUsuario, u.DataHoraExclusao, u.RegistroImpressoraTicket, u.DataHoraUltimoAcesso,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Comandas') isComanda,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys') isDelivery,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Impressão de Conferência') isImprimirConferencia,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Pedidos no Balcão') isPedidosBalcao,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Dashboard') isDashboard,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Tickets') isTickets,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Visualizar Total da Conta') isVisualizarTotalConta,
                    (SELECT isVisualizar FROM permissoesmenu WHERE RegistroUsuario = CodigoUsuario AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys VellaVik') isDeliverysVellaVik
                    FROM Usuarios AS u 
                    WHERE u.NomeUsuario = @nomeUsuario",new { nomeUsuario });

                // A missing user returns null without touching Criptografia; a found user has the
                // password decrypted in place.
                if(consulta != null)
                {
                    consulta.SenhaUsuario = new Criptografia().Descriptografar(consulta.SenhaUsuario);
                    return consulta;
                }

                return null;
            }
        }

        public async Task<bool> GravarUltimoAcessoVersaoMobileAsync(int codigoUsuario, string versaoMobile)
        {
            using (_session)
            {
                var parameters = new { codigoUsuario, versao = versaoMobile };

                // now() takes the database server's clock for the access time, and the version
                // string is stored as sent.
                int totRegistrosAfetados = await _session.Connection.ExecuteAsync("UPDATE Usuarios SET DataHoraUltimoAcessoMobile = now(),VersaoMobile = @versao WHERE CodigoUsuario = @codigoUsuario", parameters);

                // Returns false when the code matches no user.
                return totRegistrosAfetados > 0;
            }
        }

        #endregion
    }
}
