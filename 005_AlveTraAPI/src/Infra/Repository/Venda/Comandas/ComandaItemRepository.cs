/*
 * Reads, writes and soft-deletes comanda items and their child rows (complements, extra goods and
 * notes) with Dapper over the connection of one shared DbSession, using MySQL syntax such as
 * LAST_INSERT_ID and the <=> operator. To write, GravarAsync sends each item through
 * VerificarItem, which checks by Uuid or else through ObterItemAsync's field match, and new items
 * go to InserirItem, which inserts the item and its children in one transaction per item.
 * ListarAsync loads the child sets separately and attaches them to the items in memory by item
 * code. ListarAsync, GravarAsync and ExcluirAsync dispose _session when they end, while
 * ObterItemAsync uses the session left open by its caller.
 */
using AlveTra.API.Domain.Venda.Comandas;
using AlveTra.API.Infra.Data;
using Dapper;
using Microsoft.Extensions.Logging;


namespace AlveTra.API.Infra.Repository.Venda.Comandas
{
    /// <summary>
    /// Repository for ComandasItens and its three child tables; every query runs on
    /// _session.Connection, so all calls on one instance share one connection.
    /// </summary>
    public class ComandaItemRepository : IComandaItemRepository
    {
        /// <summary>
        /// Typed to ComandaItem, so log entries from this repository fall under that category.
        /// </summary>
        private readonly ILogger<ComandaItem> _logger;
        /// <summary>
        /// Shared session; the using blocks in ListarAsync, GravarAsync and ExcluirAsync dispose it
        /// at the end of each call.
        /// </summary>
        private readonly DbSession _session;

