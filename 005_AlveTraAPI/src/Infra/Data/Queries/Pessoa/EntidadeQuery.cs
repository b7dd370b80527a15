/*
 * Holds SQL for customer entities: listing live named entities, finding one by online client
 * register or by document, inserting or updating contact fields, and linking or unlinking a
 * default address. Both the insert and the full update set TipoEntidade to 1. The lookups return
 * only CodigoEntidade, and the update statements key on it.
 */
namespace AlveTra.API.Infra.Data.Queries.Pessoa
{
    public static class EntidadeQuery
    {
        /// <summary>
        /// Leaves out soft-deleted rows and rows whose NomeEntidade is empty.
        /// </summary>
        public const string LISTAR = @"SELECT CodigoEntidade
                                            , NomeEntidade
                                            , Telefone
                                            , Celular
                                            , RegistroEndereco
                                            , CpfCnpj
                                      FROM Entidades
                                      WHERE DataHoraExclusao IS NULL AND NomeEntidade <> ''";

        /// <summary>
        /// Finds the entity tied to an online client register; returns no row when none is linked.
        /// </summary>
        public const string OBTER_POR_CODIGO_ONLINE = @"SELECT CodigoEntidade FROM Entidades WHERE RegistroClienteZTR = @registroClienteZTR";

        /// <summary>
        /// TipoEntidade is written as the literal 1 rather than bound; LAST_INSERT_ID() in the same
        /// batch returns the new entity key.
        /// </summary>
        public const string INSERIR = @"INSERT INTO Entidades 
                                        (
                                              NomeEntidade
                                            , Telefone
                                            , Celular
                                            , Email
                                            , RegistroClienteZTR
                                            , TipoEntidade
                                            , DataCadastro

                                        )
                                        VALUES
                                        (
                                              @NomeEntidade
                                            , @Telefone
                                            , @Celular
                                            , @Email
                                            , @RegistroClienteZTR
                                            , 1
                                            , DataCadastro
                                        ); SELECT LAST_INSERT_ID();";

        /// <summary>
        /// Overwrites every contact field and RegistroClienteZTR, and forces TipoEntidade back to
        /// 1.
        /// </summary>
        public const string ATUALIZAR = @"UPDATE Entidades SET 
                                                  NomeEntidade = @NomeEntidade
                                                , Telefone = @Telefone
                                                , Celular = @Celular
                                                , Email = @Email
                                                , RegistroClienteZTR = @RegistroClienteZTR
                                                , TipoEntidade = 1
                                        WHERE CodigoEntidade = @CodigoEntidade";

        public const string OBTER_POR_DOCUMENTO = @"SELECT CodigoEntidade FROM Entidades WHERE CpfCnpj = @CpfCnpj AND CpfCnpj != ''";

        /// <summary>
        /// Writes only NomeEntidade, keyed by CodigoEntidade.
        /// </summary>
        public const string ATUALIZAR_DOCUMENTO = @"UPDATE Entidades SET NomeEntidade = @NomeEntidade WHERE CodigoEntidade = @CodigoEntidade";

        /// <summary>
        /// Matches by CpfCnpj exactly as OBTER_POR_DOCUMENTO does; NomeEntidade plays no part in
        /// the lookup.
        /// </summary>
        public const string OBTER_POR_NOME = @"SELECT CodigoEntidade FROM Entidades WHERE CpfCnpj = @CpfCnpj AND CpfCnpj != ''";

        /// <summary>
        /// Writes only CpfCnpj for the given entity.
        /// </summary>
        public const string ATUALIZAR_SEM_DOCUMENTO = @"UPDATE Entidades SET CpfCnpj = @CpfCnpj WHERE CodigoEntidade = @CodigoEntidade";

        public const string ATUALIZAR_ENDERECO_ENTIDADE = @"UPDATE Entidades SET RegistroEndereco = @CodigoEndereco WHERE CodigoEntidade = @RegistroEntidade";

        /// <summary>
        /// Clears the link in every entity that points at the given address by setting
        /// RegistroEndereco to 0.
        /// </summary>
        public const string REMOVER_ENDERECO_ENTIDADE = @"UPDATE Entidades SET RegistroEndereco = 0 WHERE RegistroEndereco = @registroEndereco";
    }
}
