/*
 * Reads and writes tabs (Comandas) and their items (ComandasItens) through Dapper on the injected
 * DbSession. ObterAsync loads one tab's header, joined with user names, the TaxaGarcom of
 * configuration row 1 and the sum of its Abatimentos, and then loads its items. GravarAsync calls
 * the private ComandaExiste inside its own using block and then updates or inserts the header.
 * InserirNovaComandaAsync takes a free code from PedidosDAO and passes a new tab to GravarAsync.
 * ExcluirComandaAsync deletes a tab only when it has no active items, and reports a refusal as a
 * message string.
 */
using AlveTra.API.Infra.Data;
using AlveTra.API.Domain.Venda.Comandas;
using Dapper;
using Advanced.Functions;
using Advanced.Domain.Entities.Utils;

namespace AlveTra.API.Infra.Repository.Venda.Comandas
{
   public class ComandaRepository : IComandaRepository
    {
        private readonly ILogger<Comanda> _logger;
        private readonly DbSession _session;

        public ComandaRepository(DbSession session, ILogger<Comanda> logger)
        {   
            _logger = logger;
            _session = session;
        }

       
        /// <summary>
        /// Returns every row of Comandas, with no filter in the query, each wrapped in a
        /// ComandaAberta. Select is lazy, so the ComandaAberta objects are built when the caller
        /// enumerates, over rows Dapper has already buffered.
        /// </summary>
        public async Task<IEnumerable<ComandaAberta>> ListarComandasAbertasAsync()
        {
            using (_session)
            {
                var query = @"SELECT CodigoComanda
                                                                , NomeCliente
                                                                , DataHoraImpressaoConferencia 
                                                       FROM Comandas";

                var lista = await _session.Connection.QueryAsync<ComandaBase>(query) ?? [];

                return lista.Select(x => new ComandaAberta(x));
            }
        }

