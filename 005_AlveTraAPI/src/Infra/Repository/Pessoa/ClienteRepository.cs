/*
 * Saves customers into Entidades, matching them by CpfCnpj, and attaches a default address when
 * the supplied one is complete. GravarAsync runs two lookups by non-empty CpfCnpj that may set
 * cliente.CodigoEntidade, then rewrites the contact fields, and finally inserts an address built
 * from the same object. The order matters: the first helper adopts a matching row's code, and the
 * second creates a row only when there is neither a match nor a code. The later UPDATE and the
 * address insert both depend on the code these leave behind. All steps share one injected
 * DbSession, disposed when GravarAsync's using block ends.
 */
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Infra.Data;
using Dapper;
using AlveTra.API.Domain.Localizacao;
using AlveTra.API.Domain.Pessoa;

namespace AlveTra.API.Infra.Repository.Pessoa
{
    public class ClienteRepository : IClienteRepository
    {
        #region _

        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public ClienteRepository(DbSession session
          , ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }

        #endregion
        #region Metodos Publicos

        public async Task<IEnumerable<Entidade>> ListarAsync()
        {
            using (_session)
            {
                // Skips rows marked deleted by DataHoraExclusao and rows whose NomeEntidade is
                // empty.
                return await _session.Connection.QueryAsync<Entidade>("SELECT CodigoEntidade\r\n                                            , NomeEntidade\r\n                                            , Telefone\r\n                                            , Celular\r\n                                            , RegistroEndereco\r\n                                            , CpfCnpj\r\n                                      FROM Entidades\r\n                                      WHERE DataHoraExclusao IS NULL AND NomeEntidade <> ''");
            }
        }

        public async Task<int?> ObterPorCodigoOnlineAsync(int registroClienteZTR)
        {
            using (_session)
            {
                // QueryFirstOrDefaultAsync<int> gives 0 when no entity has this
                // RegistroClienteZTR, so callers get 0, not null, for a miss.
                return await _session.Connection.QueryFirstOrDefaultAsync<int>("SELECT CodigoEntidade FROM Entidades WHERE RegistroClienteZTR = @registroClienteZTR", new { registroClienteZTR });
            }
        }

