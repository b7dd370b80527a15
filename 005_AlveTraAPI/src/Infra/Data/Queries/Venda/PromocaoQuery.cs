/*
 * Holds SQL that loads the promotions not marked deleted, and as two further lists their day rows
 * and product rows, limited to those same promotions.
 */
namespace AlveTra.API.Infra.Data.Queries.Venda
{
    public static class PromocaoQuery
    {
        public const string LISTAR = @"SELECT * FROM Promocoes WHERE DataHoraExclusao IS NULL";

        /// <summary>
        /// The IN subquery repeats LISTAR's filter, so children of deleted promotions are left out.
        /// </summary>
        public const string LISTAR_DIAS = @"SELECT * FROM PromocoesDias 
                                            WHERE RegistroPromocao IN 
                                                (SELECT CodigoPromocao FROM Promocoes WHERE DataHoraExclusao IS NULL)";

        public const string LISTAR_MERCADORIAS = @"SELECT * FROM PromocoesMercadorias 
                                WHERE RegistroPromocao IN 
                                    (SELECT CodigoPromocao FROM Promocoes WHERE DataHoraExclusao IS NULL)";
    }
}
