using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Advanced.Tests;

/// <summary>
/// Brings up an empty test database through the program's own code: the settings file (ADVANCED_SETTINGS,
/// written by test.sh), Connection.VerificarBanco and Connection.AtualizarBanco, as the first-run setup does.
/// </summary>
public sealed class DatabaseFixture
{
    public DatabaseFixture()
    {
        // Loaded first, because the database name and both connection strings below come from
        // these settings.
        Auxiliar.CarregarConfiguracoesRegistro();
        string banco = Conexao.GetInstance().BancoDados;

        using (var con = new MySqlConnection(Conexao.GetStringConnection(false)))
        {
            con.Open();
            // Dropped on every run so VerificarBanco and AtualizarBanco always start from an empty
            // database.
            new MySqlCommand($"DROP DATABASE IF EXISTS {banco}", con).ExecuteNonQuery();
        }

        Connection.VerificarBanco(banco);
        Connection.AtualizarBanco();
    }

    /// <summary>Runs a scalar query on the test database.</summary>
    public static object Scalar(string sql)
    {
        using var con = new MySqlConnection(Conexao.GetStringConnection());
        con.Open();
        return new MySqlCommand(sql, con).ExecuteScalar();
    }
}

[CollectionDefinition("Banco")]
public sealed class BancoCollection : ICollectionFixture<DatabaseFixture> { }