        /// <summary>
        /// Reads all of ComandasCadastradas with SELECT *. For QueryAsync&lt;int&gt;, Dapper takes
        /// the first column of each row as the value.
        /// </summary>
        public async Task<IEnumerable<int>> ListarComandasCadastradasAsync(int registroUsuario, bool isSincronizacaoCompleta)
        {
            using (_session)
            {
                var query = "SELECT * FROM ComandasCadastradas";

                return await _session.Connection.QueryAsync<int>(query) ?? [];
            }
        }
         public async Task<Comanda?> ObterAsync(int codigoComanda)
        {
            using(_session)
            {
                // The LEFT JOIN on CodigoConfiguracao = 1 copies TaxaGarcom from that single
                // configuration row onto the tab, giving NULL if the row is absent. The subquery
                // sums the Abatimentos whose RegistroFinalizacao equals the tab code, and SUM over
                // no rows yields NULL rather than 0.
                var query = @"SELECT Comandas.*, cf.TaxaGarcom as TaxaGarcomPercentual , 
                                u1.NomeUsuario, u2.NomeUsuario NomeUsuarioImpressaoConferencia,
                                (SELECT SUM(ValorAbatido) FROM  Abatimentos WHERE RegistroFinalizacao = @codigoComanda) AS ValorAbatido
                            FROM Comandas
                            LEFT JOIN configuracoes AS cf ON cf.CodigoConfiguracao = 1
                            LEFT JOIN Usuarios u1 ON u1.CodigoUsuario = Comandas.RegistroUsuario
                            LEFT JOIN Usuarios u2 ON u2.CodigoUsuario = Comandas.RegistroUsuarioImpressaoConferencia  
                            WHERE Comandas.CodigoComanda = @codigoComanda;";

                var result =  await _session.Connection.QueryFirstOrDefaultAsync<Comanda>(query, new { codigoComanda });

                // QueryFirstOrDefaultAsync gives null when no row matches, and null > 0 is false,
                // so that case falls to the not-found branch. A stored tab with code 0 or a
                // negative code is treated as missing too. For example, codigoComanda 15 with a
                // row present loads its items, while codigoComanda 0 returns null even if the row
                // exists.
                if(result?.CodigoComanda > 0) {
                    // Items are loaded with no filter on DataHoraExclusao, so deleted items are
                    // included with their deletion user and time. CodigoItem DESC puts the highest
                    // item code first.
                    query = @"SELECT ci.RegistroComanda
                                                                , ci.CodigoItem
                                                                , ci.RegistroMercadoria
                                                                , m.NomeMercadoria
                                                                , ci.RegistroTamanho
                                                                , ci.Quantidade
                                                                , ci.Preco
                                                                , ci.Acrescimo
                                                                , ci.DataHoraItem
                                                                , ci.RegistroUsuario
                                                                , u.NomeUsuario
                                                                , ci.RegistroUsuarioExclusao
                                                                , ue.NomeUsuario AS NomeUsuarioExclusao
                                                                , ci.DataHoraExclusao
                                                                , ci.NomeCliente
                                                                , ci.Observacao
                                                    FROM ComandasItens AS ci
                                                    LEFT JOIN Mercadorias AS m ON m.CodigoMercadoria = ci.RegistroMercadoria
                                                    LEFT JOIN Usuarios AS u ON u.CodigoUsuario = ci.RegistroUsuario
                                                    LEFT JOIN Usuarios AS ue ON ue.CodigoUsuario = ci.RegistroUsuarioExclusao
                                                    WHERE ci.RegistroComanda = @codigoComanda ORDER BY CodigoItem DESC";

                    var itens = await _session.Connection.QueryAsync<ComandaItem>(query, new {codigoComanda} ) ?? [];
                    result.Itens = itens ?? [];

                    return result;
                } else {
                    _logger.LogWarning("Comanda não encontrada com o numero: {codigoComanda}", codigoComanda);
                    return null;
                }
            }
        }
        /// <summary>
        /// Runs inside GravarAsync's using block and opens none of its own, so it must only be
        /// called while the session is still alive. It repeats ObterAsync's two queries and applies
        /// the same code &gt; 0 test, but only the true/false answer is returned, not the loaded
        /// header or items.
        /// </summary>
        private async Task<bool> ComandaExiste(int codigo)
        {
                var query = @"SELECT Comandas.*, cf.TaxaGarcom as TaxaGarcomPercentual , 
                                u1.NomeUsuario, u2.NomeUsuario NomeUsuarioImpressaoConferencia,
                                (SELECT SUM(ValorAbatido) FROM  Abatimentos WHERE RegistroFinalizacao = @codigoComanda) AS ValorAbatido
                            FROM Comandas
                            LEFT JOIN configuracoes AS cf ON cf.CodigoConfiguracao = 1
                            LEFT JOIN Usuarios u1 ON u1.CodigoUsuario = Comandas.RegistroUsuario
                            LEFT JOIN Usuarios u2 ON u2.CodigoUsuario = Comandas.RegistroUsuarioImpressaoConferencia  
                            WHERE Comandas.CodigoComanda = @codigoComanda;";

                var result =  await _session.Connection.QueryFirstOrDefaultAsync<Comanda>(query, new { codigoComanda = codigo });

                if(result?.CodigoComanda > 0) {
                    query = @"SELECT ci.RegistroComanda
                                                                , ci.CodigoItem
                                                                , ci.RegistroMercadoria
                                                                , m.NomeMercadoria
                                                                , ci.RegistroTamanho
                                                                , ci.Quantidade
                                                                , ci.Preco
                                                                , ci.Acrescimo
                                                                , ci.DataHoraItem
                                                                , ci.RegistroUsuario
                                                                , u.NomeUsuario
                                                                , ci.RegistroUsuarioExclusao
                                                                , ue.NomeUsuario AS NomeUsuarioExclusao
                                                                , ci.DataHoraExclusao
                                                                , ci.NomeCliente
                                                                , ci.Observacao
                                                    FROM ComandasItens AS ci
                                                    LEFT JOIN Mercadorias AS m ON m.CodigoMercadoria = ci.RegistroMercadoria
                                                    LEFT JOIN Usuarios AS u ON u.CodigoUsuario = ci.RegistroUsuario
                                                    LEFT JOIN Usuarios AS ue ON ue.CodigoUsuario = ci.RegistroUsuarioExclusao
                                                    WHERE ci.RegistroComanda = @codigoComanda ORDER BY CodigoItem DESC";

                    var itens = await _session.Connection.QueryAsync<ComandaItem>(query, new { codigoComanda = codigo } ) ?? [];
                    result.Itens = itens ?? [];

                    return true;
                } else {
                    _logger.LogWarning("Comanda não encontrada na base com o numero: {codigoComanda}", codigo);
                    return false;
                }
        }
        /// <summary>
        /// There are three outcomes. If the tab exists and the incoming object has no items, the
        /// header is updated. If the tab exists and has items, nothing is written. If the tab does
        /// not exist, it is inserted. In both writing paths DataHoraComanda is replaced by the
        /// current time, overwriting any value the caller set.
        /// </summary>
        public async Task GravarAsync(Comanda comanda)
        {
            using(_session)
            {
                var existe = await ComandaExiste(comanda.CodigoComanda);
                if(existe) { 
                    // Null Itens gives null != true, which is true, and an empty list gives false
                    // != true, also true. Only a non-empty list skips the update.
                    if(comanda.Itens?.Any() != true)
                    {
                    comanda.DataHoraComanda = Formatacao.FormatarDateTimeStr(DateTime.Now);

                    // Only DataHoraComanda, RegistroUsuario and NomeCliente are written. Dapper
                    // binds each @name to the comanda property of the same name.
                    var query = @"UPDATE Comandas 
                                        SET DataHoraComanda = @DataHoraComanda
                                            , RegistroUsuario = @RegistroUsuario
                                            , NomeCliente = @NomeCliente
                                         WHERE CodigoComanda = @CodigoComanda;";

                    await _session.Connection.ExecuteAsync(query
                    , comanda);

                    }
                }

                //Cadastrar nova comanda
                if(!existe)
                {
                    comanda.DataHoraComanda = Formatacao.FormatarDateTimeStr(DateTime.Now);

                    // CodigoComanda is inserted explicitly, so the code chosen by the caller
                    // becomes the key rather than one generated by the database.
                    var query = @"INSERT INTO Comandas 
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

                    await _session.Connection.ExecuteAsync(query
                        , comanda);
                }
            }
        }

