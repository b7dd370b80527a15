/*
 * Holds the SQL text for comanda items in ComandasItens and for their three child tables:
 * complements, extra mercadorias and observations. Writes happen in two stages. INSERIR adds the
 * item row and returns the id MySQL generated for it. The child inserts then take @RegistroComanda
 * and @CodigoItem and store the item code as RegistroItem, so a child row points at its parent
 * through the RegistroComanda plus RegistroItem pair; LISTAR_MERCADORIAS_ADICIONAIS joins on
 * exactly that pair. EXCLUIR never removes a row: it stamps DataHoraExclusao, and the listings
 * that keep only rows where DataHoraExclusao IS NULL then leave the item out. Parameter names in
 * each string must match the names the caller binds.
 */
namespace AlveTra.API.Infra.Data.Queries.Venda.Comandas
{
    public static class ComandaItemQuery
    {         
        /// <summary>
        /// Returns every item that has not been excluded, across all comandas, with the highest
        /// CodigoItem first. The three LEFT JOINs keep an item even when its Mercadorias or
        /// Usuarios row is missing; the joined name is then null. NomeUsuarioExclusao is null
        /// whenever RegistroUsuarioExclusao is null, because the ue join then finds no user.
        /// Acrescimo is not selected.
        /// </summary>
        public const string LISTAR_COMANDAS_ABERTAS = @"SELECT ci.RegistroComanda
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
                                                    WHERE ci.DataHoraExclusao is null ORDER BY CodigoItem DESC";
        
        public const string LISTAR_POR_COMANDA = @"SELECT ci.RegistroComanda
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
        

        /// <summary>
        /// Has the same columns, joins, filter and ordering as LISTAR_COMANDAS_ABERTAS: live items
        /// of all comandas, highest CodigoItem first, without Acrescimo. Example: items 7 (live), 8
        /// (excluded) and 9 (live) come back in the order 9, 7.
        /// </summary>
        public const string LISTAR = @"SELECT ci.RegistroComanda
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
                                                    WHERE ci.DataHoraExclusao IS NULL ORDER BY CodigoItem DESC";


        /// <summary>
        /// Lists every complement link for every item of every comanda, with no filter, so the
        /// caller must match rows to items by the RegistroComanda and RegistroItem pair.
        /// NomeComplemento and ValorComplemento come from the Complementos table through the LEFT
        /// JOIN and are null when no Complementos row matches. They are not the ValorComplemento
        /// that INSERIR_COMPLEMENTOS stores on the link row; LISTAR_COMPLEMENTOS_POR_ITEM reads
        /// that stored value instead. RegistroComplemento is aliased CodigoComplemento, the name
        /// INSERIR_COMPLEMENTOS binds.
        /// </summary>
        public const string LISTAR_COMPLEMENTOS = @"SELECT ic.RegistroComanda
                                                            , ic.RegistroItem
                                                            , ic.RegistroComplemento AS CodigoComplemento
                                                            , ic.isCobrado
                                                            , c.NomeComplemento
                                                            , c.ValorComplemento
                                                            , ic.Quantidade 
                                                    FROM ComandasItensComplementos AS ic
                                                    LEFT JOIN Complementos AS c ON c.CodigoComplemento = ic.RegistroComplemento";


        /// <summary>
        /// Lists the extra mercadorias attached to items, across all comandas. The second LEFT JOIN
        /// finds the parent item by RegistroComanda plus CodigoItem = RegistroItem and contributes
        /// only its RegistroTamanho, so each extra carries the size of the item it belongs to. If
        /// that parent row is absent, RegistroTamanho comes back null. Rows whose parent item was
        /// excluded are not filtered out.
        /// </summary>
        public const string LISTAR_MERCADORIAS_ADICIONAIS = @"SELECT im.RegistroComanda
                                                                    , im.RegistroItem
                                                                    , im.RegistroMercadoria
                                                                    , m.NomeMercadoria
                                                                    , i.RegistroTamanho
                                                            FROM ComandasItensMercadorias AS im
                                                            LEFT JOIN Mercadorias m ON m.CodigoMercadoria = im.RegistroMercadoria
                                                            LEFT JOIN ComandasItens i ON i.RegistroComanda = im.RegistroComanda
                                                                AND i.CodigoItem = im.RegistroItem";

        
        /// <summary>
        /// Returns all observation links for all items, with RegistroObservacao aliased
        /// CodigoObservacao, the parameter name INSERIR_OBSERVACOES uses. Because the join is LEFT,
        /// NomeObservacao is null when no Observacoes row matches.
        /// </summary>
        public const string LISTAR_OBSERVACOES = @"SELECT io.RegistroComanda
                                                        , io.RegistroItem
                                                        , io.RegistroObservacao AS CodigoObservacao
                                                        , o.NomeObservacao
                                                FROM ComandasItensObservacoes AS io
                                                LEFT JOIN Observacoes AS o ON o.CodigoObservacao = io.RegistroObservacao";


