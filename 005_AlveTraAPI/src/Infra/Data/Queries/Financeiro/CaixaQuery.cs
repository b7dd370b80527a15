/*
 * Holds SQL for cash registers and their opening history: recording an opening and returning its
 * new key, listing registers not marked deleted, finding an open history row for a user's default
 * register or the latest open row overall, and reading the name of a user's default register.
 */
namespace AlveTra.API.Infra.Data.Queries.Financeiro
{
    public static class CaixaQuery
    {
        /// <summary>
        /// Insert and LAST_INSERT_ID() run as one batch, so the scalar result is the auto-increment
        /// key this insert generated on the same connection.
        /// </summary>
        public const string INSERIR_HISTORICO = @"INSERT INTO CaixasHistorico 
                                                    (
                                                          RegistroCaixa
                                                        , DataHoraAbertura
                                                        , SaldoInicial
                                                    )
                                                    VALUES 
                                                    (
                                                          @registroCaixa
                                                        , @dataHoraAbertura
                                                        , @saldoInicial
                                                    ); SELECT LAST_INSERT_ID();";

        public const string LISTAR = @"SELECT c.CodigoCaixa, c.NomeCaixa, c.DataHoraExclusao FROM Caixas AS c WHERE c.DataHoraExclusao IS NULL";

        /// <summary>
        /// A history row counts as open while DataHoraFechamento is NULL; an unknown user makes the
        /// subquery NULL, so nothing matches.
        /// </summary>
        public const string OBTER_CODIGO_HISTORICO = @"SELECT CodigoCaixaHistorico FROM CaixasHistorico 
                                                       WHERE RegistroCaixa=(SELECT RegistroCaixaPadrao FROM Usuarios WHERE CodigoUsuario= @codigoUsuario)
                                                            AND DataHoraFechamento IS NULL";

        /// <summary>
        /// Ignores users entirely; with several open rows, the most recent DataHoraAbertura wins.
        /// </summary>
        public const string OBTER_ULTIMO_CODIGO_HISTORICO = @"SELECT CodigoCaixaHistorico FROM CaixasHistorico 
                                                       WHERE DataHoraFechamento IS NULL ORDER BY DataHoraAbertura DESC LIMIT 1";

        public const string OBTER_NOME = @"SELECT NomeCaixa FROM Caixas LEFT JOIN Usuarios ON Usuarios.CodigoUsuario = @registroUsuario WHERE CodigoCaixa = RegistroCaixaPadrao";
    }
}
