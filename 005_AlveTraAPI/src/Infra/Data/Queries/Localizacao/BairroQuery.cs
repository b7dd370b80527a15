/*
 * Holds SQL for neighbourhood delivery data and the check of a user's mobile delivery permission.
 */
namespace AlveTra.API.Infra.Data.Queries.Localizacao
{
    public static class BairroQuery
    {
        /// <summary>
        /// Only enabled neighbourhoods, sorted by name; the LEFT JOIN keeps a neighbourhood whose
        /// city row is missing, returning NULL as RegistroCidade.
        /// </summary>
        public const string LISTAR = @"SELECT b.NomeBairro
                                                        , b.ValorTaxaEntregaDelivery
                                                        , b.isHabilitado
                                                        , c.CodigoCidade AS RegistroCidade 
                                                FROM Bairros AS b  
                                                LEFT JOIN Cidades AS c ON b.RegistroCidade = c.CodigoCidade 
                                                WHERE b.isHabilitado = 1
                                                ORDER BY b.NomeBairro ASC;";

        /// <summary>
        /// Returns no row when the user has no 'Deliverys' entry for the 'Mobile' module.
        /// </summary>
        public const string VERIFICAR_PERMISSAO = @"SELECT isVisualizar as isDeliveries
                                FROM permissoesmenu
                                WHERE RegistroUsuario = @registroUsuario
                                AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys'";
    }
}