        public const string INSERIR = @" INSERT INTO ComandasItens 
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
                                            SELECT LAST_INSERT_ID();";

        public const string INSERIR_COMPLEMENTOS = @"INSERT INTO ComandasItensComplementos 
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
                                                    SELECT LAST_INSERT_ID();";

        public const string INSERIR_OBSERVACOES = @"INSERT INTO ComandasItensObservacoes 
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
                                                    SELECT LAST_INSERT_ID();";


        public const string INSERIR_ADICIONAIS = @"INSERT INTO ComandasItensMercadorias 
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
                                                    SELECT LAST_INSERT_ID();";

        /// <summary>
        /// Soft delete: stamps the exclusion time and user on the one item matching the comanda
        /// plus item pair, and leaves the row and its child rows in place. After it runs, LISTAR
        /// and LISTAR_COMANDAS_ABERTAS stop returning the item and VERIFICAR_ITEM no longer matches
        /// it. LISTAR_POR_COMANDA still shows it, with NomeUsuarioExclusao filled. Running it again
        /// overwrites the earlier stamp; an unknown pair changes no row.
        /// </summary>
        public const string EXCLUIR = @"UPDATE ComandasItens SET DataHoraExclusao = @dataExclusao, RegistroUsuarioExclusao = @registroUsuario
                                        WHERE RegistroComanda = @codigoComanda AND CodigoItem = @codigoItem ";

        public const string VERIFICAR_ITEM_UUID = "SELECT COUNT(*) FROM ComandasItens WHERE IdComandaGarcom = @Uuid";
        
        /// <summary>
        /// Looks for a live item in the same comanda with the same mercadoria, size, user,
        /// quantity, DataHoraItem, Observacao and Acrescimo that is not an IsMaisUm row (IsMaisUm
        /// null or 0). Every comparison uses =, so a NULL on either side of Observacao or Acrescimo
        /// makes the row fail to match. Example: an item inserted with Quantidade 2 is found only
        /// when 2 and the exact same DataHoraItem are passed.
        /// </summary>
        public const string VERIFICAR_ITEM =        @"SELECT i.RegistroComanda 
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
                                                    AND i.Observacao = @Observacao
                                                    AND (i.IsMaisUm IS NULL OR i.IsMaisUm = 0) 
                                                    AND i.Acrescimo = @Acrescimo
                                                    AND i.DataHoraExclusao IS NULL";

        /// <summary>
        /// Returns the complement codes, quantities and the ValorComplemento stored on the link
        /// rows of one item, keyed by RegistroComanda and RegistroItem, with no joins for names.
        /// </summary>
        public const string LISTAR_COMPLEMENTOS_POR_ITEM = @"SELECT RegistroComplemento, Quantidade, ValorComplemento 
                                        FROM comandasitenscomplementos 
                                        WHERE RegistroComanda = @RegistroComanda 
                                        AND RegistroItem = @RegistroItem;";

        /// <summary>
        /// Returns only the RegistroMercadoria codes of one item's extras, keyed by the comanda
        /// plus item pair.
        /// </summary>
        public const string LISTAR_MERCADORIAS_ADICIONAIS_POR_ITEM = @"SELECT RegistroMercadoria FROM comandasitensmercadorias
                                        WHERE RegistroComanda = @RegistroComanda 
                                        AND RegistroItem = @RegistroItem;";

        /// <summary>
        /// Returns only the RegistroObservacao codes of one item, keyed by the comanda plus item
        /// pair; an item with no observations yields no rows.
        /// </summary>
        public const string LISTAR_OBSERVACOES_POR_ITEM = @"SELECT RegistroObservacao FROM comandasitensobservacoes
                                        WHERE RegistroComanda = @RegistroComanda 
                                        AND RegistroItem = @RegistroItem;";
    }
}
