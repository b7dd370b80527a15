/*
 * Lists the enabled neighborhoods with their delivery fee, gated by the user's mobile delivery
 * permission. ListarAsync first calls TemPermissaoDelivery on the same session connection and
 * queries Bairros only when that check passes; otherwise it returns an empty list rather than an
 * error.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Infra.Data;
using Dapper;
using AlveTra.API.Domain.Localizacao;

namespace AlveTra.API.Infra.Repository.Localizacao
{
    public class BairroRepository : IBairroRepository
    {
        #region _

        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public BairroRepository(DbSession session
          , ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }
        #endregion

        #region Métodos Publicos

        public async Task<IEnumerable<Bairro>> ListarAsync(int registroUsuario)
        {
            // Dispose is called on the injected session when this block exits, including after the
            // early empty return.
            using (_session)
            {
                bool temPermissao = await TemPermissaoDelivery(registroUsuario);
                if (!temPermissao)
                {
                    return Array.Empty<Bairro>();
                }

                // Only rows with isHabilitado = 1 come back, sorted by name; the LEFT JOIN keeps a
                // neighborhood whose city is missing, with its RegistroCidade null.
                return await _session.Connection.QueryAsync<Bairro>("SELECT b.NomeBairro\r\n                                                        , b.ValorTaxaEntregaDelivery\r\n                                                        , b.isHabilitado\r\n                                                        , c.CodigoCidade AS RegistroCidade \r\n                                                FROM Bairros AS b  \r\n                                                LEFT JOIN Cidades AS c ON b.RegistroCidade = c.CodigoCidade \r\n                                                WHERE b.isHabilitado = 1\r\n                                                ORDER BY b.NomeBairro ASC;");
            }
        }

        #endregion

        #region Métodos privados
        private async Task<bool> TemPermissaoDelivery(int registroUsuario)
        {
            // User 0 skips the permission lookup and is always allowed.
            if (registroUsuario == 0)
            {
                return true;
            }
            var retorno = await _session.Connection.QueryFirstOrDefaultAsync<int>(@"SELECT isVisualizar as isDeliveries
                                FROM permissoesmenu
                                WHERE RegistroUsuario = @registroUsuario
                                AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys'", new { registroUsuario });

            // With no matching permissoesmenu row, QueryFirstOrDefaultAsync<int> returns 0, so
            // only an explicit isVisualizar of 1 grants access.
            return retorno == 1;
        }
        #endregion
    }
}
