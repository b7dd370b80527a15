/*
 * Holds the SQL text for comanda header rows in Comandas, together with item counts, deletes and
 * lookups of comanda numbers. OBTER combines the header with configuration row 1, both user names
 * and the sum of the comanda's Abatimentos. The MAX lookups use IFNULL, so they return 0 instead
 * of NULL when nothing matches.
 */
namespace AlveTra.API.Infra.Data.Queries.Venda.Comandas
{
    public static class ComandaQuery
    {
        /// <summary>
        /// Returns every row of Comandas with no filter, limited to the code, client name and
        /// conference print time.
        /// </summary>
        public const string LISTAR_COMANDAS_ABERTAS = @"SELECT CodigoComanda
                                                                , NomeCliente
                                                                , DataHoraImpressaoConferencia 
                                                       FROM Comandas";

        public const string LISTAR_COMANDAS_CADASTRADAS = @"SELECT * FROM ComandasCadastradas";


        /// <summary>
        /// The ValorAbatido subquery sums the Abatimentos whose RegistroFinalizacao equals the
        /// comanda code; it is NULL, not 0, when there are none. The configuracoes join uses the
        /// constant 1, so every comanda gets the TaxaGarcom of that same row.
        /// </summary>
        public const string OBTER = @"SELECT Comandas.*, cf.TaxaGarcom as TaxaGarcomPercentual , 
                                u1.NomeUsuario, u2.NomeUsuario NomeUsuarioImpressaoConferencia,
                                (SELECT SUM(ValorAbatido) FROM  Abatimentos WHERE RegistroFinalizacao = @codigoComanda) AS ValorAbatido
                            FROM Comandas
                            LEFT JOIN configuracoes AS cf ON cf.CodigoConfiguracao = 1
                            LEFT JOIN Usuarios u1 ON u1.CodigoUsuario = Comandas.RegistroUsuario
                            LEFT JOIN Usuarios u2 ON u2.CodigoUsuario = Comandas.RegistroUsuarioImpressaoConferencia  
                            WHERE Comandas.CodigoComanda = @codigoComanda;";

        public const string ATUALIZAR = @"UPDATE Comandas 
                                        SET DataHoraComanda = @DataHoraComanda
                                            , RegistroUsuario = @RegistroUsuario
                                            , NomeCliente = @NomeCliente
                                         WHERE CodigoComanda = @CodigoComanda;";

        /// <summary>
        /// CodigoComanda is supplied by the caller and is not generated by the insert.
        /// </summary>
        public const string INSERIR = @"INSERT INTO Comandas 
                                        (
                                              CodigoComanda
                                            , DataHoraComanda
                                            , RegistroUsuario
                                            , NomeCliente
                                        ) 
                                        VALUES 
                                        (
                                              @CodigoComanda
                                            , @DataHoraComanda
                                            , @RegistroUsuario
                                            , @NomeCliente
                                        );
                                        SELECT LAST_INSERT_ID();";

        public const string EXCLUIR = @"DELETE FROM Comandas WHERE CodigoComanda = @registroComanda";

        /// <summary>
        /// Hard delete of every item of the comanda, unlike the item EXCLUIR in ComandaItemQuery,
        /// which only stamps DataHoraExclusao.
        /// </summary>
        public const string EXCLUIR_ITENS = @"DELETE FROM ComandasItens WHERE RegistroComanda = @registroComanda";
       
        /// <summary>
        /// Counts only live items, while OBTER_QTD_TOTAL_ITENS counts excluded ones too. Example: 5
        /// items with 2 excluded gives 3 here and 5 there.
        /// </summary>
        public const string OBTER_QTD_ITENS = @"SELECT COUNT(CodigoItem) as QuantidadeItens 
                                                FROM ComandasItens 
                                                WHERE RegistroComanda = @registroComanda AND DataHoraExclusao is null";

        public const string OBTER_QTD_TOTAL_ITENS = @"SELECT COUNT(CodigoItem) as QuantidadeItens 
                                                FROM ComandasItens 
                                                WHERE RegistroComanda = @registroComanda";

        public const string GRAVAR_IMPRESSAO = @"UPDATE Comandas 
                                                SET DataHoraImpressaoConferencia = @dataHoraImpressao, 
                                                    RegistroUsuarioImpressaoConferencia = @registroUsuario 
                                                WHERE CodigoComanda = @registroComanda";
        
        /// <summary>
        /// Returns the highest code in ComandasCadastradas, or 0 when the table is empty.
        /// </summary>
        public const string OBTER_MAXIMA_COMANDA = @"SELECT IFNULL(MAX(CodigoComanda), 0) CodigoComanda FROM ComandasCadastradas";
        public const string OBTER_PROXIMA_COMANDA_LIVRE = @"SELECT IFNULL(MAX(CodigoComanda), 0) CodigoComanda FROM Comandas WHERE CodigoComanda > @maxComanda";
        public const string OBTER_PROXIMA_COMANDA = @"SELECT IFNULL(MAX(CodigoComanda), 0) CodigoComanda FROM Comandas WHERE CodigoComanda > @maxComanda";

    }
}
