/*
 * Opens a MySQL connection as soon as an instance is built and closes it on Dispose. The server,
 * user, password and database are read through Conexao after the registry settings are loaded.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Dapper;
using MySqlConnector;
using System.Data;

namespace AlveTra.API.Infra.Data
{
    public sealed class DbSession : IDisposable
    {
        public IDbConnection Connection { get; private set; }

        public DbSession()
        {
            // Runs first, before the four connection values are read from Conexao.GetInstance().
            Auxiliar.CarregarConfiguracoesRegistro();
            var connectionString = $"Server={Conexao.GetInstance().Servidor};" +
                                   $"Uid={Conexao.GetInstance().Usuario};" +
                                   $"Pwd={Conexao.GetInstance().Senha};" +
                                   $"Database={Conexao.GetInstance().BancoDados};" +
                                   $"Allow User Variables=true";

            Connection = new MySqlConnection(connectionString);
            Connection.Open();
        }

        /// <summary>
        /// Builds the Dapper parameter object: no arguments give null, one argument is passed as is
        /// (for example an anonymous object), and two or more are passed as the object array
        /// itself.
        /// </summary>
        public async Task ExecuteQueryAsync(string sql, params object[] parameters) => await Connection.ExecuteAsync(sql, parameters == null || parameters.Length == 0 ? null : parameters.Length == 1 ? parameters[0] : parameters);

        public void Dispose()
        {
            Connection?.Close();
        }
    }
}
