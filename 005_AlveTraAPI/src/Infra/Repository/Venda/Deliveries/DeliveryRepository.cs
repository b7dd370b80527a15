/*
 * Reads and writes delivery orders and their items through Dapper on one shared DbSession
 * connection, using MySQL's LAST_INSERT_ID and now(). Listing loads the offline deliveries, then
 * every live item in one query, and works out each delivery's subtotal and item count in memory.
 * Saving reuses an existing delivery code or inserts a new header, can point the customer entity
 * at a new address, and in the item overload appends numbered items with their complements, extra
 * goods and notes, all in one transaction that is rolled back and rethrown on failure. Items are
 * removed by soft delete. Each public method wraps its work in using on the shared session.
 */
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Utils;
using AlveTra.API.Domain.Venda.Comandas;
using AlveTra.API.Domain.Venda.Deliveries;
using AlveTra.API.Infra.Data;
using Dapper;


namespace AlveTra.API.Infra.Repository.Venda.Deliveries
{
    /// <summary>
    /// An item is identified by the pair of its delivery code and CodigoItem. The complement,
    /// extra-goods and note tables point to an item through RegistroDelivery plus RegistroItem, so
    /// item numbering within a delivery must stay unique.
    /// </summary>
    public class DeliveryRepository : IDeliveryRepository
    {
        /// <summary>
        /// Used to log save failures and the start of each item insert.
        /// </summary>
        private readonly ILogger<Comanda> _logger;
        /// <summary>
        /// One session serves every method. Each public method disposes it through its using block.
        /// </summary>
        private readonly DbSession _session;
        public DeliveryRepository(DbSession session, ILogger<Comanda> logger)
        {
            _logger = logger;
            _session = session;
        }

