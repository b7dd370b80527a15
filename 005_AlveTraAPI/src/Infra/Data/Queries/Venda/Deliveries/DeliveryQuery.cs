/*
 * Holds the SQL text for delivery orders in Deliverys, their items in DeliverysItens, and three
 * child tables for complements, observations and extra mercadorias. INSERIR returns the id MySQL
 * generated for the new delivery. Items take their CodigoItem from the caller, and child rows
 * point at an item through RegistroDelivery plus RegistroItem. INATIVAR_ITENS only stamps
 * DataHoraExclusao with the server clock, so LISTAR_ITENS drops the item while
 * LISTAR_ITENS_POR_DELIVERY still returns it. Aliases in the listings (TaxaEntregaDelivery,
 * CodigoComplemento, CodigoObservacao) match parameter names the inserts bind.
 */
namespace AlveTra.API.Infra.Data.Queries.Venda.Deliveries
{
    public static class DeliveryQuery
    {
        /// <summary>
        /// The base item SELECT: item columns plus the mercadoria name and the names of the adding
        /// and excluding users, with no WHERE or ORDER BY. The same text is repeated in full at the
        /// start of LISTAR_ITENS and LISTAR_ITENS_POR_DELIVERY, so a column change has to be made
        /// in all three.
        /// </summary>
        private const string _selectItens = @"SELECT di.RegistroDelivery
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
                                            LEFT JOIN Usuarios AS ue ON di.RegistroUsuarioExclusao = ue.CodigoUsuario";
       
        /// <summary>
        /// Lists deliveries with isOnline = 0, highest CodigoDelivery first. User and entity names
        /// come through LEFT JOINs, so a missing Usuarios or Entidades row leaves the name null.
        /// Configuration row 1 is joined by constant. d.TaxaEntrega is returned under the alias
        /// TaxaEntregaDelivery, the parameter name INSERIR binds for the TaxaEntrega column.
        /// </summary>
        public const string LISTAR = @"SELECT d.CodigoDelivery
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
                                    ORDER BY d.CodigoDelivery DESC";

        /// <summary>
        /// Returns the complements of one delivery's items, with RegistroComplemento aliased
        /// CodigoComplemento to match the parameter of INSERIR_ITEM_COMPLEMENTO. ValorComplemento
        /// is read from the link row, so it is the value stored at insert time; only the name comes
        /// from Complementos.
        /// </summary>
        public const string LISTAR_ITENS_COMPLEMENTOS = @"SELECT ic.RegistroDelivery
                                                                , ic.RegistroItem
                                                                , ic.RegistroComplemento AS CodigoComplemento
                                                                , ic.isCobrado
                                                                , c.NomeComplemento
                                                                , ic.ValorComplemento
                                                                , ic.Quantidade
                                                        FROM DeliverysItensComplementos AS ic
                                                        LEFT JOIN Complementos AS c ON ic.RegistroComplemento = c.CodigoComplemento
                                                        WHERE ic.RegistroDelivery = @registroDelivery";

        /// <summary>
        /// Uses an INNER JOIN, so a link whose RegistroObservacao has no Observacoes row is left
        /// out entirely. The other child listings keep such rows and return a null name.
        /// </summary>
        public const string LISTAR_ITENS_OBSERVACOES = @"SELECT oc.RegistroDelivery
                                                                , oc.RegistroItem
                                                                , oc.RegistroObservacao AS CodigoObservacao
                                                                , o.NomeObservacao
                                                        FROM DeliverysItensObservacoes AS oc
                                                        INNER JOIN Observacoes AS o ON oc.RegistroObservacao = o.CodigoObservacao
                                                        WHERE oc.RegistroDelivery = @registroDelivery";

