/*
 * Holds SQL for an entity's addresses: listing them by owning entity, updating one by key,
 * inserting one and returning its key, and deleting one.
 */
namespace AlveTra.API.Infra.Data.Queries.Localizacao
{
    public static class EnderecoQuery
    {
        /// <summary>
        /// Returns every address of the entity, with no deletion filter and no ORDER BY, so row
        /// order is whatever the database yields.
        /// </summary>
        public const string LISTAR = @"SELECT e.CodigoEndereco
                                                , e.NomeEndereco
                                                , e.Bairro
                                                , e.Numero
                                                , e.Complemento
                                                , e.RegistroEntidade 
                                    FROM Enderecos AS e
                                    WHERE e.RegistroEntidade = @registroEntidade";

        /// <summary>
        /// Changes only the text fields; RegistroEntidade and RegistroCidade keep their stored
        /// values, so moving an address to another entity or city needs a different statement.
        /// </summary>
        public const string ATUALIZAR = @"UPDATE Enderecos SET                               
                                              NomeEndereco = @NomeEndereco
                                            , Bairro = @Bairro
                                            , Numero =  @Numero
                                            , Complemento = @Complemento
                                            WHERE CodigoEndereco = @CodigoEndereco";

        /// <summary>
        /// Insert and LAST_INSERT_ID() form one batch, so executing it as a scalar yields the new
        /// CodigoEndereco.
        /// </summary>
        public const string INSERIR = @"INSERT INTO Enderecos 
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
                                        ); SELECT LAST_INSERT_ID();";

        /// <summary>
        /// A hard delete of the row only; entities that point at this address through
        /// RegistroEndereco are cleared separately by EntidadeQuery.REMOVER_ENDERECO_ENTIDADE.
        /// </summary>
        public const string EXCLUIR = @"DELETE FROM Enderecos WHERE CodigoEndereco = @registroEndereco";
    }
}
