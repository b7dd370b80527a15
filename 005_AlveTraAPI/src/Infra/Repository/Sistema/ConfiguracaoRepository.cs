/*
 * Serves system configuration values and a few maintenance queries. On every construction it calls
 * Auxiliar.CarregarConfiguracoesRegistro and then ConfiguracoesDAO.Recuperar, so both have run
 * before any method of the instance can be used. Listar does not touch the DbSession: it copies
 * static members of Advanced.Domain.Entities.Parametros.Configuracao into a new Configuracao
 * object. The remaining methods use the injected DbSession inside a using block to read opening
 * hours or to delete synchronization records for a user.
 */
using Advanced.Functions;
using Advanced.Repository;
using AlveTra.API.Domain.Configuracoes;
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Infra.Data;
using Dapper;

namespace AlveTra.API.Infra.Repository.Sistema
{
    public class ConfiguracaoRepository : IConfiguracaoRepository
    {
        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public ConfiguracaoRepository(DbSession session, ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;

            // These two calls run on each new instance, in this order, before the constructor
            // returns. An exception from either one propagates, so the instance is not created.
            Auxiliar.CarregarConfiguracoesRegistro();
            ConfiguracoesDAO.Recuperar();
        }

        public Configuracao Listar()
        {
            // Flags become 0/1 through Convert.ToInt32, which maps a bool true to 1 and false to
            // 0. TabelaPrecoPadrao, MercadoriaSelfService and Balanca are dereferenced directly,
            // so if any of them is null this initializer throws a NullReferenceException.
            var result = new Configuracao
            {
                ComandaInicial = Advanced.Domain.Entities.Parametros.Configuracao.ComandaInicial,
                ComandaFinal = Advanced.Domain.Entities.Parametros.Configuracao.ComandaFinal,
                RegistroTabelaPrecoPadrao = Advanced.Domain.Entities.Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco,
                isSolicitarNomeClienteComanda = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isSolicitarNomeClienteComanda),
                isUtilizarCodigoPesquisa = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isUtilizarCodigoPesquisa),
                TempoExclusaoItemMobile = Advanced.Domain.Entities.Parametros.Configuracao.TempoExclusaoItemMobile,
                isUtilizarNomeMesa = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isUtilizarNomeMesa),
                NomeCliente = Advanced.Domain.Entities.Parametros.Configuracao.NomeCliente,
                isUtilizarNovasComandas = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isUtilizarNovasComandas),
                RegistroMercadoriaSelfService = Advanced.Domain.Entities.Parametros.Configuracao.MercadoriaSelfService.CodigoMercadoria,
                isUtilizarBalcao = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isUtilizarBalcao),
                TaxaEntregaDelivery = Advanced.Domain.Entities.Parametros.Configuracao.TaxaEntregaDelivery,
                RegistroBalanca = Advanced.Domain.Entities.Parametros.Configuracao.Balanca.CodigoBalanca,
                isExibirInicialClienteComandas = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isExibirInicialClienteComandas),
                isUtilizarTickets = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isUtilizarTickets),
                CodigoEmpresaAlimentare = Advanced.Domain.Entities.Parametros.Configuracao.CodigoEmpresaAlimentare,
                isUtilizarNFCe = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isUtilizarNFCe),
                isExibirPerguntaImpressaoDANFCe = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isExibirPerguntaImpressaoDANFCe),
                isBloquearComandaImpressaoConferencia = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isBloquearComandaImpressaoConferencia),
                isDebug = Convert.ToInt32(Advanced.Domain.Entities.Parametros.IsDebug),
                ConsiderarGrupoCategoria = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.ConsiderarGrupoCategoria),
                TaxaGarcom = Advanced.Domain.Entities.Parametros.Configuracao.TaxaGarcom.ToString(),
                ImprimirConferenciaDeliveryAutomaticamente = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.ImprimirConferenciaDeliveryAutomaticamente),
                isCopiarInfoItens = Convert.ToInt32(Advanced.Domain.Entities.Parametros.Configuracao.isCopiarInfoItens),
            };

            // Permissoes is a ';'-separated list. For example, "Delivery;Garcom" splits into two
            // entries and turns on the waiter-tab flag below. The comparison is exact and
            // case-sensitive, so " Garcom" or "garcom" would not match.
            var list = Advanced.Domain.Entities.Parametros.Configuracao.Permissoes.Split(';');

            // This is set to 0 on every call, whatever the stored configuration says.
            result.isUtilizarClienteLocal = 0;

            // When "Garcom" is absent, isUtilizarComandaGarcom is not assigned and keeps the value
            // the Configuracao type starts with.
            if (Array.Exists(list, e => e == "Garcom"))
            {
                result.isUtilizarComandaGarcom = 1;
            }

            return result;
        }
        /// <summary>
        /// SELECT * lets Dapper map each column onto the HorarioFuncionamento property of the same
        /// name. There is no ORDER BY.
        /// </summary>
        public async Task<IEnumerable<HorarioFuncionamento>> ListarHorariosFuncionamentoAsync()
        {
            using(_session)
            {
                string query = "SELECT * FROM HorariosFuncionamento";
                var lista = await _session.Connection.QueryAsync<HorarioFuncionamento>(query);
                return lista;
            }
           
        }

        /// <summary>
        /// Removes only the rows for this user and this table name. If none match, zero rows are
        /// affected and nothing is reported.
        /// </summary>
        public async Task LimparTabelaRegistroSincronizacaoAsync(int usuario, string tabela)
        {
            using (_session)
            {
                string query = "DELETE FROM RegistrosSincronizacao WHERE RegistroUsuario = @usuario AND NomeTabela = @tabela";
                await _session.Connection.ExecuteAsync(query, new { usuario, tabela });
            }
        }
        /// <summary>
        /// Unlike LimparTabelaRegistroSincronizacaoAsync, this removes the user's rows for every
        /// table.
        /// </summary>
        public async Task LimparRegistrosSincronizacaoAsync(int usuario)
        {
            using (_session)
            {
                string query = "DELETE FROM RegistrosSincronizacao WHERE RegistroUsuario = @usuario";
                await _session.Connection.ExecuteAsync(query, new { usuario });
            }
        }
    }
}
