/*
 * Declares a read of the configuration and cleanup of synchronization registers. The configuration
 * read is synchronous; the other calls return tasks and are keyed by user, or by user and table.
 */
using AlveTra.API.Domain.Configuracoes;
using MySqlConnector;

namespace AlveTra.API.Infra.Repository.Sistema;

public interface IConfiguracaoRepository
{
    Configuracao Listar();

    Task<IEnumerable<HorarioFuncionamento>> ListarHorariosFuncionamentoAsync();

    Task LimparTabelaRegistroSincronizacaoAsync(int usuario, string tabela);

    Task LimparRegistrosSincronizacaoAsync(int usuario);
}
