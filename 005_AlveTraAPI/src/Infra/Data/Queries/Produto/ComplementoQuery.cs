/*
 * Holds SQL for add-on complements and their types. A complement is reached either through a
 * product and size, via MercadoriasTiposComplementos, or through a category, via
 * CategoriasTiposComplementos. In both routes the link table supplies complement types, and every
 * complement of those types that is not soft-deleted is returned. LISTAR_POR_CODIGOS merges both
 * routes into one list.
 */
namespace AlveTra.API.Infra.Data.Queries.Produto
{
    public static class ComplementoQuery
    {
        /// <summary>
        /// All complements not marked deleted, with their deletion column, in no set order.
        /// </summary>
        public const string LISTAR = @"SELECT c.CodigoComplemento
                                            , c.NomeComplemento
                                            , c.ValorComplemento
                                            , c.RegistroTipoComplemento
                                            , c.isAlterarQuantidade
                                            , c.DataHoraExclusao 
                                    FROM Complementos AS c
                                    WHERE c.DataHoraExclusao IS NULL";

        /// <summary>
        /// Types not marked deleted; the maximum count and the surcharge after that count are only
        /// returned here, for the caller to apply, and OrdemExibicao is selected but not used for
        /// ordering.
        /// </summary>
        public const string LISTAR_TIPOS = @"SELECT CodigoTipoComplemento
                                                    , NomeTipoComplemento
                                                    , QuantidadeMaximaComplementos
                                                    , AcrescimoAposQuantidadeMaximaComplementos
                                                    , OrdemExibicao 
                                            FROM TiposComplementos
                                            WHERE DataHoraExclusao IS NULL";

        /// <summary>
        /// The link row must match both the product and the size, so a type linked to this product
        /// only for another size is left out. Results are sorted by name, and unlike
        /// LISTAR_POR_CATEGORIA no type name is returned.
        /// </summary>
        public const string LISTAR_POR_MERCADORIA = @"SELECT c.CodigoComplemento
                                                            , c.NomeComplemento
                                                            , c.ValorComplemento
                                                            , c.RegistroTipoComplemento
                                                            , c.isAlterarQuantidade
                                                    FROM Complementos AS c
                                                    WHERE c.DataHoraExclusao IS NULL AND  c.RegistroTipoComplemento IN 
                                                        (
                                                            SELECT DISTINCT RegistroTipoComplemento FROM MercadoriasTiposComplementos AS mt
                                                            WHERE mt.RegistroMercadoria = @registroMercadoria AND mt.RegistroMercadoriaTamanho = @registroTamanho
                                                        )
                                                    ORDER BY c.NomeComplemento";

        /// <summary>
        /// Joins TiposComplementos to add NomeTipoComplemento, so the INNER JOIN drops a complement
        /// whose type row is missing. Example: if the category links types 3 and 5, every live
        /// complement of type 3 or 5 comes back, sorted by NomeComplemento.
        /// </summary>
        public const string LISTAR_POR_CATEGORIA = @"SELECT c.CodigoComplemento
                                                       , c.NomeComplemento
                                                       , t.NomeTipoComplemento
                                                       , c.ValorComplemento
                                                       , c.RegistroTipoComplemento
                                                       , c.isAlterarQuantidade
                                               FROM Complementos AS c
                                               INNER JOIN TiposComplementos AS t 
                                                    ON t.CodigoTipoComplemento = c.RegistroTipoComplemento
                                               WHERE c.DataHoraExclusao IS NULL
															AND c.RegistroTipoComplemento IN 
                                                   (
                                                       SELECT DISTINCT ct.RegistroTipoComplemento FROM CategoriasTiposComplementos AS ct
                                                       WHERE ct.RegistroCategoria = @registroCategoria 
                                                   )
                                               ORDER BY c.NomeComplemento";

        public const string LISTAR_POR_CODIGOS = @"SELECT c.CodigoComplemento
		                                                , c.NomeComplemento
                                                        , t.NomeTipoComplemento
		                                                , c.ValorComplemento
		                                                , c.RegistroTipoComplemento
		                                                , c.isAlterarQuantidade
                                                   FROM Complementos AS c
                                                   INNER JOIN TiposComplementos AS t 
                                                       ON t.CodigoTipoComplemento = c.RegistroTipoComplemento
                                                       WHERE c.DataHoraExclusao IS NULL AND  c.RegistroTipoComplemento IN 
	                                                    (
		                                                    SELECT DISTINCT RegistroTipoComplemento FROM MercadoriasTiposComplementos AS mt
		                                                    WHERE mt.RegistroMercadoria = @registroMercadoria AND mt.RegistroMercadoriaTamanho = @registroTamanho
	                                                    )
                                                    UNION
                                                (SELECT c.CodigoComplemento
		                                               , c.NomeComplemento
                                                       , t.NomeTipoComplemento
		                                               , c.ValorComplemento
		                                               , c.RegistroTipoComplemento
		                                               , c.isAlterarQuantidade
                                               FROM Complementos AS c
                                                    INNER JOIN TiposComplementos AS t 
                                                   ON t.CodigoTipoComplemento = c.RegistroTipoComplemento
                                               WHERE c.DataHoraExclusao IS NULL
		                                            AND c.RegistroTipoComplemento IN 
	                                               (
		                                               SELECT DISTINCT ct.RegistroTipoComplemento FROM CategoriasTiposComplementos AS ct
		                                               WHERE ct.RegistroCategoria = @registroCategoria
	                                               ))
                                               ORDER BY NomeComplemento";


    }
}