        /// <inheritdoc />
        public ComandaItemRepository(DbSession session,
                                     ILogger<ComandaItem> logger)
        {
            _logger = logger;
            _session = session;
        }
        /// <summary>
        /// With a positive codigoComanda, returns that comanda's items with their child lists
        /// filled; with zero or a negative value, returns the non-deleted items of all comandas
        /// with no child lists attached.
        /// </summary>
        public async Task<IEnumerable<ComandaItem>> ListarAsync(int codigoComanda)
        {
            // Disposes the shared session once the list has been built, whichever branch returns.
            using (_session)
            {
                // Zero and negative codes both fall through to the all-comandas query below.
                if (codigoComanda > 0)
                {
                    // Extra-goods rows, joined back to the parent item to carry its
                    // RegistroTamanho; they are matched to items later, in the loop below.
                    var adicionais = await _session.Connection.QueryAsync<ComandaItemMercadoriaAdicional>(
                        @"SELECT im.RegistroComanda
                                                                    , im.RegistroItem
                                                                    , im.RegistroMercadoria
                                                                    , m.NomeMercadoria
                                                                    , i.RegistroTamanho
                                                            FROM ComandasItensMercadorias AS im
                                                            LEFT JOIN Mercadorias m ON m.CodigoMercadoria = im.RegistroMercadoria
                                                            LEFT JOIN ComandasItens i ON i.RegistroComanda = im.RegistroComanda
                                                                AND i.CodigoItem = im.RegistroItem",
                        new { codigoComanda });

                    // The null guards on each set keep the Where filters in the loop from running
                    // on a null sequence.
                    adicionais ??= Array.Empty<ComandaItemMercadoriaAdicional>();

                    // Complement rows with their charge flag, quantity, and the name and value
                    // joined from Complementos.
                    var complementos = await _session.Connection.QueryAsync<ComandaItemComplemento>(
                        @"SELECT ic.RegistroComanda
                                                            , ic.RegistroItem
                                                            , ic.RegistroComplemento AS CodigoComplemento
                                                            , ic.isCobrado
                                                            , c.NomeComplemento
                                                            , c.ValorComplemento
                                                            , ic.Quantidade 
                                                    FROM ComandasItensComplementos AS ic
                                                    LEFT JOIN Complementos AS c ON c.CodigoComplemento = ic.RegistroComplemento",
                        new { codigoComanda });

                    complementos ??= Array.Empty<ComandaItemComplemento>();

                    // Observation rows with the name joined from Observacoes; the code is aliased
                    // to CodigoObservacao to match the model property.
                    var observacoes = await _session.Connection.QueryAsync<ComandaItemObservacao>(
                        @"SELECT io.RegistroComanda
                                                        , io.RegistroItem
                                                        , io.RegistroObservacao AS CodigoObservacao
                                                        , o.NomeObservacao
                                                FROM ComandasItensObservacoes AS io
                                                LEFT JOIN Observacoes AS o ON o.CodigoObservacao = io.RegistroObservacao",
                        new { codigoComanda });

                    observacoes ??= Array.Empty<ComandaItemObservacao>();



                    // Unlike the other listing queries, this one keeps deleted items (no
                    // DataHoraExclusao filter) and selects Acrescimo, so callers see cancelled
                    // lines with who deleted them and when.
                    var result = await _session.Connection.QueryAsync<ComandaItem>(
                        @"SELECT ci.RegistroComanda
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
                                                    WHERE ci.RegistroComanda = @codigoComanda ORDER BY CodigoItem DESC",
                        new { codigoComanda });

                    result ??= Array.Empty<ComandaItem>();
                    // Each child list is a deferred Where over the already-loaded sets, matched on
                    // RegistroItem equal to CodigoItem; for example, an item with CodigoItem 7
                    // gets every complement row whose RegistroItem is 7.
                    foreach (var item in result)
                    {
                        item.ListaComplementos = complementos.Where(x => x.RegistroItem == item.CodigoItem);
                        item.ListaMercadoriasAdicionais = adicionais.Where(x => x.RegistroItem == item.CodigoItem);
                        item.ListaObservacoes = observacoes.Where(x => x.RegistroItem == item.CodigoItem);
                    }

                    return result;
                }

                // All-comandas branch: only items not yet deleted, newest code first, without
                // Acrescimo and without child lists.
                var entities = await _session.Connection.QueryAsync<ComandaItem>(
                @"SELECT ci.RegistroComanda
                                                                , ci.CodigoItem
                                                                , ci.RegistroMercadoria
                                                                , m.NomeMercadoria
                                                                , ci.RegistroTamanho
                                                                , ci.Quantidade
                                                                , ci.Preco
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
                                                    WHERE ci.DataHoraExclusao IS NULL ORDER BY CodigoItem DESC");

                // The null guard means callers never get null back.
                return entities ?? Array.Empty<ComandaItem>(); ;
            }
        }

        /// <summary>
        /// Saves a batch item by item, skipping any that VerificarItem reports as already stored;
        /// items that are inserted have CodigoItem written back by InserirItem.
        /// </summary>
        public async Task GravarAsync(IEnumerable<ComandaItem> itens)
        {
            // The @ prefix makes the logger destructure the whole collection into the log entry.
            _logger.LogInformation("GravarAsync(): Iniciando gravação de itens {@itens}", itens);
            using (_session)
            {
                try
                {
                    // One timestamp is taken for the whole batch, so every item missing
                    // DataHoraItem gets the same value; the format is what ExcluirAsync later
                    // parses with the invariant culture.
                    var dataHoraItem = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    foreach (var item in itens)
                    {
                        // The fill-in must happen before VerificarItem, because ObterItemAsync
                        // matches on DataHoraItem.
                        if (String.IsNullOrWhiteSpace(item.DataHoraItem))
                        {
                            _logger.LogWarning("VerificarItem(): DataHoraItem do item {@item} não informada", item);
                            item.DataHoraItem = dataHoraItem;
                        }


                        // A duplicate is skipped with a warning rather than an error, so resending
                        // a batch inserts only the items not found.
                        if (await VerificarItem(item))
                        {
                            _logger.LogWarning("GravarAsync(): item existe, skipping...");
                            continue;
                        }

                        // Each item commits in its own transaction, so if a later item fails, the
                        // items written before it stay saved.
                        await InserirItem(item, _session.Connection);
                    }

                    _logger.LogInformation("GravarAsync(): itens gravados {@itens}", itens);
                }
                catch (Exception ex)
                {
                    // Logs and then rethrows with a bare throw, which keeps the original stack
                    // trace for the caller.
                    _logger.LogError("GravarAsync(): Erro ao salvar itens. Exception {@ex}", ex);
                    throw;
                }
            }

        }
        /// <summary>
        /// Soft-deletes one item by stamping its deletion time and user; returns false when the
        /// configured time limit has passed or when no undeleted row was updated.
        /// </summary>
        public async Task<bool> ExcluirAsync(int codigoComanda, int codigoItem, int registroUsuario)
        {
            using (_session)
            {

                #region VALIDACAO PARA NAO CANCELAR ITENS FORA DO PRAZADO DE TEMPO PARAMETRIZADO
                // Loads the item only if it is not already deleted, so the time check below
                // applies only to live items.
                var itemExclusao = await _session.Connection.QueryFirstOrDefaultAsync<ComandaItem>(
                    @"SELECT ci.RegistroComanda
                                                                , ci.CodigoItem
                                                                , ci.RegistroMercadoria
                                                                , m.NomeMercadoria
                                                                , ci.RegistroTamanho
                                                                , ci.Quantidade
                                                                , ci.Preco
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
                                                    WHERE ci.RegistroComanda = @codigoComanda AND ci.CodigoItem = @codigoItem
                                                    AND ci.DataHoraExclusao IS NULL ORDER BY CodigoItem DESC",
                    new { codigoComanda, codigoItem });

                // DataHoraItem is stored as text in yyyy-MM-dd HH:mm:ss form; parsing it with the
                // invariant culture avoids culture-dependent formats, and a string that cannot be
                // parsed throws a FormatException.
                DateTime? dataItem = itemExclusao != null
                    ? DateTime.Parse(itemExclusao.DataHoraItem, System.Globalization.CultureInfo.InvariantCulture)
                    : null;
                // When no item was found, dataItem is null and the lifted subtraction gives null,
                // so minutos is null as well.
                TimeSpan? dif = DateTime.Now - dataItem;
                // The cast truncates: an item added 7.9 minutes ago counts as 7.
                int? minutos = (int?)dif?.TotalMinutes;

                // The limit is in minutes, read from the static configuration on every call.
                int tempo = Advanced.Domain.Entities.Parametros.Configuracao.TempoExclusaoItemMobile;

                // Only strictly greater counts: with a limit of 5, an item 5 minutes old can still
                // be deleted and one 6 minutes old cannot; a null minutos compares false, so a
                // missing item reaches the UPDATE, which then affects no rows.
                if (minutos > tempo)
                {
                    return false;
                }

                #endregion

                // The repeated DataHoraExclusao IS NULL condition makes the update run once per
                // item, so a second deletion of the same item returns false.
                var rowsAffected = await _session.Connection.ExecuteAsync(@"UPDATE ComandasItens SET DataHoraExclusao = @dataExclusao, RegistroUsuarioExclusao = @registroUsuario
                                        WHERE RegistroComanda = @codigoComanda AND CodigoItem = @codigoItem AND DataHoraExclusao IS NULL",
                    new { codigoComanda, codigoItem, registroUsuario, dataExclusao = DateTime.Now });

                // True only if the row was actually stamped.
                return rowsAffected > 0;
            }
        }
        /// <summary>
        /// Finds a stored, undeleted, non-IsMaisUm item that matches the given item field by field,
        /// loads its child lists, and returns the first one that ComandaItem.Equals accepts, or
        /// null.
        /// </summary>
        public async Task<ComandaItem> ObterItemAsync(ComandaItem item)
        {
            // Does not open or dispose _session; it runs on the connection of the calling method.
            _logger.LogInformation("Verificando existencia do item: \n\n\n\n {@item} na base", item);

            // The item is the parameter object, so each @Name binds to the ComandaItem property of
            // the same name; <=> is null-safe equality, so a null Observacao matches a stored
            // null.
            var results = await _session.Connection.QueryAsync<ComandaItem>(
                @"SELECT i.RegistroComanda 
, i.CodigoItem
		, i.RegistroMercadoria
		, i.RegistroTamanho
		, i.Quantidade
		, i.Preco
		, i.DataHoraItem
		, i.RegistroUsuario
		, i.NomeCliente
		, i.Observacao
		, i.Acrescimo
		, i.DataHoraImpressaoExclusao
		, i.Online
		, IsMaisUm
		, i.Acrescimo
       
FROM ComandasItens as i

                                            WHERE i.RegistroComanda = @RegistroComanda 
                                                   AND i.RegistroMercadoria = @RegistroMercadoria 
                                                    AND i.RegistroTamanho = @RegistroTamanho 
                                                    AND i.RegistroUsuario = @RegistroUsuario 
                                                    AND i.Quantidade = @Quantidade 
                                                    AND i.DataHoraItem = @DataHoraItem 
                                                    AND i.Observacao <=> @Observacao
                                                    AND (i.IsMaisUm IS NULL OR i.IsMaisUm = 0) 
                                                    AND i.Acrescimo = @Acrescimo
                                                    AND i.DataHoraExclusao IS NULL", item);
            // Child lists must be filled before the Equals check below, since the match is decided
            // on the loaded object.
            foreach (var result in results)
            {
                if (result != null)
                {
                    // Child queries select only codes, quantities and values, with no names, which
                    // is what the comparison with an incoming item needs.
                    result.ListaComplementos = await _session.Connection.QueryAsync<ComandaItemComplemento>(
                        @"SELECT RegistroComplemento AS CodigoComplemento, Quantidade, ValorComplemento 
                                        FROM comandasitenscomplementos 
                                        WHERE RegistroComanda = @RegistroComanda 
                                        AND RegistroItem = @RegistroItem;", new { result.RegistroComanda, RegistroItem = result.CodigoItem });
                    result.ListaMercadoriasAdicionais = await _session.Connection.QueryAsync<ComandaItemMercadoriaAdicional>(
                        @"SELECT RegistroMercadoria FROM comandasitensmercadorias
                                        WHERE RegistroComanda = @RegistroComanda 
                                        AND RegistroItem = @RegistroItem;", new { result.RegistroComanda, RegistroItem = result.CodigoItem });

                    result.ListaObservacoes = await _session.Connection.QueryAsync<ComandaItemObservacao>(
                        @"SELECT RegistroObservacao AS CodigoObservacao FROM comandasitensobservacoes
                                        WHERE RegistroComanda = @RegistroComanda 
                                        AND RegistroItem = @RegistroItem;", new { result.RegistroComanda, RegistroItem = result.CodigoItem });
                }
            }

            // Among rows with the same key fields, the first one that ComandaItem.Equals accepts
            // is returned; if none does, the result is null.
            return results.FirstOrDefault(i => i.Equals(item));
        }

        /// <summary>
        /// Reports whether an item is already stored, so GravarAsync can skip it.
        /// </summary>
        private async Task<bool> VerificarItem(ComandaItem item)
        {
            // A non-empty Uuid takes priority: the check then uses only IdComandaGarcom and never
            // the field match.
            if (!String.IsNullOrEmpty(item.Uuid))
            {
                // The item serves as the parameter object, binding @Uuid from its Uuid property.
                var count = await _session.Connection.QuerySingleAsync<Int32>(
                    @"SELECT COUNT(*) FROM ComandasItens WHERE IdComandaGarcom = @Uuid", item);

                if (count == 0)
                {
                    return false;
                }

                _logger.LogWarning("VerificarItem(): item com UUID {Uuid} ja existe na base. {@item}", item.Uuid, item);
                return true;
            }

            // Without a Uuid, falls back to matching on the stored fields and child lists.
            var comandaItemExistente = await ObterItemAsync(item);

            if (comandaItemExistente != null)
            {
                _logger.LogInformation("VerificarItem(): comparando item: \n\n {@item} \n com item: \n\n {@comandaItemExistente}", item, comandaItemExistente);

                // Equals is checked again on the returned object, and its result alone decides
                // whether the item is skipped.
                var existe = item.Equals(comandaItemExistente);

                if (existe)
                {
                    _logger.LogInformation("VerificarItem(): item ja existe na base");
                }

                return existe;
            }
            return false;
        }
        /// <summary>
        /// Inserts one item and all its children in one transaction on the given connection,
        /// writing the new key into item.CodigoItem.
        /// </summary>
        private static async Task InserirItem(ComandaItem item, System.Data.IDbConnection con)
        {
            // Opens the connection only if it is closed, since BeginTransaction needs an open
            // connection.
            if (con.State == System.Data.ConnectionState.Closed)
            {
                con.Open();
            }

            // Begins the transaction; everything below runs in it, so Commit only happens after
            // all inserts succeed.
            var transaction = con.BeginTransaction();

            // Runs the INSERT and SELECT LAST_INSERT_ID() in one command in the same transaction,
            // so the key read back is the one just generated for this row.
            var codigoItem = await con.QuerySingleAsync<Int32>(
                    @" INSERT INTO ComandasItens 
                                            (
                                                  RegistroComanda
                                                , RegistroMercadoria
                                                , RegistroTamanho
                                                , Quantidade
                                                , Preco
                                                , DataHoraItem
                                                , RegistroUsuario
                                                , NomeCliente
                                                , Observacao
                                                , Acrescimo
                                                , Online
                                                , IdComandaGarcom
                                                , IsMaisUm
                                            ) 
                                            VALUES 
                                            (
                                                  @RegistroComanda
                                                , @RegistroMercadoria
                                                , @RegistroTamanho
                                                , @Quantidade
                                                , @Preco
                                                , @DataHoraItem
                                                , @RegistroUsuario
                                                , @NomeCliente
                                                , @Observacao
                                                , @Acrescimo
                                                , 0
                                                , @Uuid
                                                , @IsMaisUm
                                            );
                                            SELECT LAST_INSERT_ID();", item, transaction);

            // The child inserts below rely on this value as their RegistroItem.
            item.CodigoItem = codigoItem;

            if (item.ListaComplementos.Any())
            {
                foreach (var complemento in item.ListaComplementos)
                {
                    // Also writes the comanda code into the caller's complement object.
                    complemento.RegistroComanda = item.RegistroComanda;

                    // ExecuteAsync ignores the trailing SELECT's result, so the child key is not
                    // read back.
                    await con.ExecuteAsync(
                        @"INSERT INTO ComandasItensComplementos 
                                                        (
                                                         RegistroComanda
                                                        , RegistroItem
                                                        , RegistroComplemento
                                                        , isCobrado
                                                        , Quantidade
                                                        , ValorComplemento
                                                        )
                                                        VALUES 
                                                        (
                                                          @RegistroComanda
                                                        , @CodigoItem
                                                        , @CodigoComplemento
                                                        , @isCobrado
                                                        , @Quantidade
                                                        , @ValorComplemento
                                                        );
                                                    SELECT LAST_INSERT_ID();",
                        new
                        {
                            RegistroComanda = item.RegistroComanda,
                            CodigoItem = item.CodigoItem,
                            CodigoComplemento = complemento.CodigoComplemento,
                            isCobrado = complemento.isCobrado,
                            Quantidade = complemento.Quantidade,
                            ValorComplemento = complemento.ValorComplemento
                        },
                        transaction);
                }
            }


            // Extra goods store only the good's code against the comanda and the new item key.
            if (item.ListaMercadoriasAdicionais.Any())
            {
                foreach (var mercadoriaAdicional in item.ListaMercadoriasAdicionais)
                {
                    await con.ExecuteAsync(
                        @"INSERT INTO ComandasItensMercadorias 
                                                        (
                                                              RegistroComanda
                                                            , RegistroItem
                                                            , RegistroMercadoria
                                                        ) VALUES 
                                                        (
                                                              @RegistroComanda
                                                            , @CodigoItem
                                                            , @RegistroMercadoria
                                                        );
                                                    SELECT LAST_INSERT_ID();",
                        new
                        {
                            RegistroComanda = item.RegistroComanda,
                            CodigoItem = item.CodigoItem,
                            RegistroMercadoria = mercadoriaAdicional.RegistroMercadoria,
                        },
                        transaction);
                }
            }

            // Observations likewise store only the observation code against the comanda and the
            // new item key.
            if (item.ListaObservacoes.Any())
            {
                foreach (var observacao in item.ListaObservacoes)
                {
                    await con.ExecuteAsync(
                        @"INSERT INTO ComandasItensObservacoes 
                                                        (
                                                              RegistroComanda
                                                            , RegistroItem
                                                            , RegistroObservacao
                                                        ) VALUES 
                                                        (
                                                              @RegistroComanda
                                                            , @CodigoItem
                                                            , @CodigoObservacao
                                                        );
                                                    SELECT LAST_INSERT_ID();",
                        new
                        {
                            RegistroComanda = item.RegistroComanda,
                            CodigoItem = item.CodigoItem,
                            CodigoObservacao = observacao.CodigoObservacao,
                        },
                        transaction);
                }
            }

            // If an earlier insert throws, this line is not reached and the transaction is never
            // committed.
            transaction.Commit();
        }

    }
}