        public const string LISTAR_ITENS_ADICIONAIS = @"SELECT im.RegistroDelivery
                                                            , im.RegistroItem
                                                            , im.RegistroMercadoria
                                                            , m.NomeMercadoria
                                                    FROM DeliverysItensMercadorias AS im
                                                    LEFT JOIN Mercadorias AS m ON im.RegistroMercadoria = m.CodigoMercadoria
                                                    LEFT JOIN DeliverysItens AS i ON im.RegistroDelivery = i.RegistroDelivery
                                                    AND i.CodigoItem = im.RegistroItem
                                                    WHERE im.RegistroDelivery = @registroDelivery";

        /// <summary>
        /// Returns the live items of every delivery. There is no ORDER BY, so the row order is not
        /// fixed.
        /// </summary>
        public const string LISTAR_ITENS = @"SELECT di.RegistroDelivery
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
                                            WHERE di.DataHoraExclusao IS NULL";

        /// <summary>
        /// Returns all items of one delivery, excluded ones included, highest CodigoItem first. An
        /// item stamped by INATIVAR_ITENS comes back with DataHoraExclusao and NomeUsuarioExclusao
        /// set. Example: items 1, 2 and 3, with 2 inactivated, return in the order 3, 2, 1, and
        /// only row 2 has an exclusion user.
        /// </summary>
        public const string LISTAR_ITENS_POR_DELIVERY = @"SELECT di.RegistroDelivery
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
                                                        WHERE di.RegistroDelivery = @registroDelivery ORDER BY di.CodigoItem DESC";

        /// <summary>
        /// Counts the deliveries whose RegistroPedidoZTR equals the parameter; 0 means no delivery
        /// holds that value.
        /// </summary>
        public const string OBTER_QTD_POR_PEDIDO = "SELECT COUNT(*) as Quantidade FROM Deliverys WHERE RegistroPedidoZTR = @registroPedidoZTR";

        /// <summary>
        /// Returns the code back when a delivery with it exists, and no row otherwise.
        /// </summary>
        public const string OBTER_CODIGO = "SELECT CodigoDelivery FROM Deliverys WHERE CodigoDelivery = @registroDelivery";

        public const string INSERIR = @" INSERT INTO Deliverys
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
                                        ); SELECT LAST_INSERT_ID();";


        /// <summary>
        /// CodigoItem is passed by the caller, not generated. INATIVAR_ITENS and the RegistroItem
        /// of the child inserts refer to the item only through that RegistroDelivery and CodigoItem
        /// pair.
        /// </summary>
        public const string INSERIR_ITEM = @" INSERT INTO DeliverysItens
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
                                                ); SELECT LAST_INSERT_ID();";


        public const string INSERIR_ITEM_COMPLEMENTO = @"INSERT INTO DeliverysItensComplementos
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
                                                        ); SELECT LAST_INSERT_ID();";


        public const string INSERIR_ITEM_OBSERVACAO = @"INSERT INTO DeliverysItensObservacoes (RegistroDelivery, RegistroItem,RegistroObservacao) VALUES(@RegistroDelivery, @RegistroItem, @CodigoObservacao); SELECT LAST_INSERT_ID();";


        /// <summary>
        /// Links an extra mercadoria to an item through RegistroDelivery plus RegistroItem.
        /// </summary>
        public const string INSERIR_ITEM_ADICIONAL = @"INSERT INTO DeliverysItensMercadorias (RegistroDelivery, RegistroItem,RegistroMercadoria) VALUES(@RegistroDelivery, @RegistroItem, @RegistroMercadoria); SELECT LAST_INSERT_ID();";


        public const string ATUALIZAR_ENDERECO = "UPDATE Entidades SET RegistroEndereco = @registroEndereco WHERE CodigoEntidade = @RegistroEntidade";


        public const string INATIVAR_ITENS = "UPDATE DeliverysItens SET DataHoraExclusao = now(), RegistroUsuarioExclusao = @registroUsuario WHERE RegistroDelivery = @registroDelivery AND CodigoItem = @codigoItem";

    }
}
