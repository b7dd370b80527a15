/*
 * Reads, saves and deletes the addresses tied to an entity in the Enderecos table through Dapper
 * on an injected DbSession. Each public method wraps its work in a using block on that session, so
 * Dispose runs on it when the method returns. GravarAsync chooses update or insert by the address
 * code, and ExcluirAsync also clears entity references to a deleted address.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Infra.Data;
using Dapper;
using AlveTra.API.Domain.Localizacao;

namespace AlveTra.API.Infra.Repository.Localizacao
{
    public class EnderecoRepository : IEnderecoRepository
    {
        #region _

        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public EnderecoRepository(DbSession session
          , ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }

        #endregion

        #region Métodos Publicos

        public async Task<IEnumerable<Endereco>> ListarAsync(int registroEntidade)
        {
            using (_session)
            {
               // Returns every address whose RegistroEntidade matches; an entity with no addresses
               // gives an empty sequence.
               return await _session.Connection.QueryAsync<Endereco>(@"SELECT e.CodigoEndereco
                                                , e.NomeEndereco
                                                , e.Bairro
                                                , e.Numero
                                                , e.Complemento
                                                , e.RegistroEntidade 
                                    FROM Enderecos AS e
                                    WHERE e.RegistroEntidade = @registroEntidade", new { registroEntidade });
            }
        }

        public async Task ExcluirAsync(int registroEndereco)
        {
            using (_session)
            {
                // The delete runs first and is judged by its affected row count, so an unknown
                // code throws before Entidades is touched.
                bool resultado = await _session.Connection.ExecuteAsync("DELETE FROM Enderecos WHERE CodigoEndereco = @registroEndereco", new { registroEndereco }) > 0;

                if (!resultado)
                {
                    _logger.LogError("Não foi possível excluir endereço do codigo {registroEndereco}", registroEndereco);
                    throw new InvalidDataException("Não foi possível exluir endereço");
                }

                // Any entity that had this address as its default is reset to 0, so it is left
                // without a default rather than pointing at a deleted row.
                await _session.Connection.ExecuteAsync("UPDATE Entidades SET RegistroEndereco = 0 WHERE RegistroEndereco = @registroEndereco", new { registroEndereco });

                _logger.LogInformation("Endereço excluido com sucesso");
            }
        }

        public async Task<int> GravarAsync(Endereco model)
        {
            using (_session)
            {
                // A positive code means an existing row: only name, neighborhood, number and
                // complement are rewritten, so RegistroEntidade and RegistroCidade keep their
                // stored values, and the same code is returned.
                if (model.CodigoEndereco > 0)
                {
                    _logger.LogInformation("Atualizando endereço {@model}", model);
                    await _session.Connection.ExecuteAsync(@"UPDATE Enderecos SET                               
                                              NomeEndereco = @NomeEndereco
                                            , Bairro = @Bairro
                                            , Numero =  @Numero
                                            , Complemento = @Complemento
                                            WHERE CodigoEndereco = @CodigoEndereco", model);
                    return model.CodigoEndereco;
                }

                // Codes of 0 or below insert a new row; SELECT LAST_INSERT_ID() in the same
                // command returns the generated key, so a new address stored as code 57 makes the
                // method return 57.
                return await _session.Connection.QuerySingleAsync<int>(@"INSERT INTO Enderecos 
                                        (
                                                NomeEndereco
                                            , Bairro
                                            , Numero
                                            , Complemento
                                            , RegistroEntidade
                                            , RegistroCidade 
                                        )
                                        VALUES
                                        (
                                                @NomeEndereco
                                            , @Bairro
                                            , @Numero
                                            , @Complemento
                                            , @RegistroEntidade
                                            , @RegistroCidade 
                                        ); SELECT LAST_INSERT_ID();", model);
            }
        }

        #endregion
    }
}