        public async Task GravarAsync(Entidade cliente)
        {
            try
            {
                _logger.LogInformation("Gravando cliente {@cliente}", cliente);
                using (_session)
                {
                    await AtualizarComIdentificacaoAsync(cliente);
                    await AtualizarSemIdentificacaoAsync(cliente);

                    // Both helpers leave a code here for a matched, new or preset customer; this
                    // overwrites name, phones, email and RegistroClienteZTR and forces
                    // TipoEntidade to 1.
                    if(cliente.CodigoEntidade > 0)
                    {
                        await _session.Connection.ExecuteAsync("UPDATE Entidades SET \r\n                                                  NomeEntidade = @NomeEntidade\r\n                                                , Telefone = @Telefone\r\n                                                , Celular = @Celular\r\n                                                , Email = @Email\r\n                                                , RegistroClienteZTR = @RegistroClienteZTR\r\n                                                , TipoEntidade = 1\r\n                                        WHERE CodigoEntidade = @CodigoEntidade", cliente);
                    }


                    var endereco = new Endereco(cliente);
                    // An incomplete address is skipped with a warning, not an error, so the
                    // customer is still saved without one.
                    if (ValidateEndereco(endereco))
                    {
                        _logger.LogInformation("Gravando endereco cliente {@endereco}", endereco);
                        // Each valid save inserts a new Enderecos row instead of updating one. The
                        // next UPDATE then makes it the default of the entity named by the
                        // address's RegistroEntidade.
                        endereco.CodigoEndereco = await _session.Connection.QuerySingleAsync<int>("INSERT INTO Enderecos \r\n                                        (\r\n                                                NomeEndereco\r\n                                            , Bairro\r\n                                            , Numero\r\n                                            , Complemento\r\n                                            , RegistroEntidade\r\n                                            , RegistroCidade \r\n                                        )\r\n                                        VALUES\r\n                                        (\r\n                                                @NomeEndereco\r\n                                            , @Bairro\r\n                                            , @Numero\r\n                                            , @Complemento\r\n                                            , @RegistroEntidade\r\n                                            , @RegistroCidade \r\n                                        ); SELECT LAST_INSERT_ID();", endereco);

                        await _session.Connection.ExecuteAsync("UPDATE Entidades SET RegistroEndereco = @CodigoEndereco WHERE CodigoEntidade = @RegistroEntidade", endereco);

                        _logger.LogInformation("Atualizando endereço padrão cliente");
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the error with the customer payload, then rethrows the same exception with
                // its stack trace intact.
                _logger.LogError(ex, "Erro ao gravar cliente {@cliente}", cliente);
                throw;
            }
        }

        #endregion

        #region Métodos Privados

        private async Task AtualizarComIdentificacaoAsync(Entidade cliente)
        {
            // The CpfCnpj != '' clause stops a blank document from matching every blank row. A
            // null CpfCnpj matches nothing either, so both cases give 0 and return early.
            int consulta = await _session.Connection.QueryFirstOrDefaultAsync<int>("SELECT CodigoEntidade FROM Entidades WHERE CpfCnpj = @CpfCnpj AND CpfCnpj != ''", cliente);

            if (consulta == 0)
                return;
            _logger.LogInformation("Encontrado cliente com documento {@cliente}", cliente);

            // A match overrides any code the caller sent; for example, customer code 0 with a
            // CpfCnpj stored under entity 10 becomes 10.
            cliente.CodigoEntidade = consulta;

            // Zero affected rows throws InvalidDataException, which GravarAsync logs and rethrows.
            int atulizacao = await _session.Connection.ExecuteAsync("UPDATE Entidades SET NomeEntidade = @NomeEntidade WHERE CodigoEntidade = @CodigoEntidade", cliente);
            if (atulizacao == 0)
                throw new InvalidDataException("Não foi possivel atualizar entidade");
        }

        private async Task AtualizarSemIdentificacaoAsync(Entidade cliente)
        {
            // The same lookup is repeated; after AtualizarComIdentificacaoAsync, a match here just
            // confirms the code already set.
            int consulta = await _session.Connection.QueryFirstOrDefaultAsync<int>("SELECT CodigoEntidade FROM Entidades WHERE CpfCnpj = @CpfCnpj AND CpfCnpj != ''", cliente);

            // A new entity is created only when there is no document match and no code, for
            // example blank CpfCnpj and code 0. The new key from LAST_INSERT_ID() becomes
            // cliente.CodigoEntidade.
            if (consulta == 0 && cliente.CodigoEntidade == 0)
            {
                _logger.LogInformation("Criando cliente {@cliente}", cliente);
                // Replace turns the @NomeEndereco placeholder into @NomeEntidade, so the name
                // column is bound from the customer's NomeEntidade.
                cliente.CodigoEntidade = await _session.Connection.QuerySingleAsync<int>("INSERT INTO Entidades \r\n                                        (\r\n                                              NomeEntidade\r\n                                            , Telefone\r\n                                            , Celular\r\n                                            , Email\r\n                                            , RegistroClienteZTR\r\n                                            , TipoEntidade\r\n                                            , DataCadastro\r\n                                            , CpfCnpj\r\n\r\n                                        )\r\n                                        VALUES\r\n                                        (\r\n                                              @NomeEndereco\r\n                                            , @Telefone\r\n                                            , @Celular\r\n                                            , @Email\r\n                                            , @RegistroClienteZTR\r\n                                            , 1\r\n                                            , NOW()\r\n                                            , @CpfCnpj\r\n                                        ); SELECT LAST_INSERT_ID();".Replace("@NomeEndereco", "@NomeEntidade"), cliente);
                return;
            }

            if (consulta > 0) cliente.CodigoEntidade = consulta;

            // Reached with a known code; for example, with blank CpfCnpj and code 5, entity 5 has
            // the supplied CpfCnpj written over its stored one.
            int atulizacao = await _session.Connection.ExecuteAsync("UPDATE Entidades SET CpfCnpj = @CpfCnpj WHERE CodigoEntidade = @CodigoEntidade", cliente);
            if (atulizacao == 0)
                throw new InvalidDataException("Não foi possivel atualizar entidade");
        }

        /// <summary>
        /// Collects the names of empty fields into one string. For example, blank Numero and
        /// RegistroCidade 0 give "Numero, Cidade, ", which is logged, and the method returns false.
        /// </summary>
        private bool ValidateEndereco(Endereco model)
        {
            string camposVazios = string.Empty;
            
            if (string.IsNullOrWhiteSpace(model.NomeEndereco))
                camposVazios += "Endereco, ";

            if (string.IsNullOrWhiteSpace(model.Numero))
                camposVazios += "Numero, ";

            if (string.IsNullOrWhiteSpace(model.Bairro))
                camposVazios += "Bairro, ";

            if (model.RegistroCidade == 0)
                camposVazios += "Cidade, ";

            if(!string.IsNullOrWhiteSpace(camposVazios))
            {
                _logger.LogWarning("Endereco inválido propriedades nulas ou vazias {campos}", camposVazios);
                return false;
            }

            return true;
        }

        #endregion

    }
}