        /// <summary>
        /// Returns the offline deliveries, newest code first, each with Subtotal and
        /// QuantidadeItens filled in from the item list.
        /// </summary>
        public async Task<IEnumerable<Delivery>> ListarAsync()
        {
            using (_session)
            {
                // Only rows with isOnline = 0 are read. User and entity come from left joins, so a
                // delivery with no matching user or entity still appears with null names. The
                // configuration join uses the fixed key 1, so that one configuration row is joined
                // to every delivery.
                var deliveries = await _session.Connection
                        .QueryAsync<Delivery>(@"SELECT d.CodigoDelivery
                                            , d.DataHoraDelivery
                                            , d.RegistroUsuario
                                            , c.TaxaEntregaDelivery
                                            , u.NomeUsuario
                                            , d.RegistroEntidade
                                            , e.NomeEntidade
                                            , d.ValorTroco
                                            , d.HoraEntrega
                                            , d.RegistroFormaPagamento
                                            , d.RegistroOperadora
                                            , d.NomeEndereco
                                            , d.Bairro
                                            , d.Numero
                                            , d.Complemento
                                            , d.TaxaEntrega AS TaxaEntregaDelivery
                                    FROM Deliverys AS d
                                    LEFT JOIN Usuarios AS u ON d.RegistroUsuario = u.CodigoUsuario
                                    LEFT JOIN Entidades AS e ON d.RegistroEntidade = e.CodigoEntidade
                                    LEFT JOIN Configuracoes AS c ON c.CodigoConfiguracao = 1
                                    WHERE d.isOnline = 0
                                    GROUP BY d.CodigoDelivery, d.DataHoraDelivery, d.RegistroUsuario,
                                            u.NomeUsuario, d.RegistroEntidade, e.NomeEntidade 
                                    ORDER BY d.CodigoDelivery DESC");

                // Guards against a null result so the Select below always has a sequence to
                // project.
                deliveries = deliveries ?? Array.Empty<Delivery>();

                // With the default argument this loads every non-excluded item of every delivery
                // in a single query. Their complement, extra-goods and note lists are not loaded,
                // and the totals below do not need them.
                var itens = await ListarItensAsync();

                // The Select is deferred. The lambda runs when the caller enumerates the result,
                // and each enumeration recomputes and overwrites the totals from the item list
                // already in memory, with no further queries.
                return deliveries.Select(d =>
                {
                    // Each item adds Quantidade times Preco plus its Acrescimo. For example, items
                    // (2 × 10.00 + 1.50) and (1 × 8.00 + 0) give 29.50.
                    d.Subtotal = itens.Where(x => x.RegistroDelivery == d.CodigoDelivery).Sum(x => (x.Quantidade * x.Preco) + x.Acrescimo);
                    // The delivery discount is subtracted and the delivery fee added. With the
                    // 29.50 above, a discount of 3.00 and a fee of 5.00, Subtotal becomes 31.50.
                    d.Subtotal = d.Subtotal - d.Desconto + d.TaxaEntregaDelivery;
                    // This counts item rows, not units. An item with Quantidade 3 adds 1 here.
                    d.QuantidadeItens = itens.Count(x => x.RegistroDelivery == d.CodigoDelivery);
                    return d;
                });
            }
        }

        /// <summary>
        /// Counts the deliveries linked to the given external order code. Zero means none yet
        /// references it, and more than one row can match.
        /// </summary>
        public async Task<int> ObterQtdPedidosPorCodigoOnlineAsync(int registroPedidoZTR)
        {
            using (_session)
            {
                return await _session.Connection.QuerySingleAsync<int>(@"SELECT COUNT(*) as Quantidade FROM Deliverys WHERE RegistroPedidoZTR = @registroPedidoZTR", new { registroPedidoZTR });
            }
        }

        /// <summary>
        /// Saves a delivery header, an optional new address for its entity, and the given items. It
        /// returns the delivery code, which is new when the header was inserted.
        /// </summary>
        public async Task<int> GravarAsync(Delivery model, IList<DeliveryItem> itens, int registroEndereco)
        {
            var codigo = model.CodigoDelivery;
            // Stays 0 for a new delivery, so item numbering starts at 1.
            var ultimoCodigoItem = 0;

            using (_session)
            {
                // A positive code is treated as a possibly existing delivery and checked against
                // the table before reuse.
                if (codigo > 0)
                {
                    // QuerySingleOrDefaultAsync yields 0 when no row has that code, so an unknown
                    // code falls through to inserting a new header.
                    codigo = await _session.Connection.QuerySingleOrDefaultAsync<int>(@"SELECT CodigoDelivery FROM Deliverys WHERE CodigoDelivery = @registroDelivery",
                                                                                          new { registroDelivery = model.CodigoDelivery });
                    // Finds the highest item number already used by this delivery so the new items
                    // continue after it. This read runs before the transaction begins.
                    ultimoCodigoItem = await ObterUltimoCodigoItem(new Delivery { CodigoDelivery = codigo });
                }

                // The city and timestamp are always overwritten, whatever the caller passed. They
                // only reach the database when a new header is inserted below.
                model.RegistroCidade = Configuracao.CidadePadrao.CodigoCidade;
                model.DataHoraDelivery = Formatacao.FormatarDateTimeStr(DateTime.Now);

                // The transaction starts only after the lookups above. A failure in those reads is
                // neither logged nor rolled back by the catch below.
                var transaction = _session.Connection.BeginTransaction();
                try
                {
                    // An existing delivery keeps its stored header. No UPDATE of Deliverys is
                    // issued, so changes to its other fields in model are not saved.
                    if (codigo == 0)
                    {
                        // The model's TaxaEntregaDelivery property fills the TaxaEntrega column.
                        // LAST_INSERT_ID, run on the same connection and transaction, returns the
                        // generated code, which becomes the method's result.
                        codigo = await _session.Connection.QuerySingleAsync<int>(@" INSERT INTO Deliverys
                                        (
                                              DataHoraDelivery
                                            , RegistroUsuario
                                            , RegistroEntidade
                                            , ValorTroco
                                            , RegistroFormaPagamento
                                            , RegistroOperadora
                                            , HoraEntrega
                                            , NomeEndereco
                                            , Bairro
                                            , Numero
                                            , Complemento
                                            , RegistroCidade
                                            , TaxaEntrega
                                        )
                                        VALUES
                                        (
                                              @DataHoraDelivery
                                            , @RegistroUsuario
                                            , @RegistroEntidade
                                            , @ValorTroco
                                            , @RegistroFormaPagamento
                                            , @RegistroOperadora
                                            , @HoraEntrega
                                            , @NomeEndereco
                                            , @Bairro
                                            , @Numero
                                            , @Complemento
                                            , @RegistroCidade
                                            , @TaxaEntregaDelivery
                                        ); SELECT LAST_INSERT_ID();", model, transaction);
                    }

                    // A positive address code re-points the delivery's entity at that address.
                    // Zero or negative leaves the entity untouched.
                    if (registroEndereco > 0)
                    {
                        await _session.Connection.ExecuteAsync(@"UPDATE Entidades SET RegistroEndereco = @registroEndereco WHERE CodigoEntidade = @RegistroEntidade",
                                                                new { RegistroEntidade = model.RegistroEntidade, registroEndereco }, transaction);
                    }

                    // Items receive the final code, so for a new delivery they can only be written
                    // after the header insert. They share the transaction, so all rows commit or
                    // roll back together.
                    await InserirItensAsync(itens, codigo, transaction, ultimoCodigoItem);

                    transaction.Commit();

                    return codigo;
                }
                catch (Exception ex)
                {
                    // The error is logged, the header, address and item writes are rolled back,
                    // and throw rethrows the original exception with its stack trace.
                    _logger.LogError("Erro ao gravar delivery {@ex}", ex);
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same header and address logic as the item overload but writes no items, so it skips the
        /// highest-item lookup.
        /// </summary>
        public async Task<int> GravarAsync(Delivery delivery, int registroEndereco)
        {
            var codigo = delivery.CodigoDelivery;
            
            using (_session)
            {
                if (codigo > 0)
                {
                    codigo = await _session.Connection.QuerySingleOrDefaultAsync<int>(@"SELECT CodigoDelivery FROM Deliverys WHERE CodigoDelivery = @registroDelivery",
                                                                                          new { registroDelivery = delivery.CodigoDelivery });
                }

                // Always overwritten here as well. They only reach the database when a new header
                // is inserted.
                delivery.RegistroCidade = Configuracao.CidadePadrao.CodigoCidade;
                delivery.DataHoraDelivery = Formatacao.FormatarDateTimeStr(DateTime.Now);

                // Begun after the existence check, which therefore runs outside the transaction.
                var transaction = _session.Connection.BeginTransaction();
                try
                {
                    // An existing delivery's header row is left unchanged. Only the address update
                    // can apply to it.
                    if (codigo == 0)
                    {
                        codigo = await _session.Connection.QuerySingleAsync<int>(@" INSERT INTO Deliverys
                                        (
                                              DataHoraDelivery
                                            , RegistroUsuario
                                            , RegistroEntidade
                                            , ValorTroco
                                            , RegistroFormaPagamento
                                            , RegistroOperadora
                                            , HoraEntrega
                                            , NomeEndereco
                                            , Bairro
                                            , Numero
                                            , Complemento
                                            , RegistroCidade
                                            , TaxaEntrega
                                        )
                                        VALUES
                                        (
                                              @DataHoraDelivery
                                            , @RegistroUsuario
                                            , @RegistroEntidade
                                            , @ValorTroco
                                            , @RegistroFormaPagamento
                                            , @RegistroOperadora
                                            , @HoraEntrega
                                            , @NomeEndereco
                                            , @Bairro
                                            , @Numero
                                            , @Complemento
                                            , @RegistroCidade
                                            , @TaxaEntregaDelivery
                                        ); SELECT LAST_INSERT_ID();", delivery, transaction);
                    }

                    // Runs only for a positive address code, inside the same transaction as the
                    // header insert.
                    if (registroEndereco > 0)
                    {
                        await _session.Connection.ExecuteAsync(@"UPDATE Entidades SET RegistroEndereco = @registroEndereco WHERE CodigoEntidade = @RegistroEntidade",
                                                                new { RegistroEntidade = delivery.RegistroEntidade, registroEndereco }, transaction);
                    }

                    transaction.Commit();

                    return codigo;
                }
                catch (Exception ex)
                {
                    // Logs the error, undoes the header insert and address update, and rethrows
                    // with the original stack.
                    _logger.LogError("Erro ao gravar delivery {@ex}", ex);
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes each item and its child rows with the caller's transaction. It also sets
        /// CodigoItem, RegistroDelivery and DataHoraItem on the caller's item objects.
        /// </summary>
        private async Task InserirItensAsync(IList<DeliveryItem> itens, int codigo, System.Data.IDbTransaction transaction, int ultimoCodigoItem)
        {
            _logger.LogInformation("Inserindo itens do delivery {codigo}", codigo);

            // Holds the last number assigned, starting from the highest existing item number,
            // which is 0 when the delivery has no items yet.
            var itemIndex = ultimoCodigoItem ;

            for ( int i = 0; i < itens.Count; i++)
            {
                // Once itemIndex is positive it carries on from the previous item, and i is only
                // used while it is still 0. Starting at 0 with three items gives codes 1, 2, 3.
                // Starting at 5 gives 6, 7, 8.
                itemIndex = itemIndex > 0 ? itemIndex : i;
                var item = itens[i];
                // Numbers are one above the previous code, so they never repeat within this call
                // or collide with existing codes.
                item.CodigoItem = itemIndex + 1;
                item.RegistroDelivery = codigo;
                // Every item gets the current time as its own timestamp, even when an existing
                // delivery is being extended.
                item.DataHoraItem = Formatacao.FormatarDateTimeStr(DateTime.Now);

                // The trailing SELECT LAST_INSERT_ID() returns a value that ExecuteAsync discards.
                // The item's key is the CodigoItem set above.
                await _session.Connection.ExecuteAsync(@" INSERT INTO DeliverysItens
                                                (
                                                      RegistroDelivery
                                                    , CodigoItem
                                                    , RegistroMercadoria
                                                    , RegistroTamanho
                                                    , Quantidade
                                                    , Preco
                                                    , DataHoraItem
                                                    , RegistroUsuario
                                                    , Observacao
                                                    , Acrescimo 
                                                )
                                                VALUES
                                                (
                                                      @RegistroDelivery
                                                    , @CodigoItem
                                                    , @RegistroMercadoria
                                                    , @RegistroTamanho
                                                    , @Quantidade
                                                    , @Preco
                                                    , @DataHoraItem
                                                    , @RegistroUsuario
                                                    , @Observacao
                                                    , @Acrescimo 
                                                ); SELECT LAST_INSERT_ID();", item, transaction);

                // Any is called directly on ListaComplementos, ListaMercadoriasAdicionais and
                // ListaObservacoes, so each list must be non-null, although it may be empty.
                if (item.ListaComplementos.Any())
                {
                    foreach (var complemento in item.ListaComplementos)
                    {
                        // Each complement row is keyed by the item's delivery and code. The
                        // complement's CodigoComplemento is stored in the RegistroComplemento
                        // column.
                        await _session.Connection.ExecuteAsync(@"INSERT INTO DeliverysItensComplementos
                                                        (
                                                              RegistroDelivery
                                                            , RegistroItem
                                                            , RegistroComplemento
                                                            , isCobrado
                                                            , Quantidade
                                                            , ValorComplemento
                                                        ) 
                                                        VALUES
                                                        (
                                                              @RegistroDelivery
                                                            , @RegistroItem
                                                            , @CodigoComplemento
                                                            , @isCobrado
                                                            , @Quantidade
                                                            , @ValorComplemento
                                                        ); SELECT LAST_INSERT_ID();", new
                                                                                        {
                                                                                            item.RegistroDelivery,
                                                                                            RegistroItem = item.CodigoItem,
                                                                                            complemento.CodigoComplemento,
                                                                                            complemento.isCobrado,
                                                                                            complemento.Quantidade,
                                                                                            complemento.ValorComplemento
                                                                                        }, transaction);
                    }
                }
                // Each extra good is linked to the item by delivery code and item code, storing
                // only the good's RegistroMercadoria.
                if (item.ListaMercadoriasAdicionais.Any())
                {
                    foreach (var mercadoriaAdicional in item.ListaMercadoriasAdicionais)
                    {
                        await _session.Connection.ExecuteAsync("INSERT INTO DeliverysItensMercadorias (RegistroDelivery, RegistroItem,RegistroMercadoria) VALUES(@RegistroDelivery, @RegistroItem, @RegistroMercadoria); SELECT LAST_INSERT_ID();",
                                                     new { item.RegistroDelivery, RegistroItem = item.CodigoItem, mercadoriaAdicional.RegistroMercadoria }, transaction);
                    }
                }
                // Each note stores the note's CodigoObservacao in the RegistroObservacao column,
                // linked by delivery code and item code.
                if (item.ListaObservacoes.Any())
                {
                    foreach (var observacoes in item.ListaObservacoes)
                    {
                        await _session.Connection.ExecuteAsync("INSERT INTO DeliverysItensObservacoes (RegistroDelivery, RegistroItem,RegistroObservacao) VALUES(@RegistroDelivery, @RegistroItem, @CodigoObservacao); SELECT LAST_INSERT_ID();",
                                                     new { item.RegistroDelivery, RegistroItem = item.CodigoItem, observacoes.CodigoObservacao }, transaction);
                    }
                }

                // Carries this item's code forward so the next item takes the following number.
                itemIndex = item.CodigoItem;
            }
        }

        /// <summary>
        /// With the default 0 it returns every live item of every delivery without child lists.
        /// With a code it returns that delivery's items, including excluded ones, with their child
        /// lists attached.
        /// </summary>
        public async Task<IEnumerable<DeliveryItem>> ListarItensAsync(int registroDelivery = 0)
        {
            using (_session)
            {
                var itens = Enumerable.Empty<DeliveryItem>();
                
                // Zero acts as the "all deliveries" marker rather than a real delivery code.
                if (registroDelivery.Equals(0))
                {
                    // Only rows with no exclusion timestamp are returned. ListaComplementos,
                    // ListaMercadoriasAdicionais and ListaObservacoes are not filled in this
                    // branch.
                    itens = await _session.Connection.QueryAsync<DeliveryItem>(@"SELECT di.RegistroDelivery
                                                    , di.CodigoItem
                                                    , di.RegistroMercadoria
                                                    , m.NomeMercadoria
                                                    , di.RegistroTamanho
                                                    , di.Quantidade
                                                    , di.Preco
                                                    , di.DataHoraItem
                                                    , di.RegistroUsuario
                                                    , u.NomeUsuario
                                                    , di.RegistroUsuarioExclusao
                                                    , ue.NomeUsuario AS NomeUsuarioExclusao
                                                    , di.DataHoraExclusao
                                                    , di.Observacao
                                                    , di.Acrescimo
                                            FROM DeliverysItens AS di
                                            LEFT JOIN Mercadorias AS m ON  di.RegistroMercadoria = m.CodigoMercadoria
                                            LEFT JOIN Usuarios AS u ON  di.RegistroUsuario = u.CodigoUsuario
                                            LEFT JOIN Usuarios AS ue ON di.RegistroUsuarioExclusao = ue.CodigoUsuario
                                            WHERE di.DataHoraExclusao IS NULL");
                    return itens;
                }

                // The three child sets for the delivery are loaded first as whole lists and
                // matched to items in memory below, which avoids one query per item.
                var adicionais = await _session.Connection.QueryAsync<DeliveryItemMercadoriaAdicional>(@"SELECT im.RegistroDelivery
                                                            , im.RegistroItem
                                                            , im.RegistroMercadoria
                                                            , m.NomeMercadoria
                                                    FROM DeliverysItensMercadorias AS im
                                                    LEFT JOIN Mercadorias AS m ON im.RegistroMercadoria = m.CodigoMercadoria
                                                    LEFT JOIN DeliverysItens AS i ON im.RegistroDelivery = i.RegistroDelivery
                                                    AND i.CodigoItem = im.RegistroItem
                                                    WHERE im.RegistroDelivery = @registroDelivery", new { registroDelivery });

                var complementos = await _session.Connection.QueryAsync<DeliveryItemComplemento>(@"SELECT ic.RegistroDelivery
                                                                , ic.RegistroItem
                                                                , ic.RegistroComplemento AS CodigoComplemento
                                                                , ic.isCobrado
                                                                , c.NomeComplemento
                                                                , ic.ValorComplemento
                                                                , ic.Quantidade
                                                        FROM DeliverysItensComplementos AS ic
                                                        LEFT JOIN Complementos AS c ON ic.RegistroComplemento = c.CodigoComplemento
                                                        WHERE ic.RegistroDelivery = @registroDelivery", new { registroDelivery });

                // This uses an inner join, so a note row whose Observacoes entry no longer exists
                // is dropped. Complements and extra goods use left joins and keep such rows with a
                // null name.
                var observacoes = await _session.Connection.QueryAsync<DeliveryItemObservacao>(@"SELECT oc.RegistroDelivery
                                                                , oc.RegistroItem
                                                                , oc.RegistroObservacao AS CodigoObservacao
                                                                , o.NomeObservacao
                                                        FROM DeliverysItensObservacoes AS oc
                                                        INNER JOIN Observacoes AS o ON oc.RegistroObservacao = o.CodigoObservacao
                                                        WHERE oc.RegistroDelivery = @registroDelivery", new { registroDelivery });

                // No exclusion filter here, so soft-deleted items appear with their exclusion user
                // and timestamp. They are ordered from the highest item number down.
                itens = await _session.Connection.QueryAsync<DeliveryItem>(@"SELECT di.RegistroDelivery
                                                    , di.CodigoItem
                                                    , di.RegistroMercadoria
                                                    , m.NomeMercadoria
                                                    , di.RegistroTamanho
                                                    , di.Quantidade
                                                    , di.Preco
                                                    , di.DataHoraItem
                                                    , di.RegistroUsuario
                                                    , u.NomeUsuario
                                                    , di.RegistroUsuarioExclusao
                                                    , ue.NomeUsuario AS NomeUsuarioExclusao
                                                    , di.DataHoraExclusao
                                                    , di.Observacao
                                                    , di.Acrescimo
                                            FROM DeliverysItens AS di
                                            LEFT JOIN Mercadorias AS m ON  di.RegistroMercadoria = m.CodigoMercadoria
                                            LEFT JOIN Usuarios AS u ON  di.RegistroUsuario = u.CodigoUsuario
                                            LEFT JOIN Usuarios AS ue ON di.RegistroUsuarioExclusao = ue.CodigoUsuario
                                                        WHERE di.RegistroDelivery = @registroDelivery ORDER BY di.CodigoItem DESC", new { registroDelivery });

                // Dapper buffers query results by default, so the lists assigned in this loop stay
                // on the same item objects that are returned.
                foreach (var item in itens)
                {
                    // Matching on item code alone is enough because every child row was already
                    // limited to this delivery. Each assignment is a deferred Where over the
                    // loaded list, evaluated when read.
                    item.ListaComplementos = complementos.Where(x => x.RegistroItem == item.CodigoItem);
                    item.ListaMercadoriasAdicionais = adicionais.Where(x => x.RegistroItem == item.CodigoItem);
                    item.ListaObservacoes = observacoes.Where(x => x.RegistroItem == item.CodigoItem);
                }       

                return itens;
            }
        }

        /// <summary>
        /// Soft-deletes one item by stamping the database server's now() and the user. The row and
        /// its child rows stay in place, and the all-deliveries listing then leaves it out.
        /// </summary>
        public async Task<bool> ExcluirItemAsync(int registroDelivery, int codigoItem, int registroUsuario)
        {
            using (_session)
            {
                // Returns true when a row matched. An item that is already excluded still matches,
                // so its exclusion time and user are overwritten and the result is true.
                return await _session.Connection.ExecuteAsync(@"UPDATE DeliverysItens SET DataHoraExclusao = now(), RegistroUsuarioExclusao = @registroUsuario WHERE RegistroDelivery = @registroDelivery AND CodigoItem = @codigoItem", 
                    new { registroDelivery, codigoItem, registroUsuario }) > 0;
            }
        }

        /// <summary>
        /// Standalone form of the complement query used inside ListarItensAsync. Its left join
        /// keeps complements with no name.
        /// </summary>
        public async Task<IEnumerable<DeliveryItemComplemento>> ListarItensComplementosAsync(int registroDelivery)
        {
            using (_session)
            {
                return await _session.Connection.QueryAsync<DeliveryItemComplemento>(@"SELECT ic.RegistroDelivery
                                                                , ic.RegistroItem
                                                                , ic.RegistroComplemento AS CodigoComplemento
                                                                , ic.isCobrado
                                                                , c.NomeComplemento
                                                                , ic.ValorComplemento
                                                                , ic.Quantidade
                                                        FROM DeliverysItensComplementos AS ic
                                                        LEFT JOIN Complementos AS c ON ic.RegistroComplemento = c.CodigoComplemento
                                                        WHERE ic.RegistroDelivery = @registroDelivery", new { registroDelivery });
            }
        }

        /// <summary>
        /// Standalone form of the extra-goods query used inside ListarItensAsync, limited to one
        /// delivery.
        /// </summary>
        public async Task<IEnumerable<DeliveryItemMercadoriaAdicional>> ListarItensAdicionaisAsync(int registroDelivery)
        {
            using (_session)
            {
                return await _session.Connection.QueryAsync<DeliveryItemMercadoriaAdicional>(@"SELECT im.RegistroDelivery
                                                            , im.RegistroItem
                                                            , im.RegistroMercadoria
                                                            , m.NomeMercadoria
                                                    FROM DeliverysItensMercadorias AS im
                                                    LEFT JOIN Mercadorias AS m ON im.RegistroMercadoria = m.CodigoMercadoria
                                                    LEFT JOIN DeliverysItens AS i ON im.RegistroDelivery = i.RegistroDelivery
                                                    AND i.CodigoItem = im.RegistroItem
                                                    WHERE im.RegistroDelivery = @registroDelivery", new { registroDelivery });
            }
        }

        /// <summary>
        /// Standalone form of the note query used inside ListarItensAsync. Its inner join drops
        /// notes without a matching Observacoes row.
        /// </summary>
        public async Task<IEnumerable<DeliveryItemObservacao>> ListarItensObservacoesAsync(int registroDelivery)
        {
            using (_session)
            {
                return await _session.Connection.QueryAsync<DeliveryItemObservacao>(@"SELECT oc.RegistroDelivery
                                                                , oc.RegistroItem
                                                                , oc.RegistroObservacao AS CodigoObservacao
                                                                , o.NomeObservacao
                                                        FROM DeliverysItensObservacoes AS oc
                                                        INNER JOIN Observacoes AS o ON oc.RegistroObservacao = o.CodigoObservacao
                                                        WHERE oc.RegistroDelivery = @registroDelivery", new { registroDelivery });
            }
        }

        /// <summary>
        /// Has no using block of its own. It relies on the caller's session still being open, and
        /// GravarAsync calls it from inside its using.
        /// </summary>
        private async Task<int> ObterUltimoCodigoItem(Delivery delivery)
        {
            // Excluded items are included, so the codes of soft-deleted items count and are not
            // reused. For items 1, 2 and 5, with 2 excluded, the result is 5.
            var itens = await _session.Connection.QueryAsync<DeliveryItem>(@"SELECT di.RegistroDelivery
                                                    , di.CodigoItem
                                                    , di.RegistroMercadoria
                                                    , m.NomeMercadoria
                                                    , di.RegistroTamanho
                                                    , di.Quantidade
                                                    , di.Preco
                                                    , di.DataHoraItem
                                                    , di.RegistroUsuario
                                                    , u.NomeUsuario
                                                    , di.RegistroUsuarioExclusao
                                                    , ue.NomeUsuario AS NomeUsuarioExclusao
                                                    , di.DataHoraExclusao
                                                    , di.Observacao
                                                    , di.Acrescimo
                                            FROM DeliverysItens AS di
                                            LEFT JOIN Mercadorias AS m ON  di.RegistroMercadoria = m.CodigoMercadoria
                                            LEFT JOIN Usuarios AS u ON  di.RegistroUsuario = u.CodigoUsuario
                                            LEFT JOIN Usuarios AS ue ON di.RegistroUsuarioExclusao = ue.CodigoUsuario
                                                        WHERE di.RegistroDelivery = @registroDelivery ORDER BY di.CodigoItem DESC", new { registroDelivery = delivery.CodigoDelivery });

            // Guards against a null result before Any and Max.
            itens = itens ?? Array.Empty<DeliveryItem>();

            if (itens.Any())
            {
                // Max does not depend on the query's ORDER BY, so the highest code is returned
                // even if the order changes.
                return itens.Max(x => x.CodigoItem);
            }

            // A delivery with no items yields 0, and InserirItensAsync then numbers from 1.
            return 0;
        }
    }
}