        /// <summary>
        /// The free code comes from a synchronous call into PedidosDAO. No items are assigned here,
        /// so if that code already exists, GravarAsync takes the update path instead of inserting.
        /// Either way the same code is returned, and GravarAsync replaces the DataHoraComanda set
        /// here.
        /// </summary>
        public async Task<int> InserirNovaComandaAsync(int registroUsuario)
        {
            var contador = Advanced.Repository.Vendas.PedidosDAO.RecuperarCodigoComandaLivre();

            var comanda = new Comanda()
            {
                CodigoComanda = contador,
                DataHoraComanda = Formatacao.FormatarDateTimeStr(DateTime.Now),
                RegistroUsuario = registroUsuario
            };

            await GravarAsync(comanda);

            return contador;
        }

        public async Task<string> ExcluirComandaAsync(int registroComanda)
        {
            using(_session)
            {
                // Counts the tab's items whose DataHoraExclusao is null, and only a count of 0
                // lets the deletes run. For example, three items with two deleted leaves a count
                // of 1, so the message is returned and nothing is removed. A code with no tab and
                // no items also counts 0, runs both deletes against no rows, and returns the empty
                // string.
                var should = await _session.Connection
                    .QuerySingleAsync<int>(@"SELECT COUNT(CodigoItem) as QuantidadeItens 
                                                FROM ComandasItens 
                                                WHERE RegistroComanda = @registroComanda AND DataHoraExclusao is null", new { registroComanda });
                if(should == 0) {

                // The header is deleted first, then every item row of the tab, including those
                // already marked deleted.
                await _session.Connection
                    .ExecuteAsync(@"DELETE FROM Comandas WHERE CodigoComanda = @registroComanda", new { registroComanda });

                await _session.Connection
                    .ExecuteAsync(@"DELETE FROM ComandasItens WHERE RegistroComanda = @registroComanda", new { registroComanda });
                } else {
                    return "A comanda possui itens que não foram excluídos.";
                }
            }

            return "";
        }

        /// <summary>
        /// Records when and by whom the conference was printed. DateTime.Now is passed as a
        /// DateTime parameter here, not through Formatacao.FormatarDateTimeStr as DataHoraComanda
        /// is. If no tab matches, zero rows change and no error is raised.
        /// </summary>
        public async Task GravarImpressaoConferenciaComandaAsync(int registroComanda, int registroUsuario)
        {
            using(_session)
            {
                var updateQuery = @"UPDATE Comandas 
                                                SET DataHoraImpressaoConferencia = @dataHoraImpressao, 
                                                    RegistroUsuarioImpressaoConferencia = @registroUsuario 
                                                WHERE CodigoComanda = @registroComanda";
            
                await _session.Connection
                    .ExecuteAsync(updateQuery, new { registroComanda, registroUsuario, dataHoraImpressao = DateTime.Now });
            }
         }
    }
}
