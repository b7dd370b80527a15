/*
 * SQL text for listing non-deleted observations: all of them, or those linked to a merchandise
 * size, to a category, or to both. The filtered lists are sorted by name.
 */
namespace AlveTra.API.Infra.Data.Queries.Produto
{
    public class ObservacaoQuery
    {
        /// <summary>
        /// Returns every observation not marked deleted, unsorted.
        /// </summary>
        public const string LISTAR = "SELECT CodigoObservacao, NomeObservacao FROM Observacoes WHERE DataHoraExclusao IS NULL";

        public const string LISTAR_POR_MERCADORIA = @"SELECT o.CodigoObservacao
                                                            , o.NomeObservacao
                                                           
                                                    FROM Observacoes AS o
                                                    WHERE o.DataHoraExclusao IS NULL AND o.CodigoObservacao IN 
                                                        (
                                                            SELECT DISTINCT mo.RegistroObservacao FROM MercadoriasObservacoes AS mo
                                                            WHERE mo.RegistroMercadoria = @registroMercadoria AND mo.RegistroMercadoriaTamanho = @registroTamanho
                                                        )
                                                    ORDER BY o.NomeObservacao";

        /// <summary>
        /// Returns observations linked to the category in CategoriasObservacoes, sorted by name.
        /// </summary>
        public const string LISTAR_POR_CATEGORIA = @"SELECT o.CodigoObservacao, o.NomeObservacao                                                           
                                                     FROM Observacoes AS o
                                                     WHERE o.DataHoraExclusao IS NULL 
                                                        AND o.CodigoObservacao IN 
						                                    (
							                                    SELECT DISTINCT co.RegistroObservacao FROM CategoriasObservacoes AS co
							                                    WHERE co.RegistroCategoria = @registroCategoria
						                                    )
					                                 ORDER BY o.NomeObservacao";


        /// <summary>
        /// Combines LISTAR_POR_MERCADORIA and LISTAR_POR_CATEGORIA for one merchandise, size and
        /// category. UNION drops duplicate rows, so an observation linked both to the merchandise
        /// and to its category appears once, and the final ORDER BY sorts the combined list. All
        /// three parameters must be supplied.
        /// </summary>
        public const string LISTAR_POR_CODIGOS = @"SELECT o.CodigoObservacao, o.NomeObservacao
                                                     FROM Observacoes AS o
                                                     WHERE o.DataHoraExclusao IS NULL AND o.CodigoObservacao IN 
	                                                    (
		                                                    SELECT DISTINCT mo.RegistroObservacao FROM MercadoriasObservacoes AS mo
		                                                    WHERE mo.RegistroMercadoria = @registroMercadoria AND mo.RegistroMercadoriaTamanho = @registroTamanho
	                                                    )
	                                                    UNION
	                                            (SELECT o.CodigoObservacao, o.NomeObservacao                                                           
		                                            FROM Observacoes AS o
		                                            WHERE o.DataHoraExclusao IS NULL 
			                                        AND o.CodigoObservacao IN 
				                                        (
					                                        SELECT DISTINCT co.RegistroObservacao FROM CategoriasObservacoes AS co
					                                        WHERE co.RegistroCategoria = @registroCategoria
				                                        ))
	                                                ORDER BY NomeObservacao";

    }
}
