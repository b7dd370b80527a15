/*
 * Holds SQL that loads categories not marked deleted, plus their sizes, complement type links and
 * observations as separate lists keyed by category.
 */
namespace AlveTra.API.Infra.Data.Queries.Produto
{
    public static class CategoriaQuery
    {
        /// <summary>
        /// Returns display and behaviour flags plus RegistroGrupo; rows are unordered even though
        /// OrdemExibicao is selected.
        /// </summary>
        public const string LISTAR = @"SELECT c.CodigoCategoria
                                            , c.NomeCategoria
                                            , c.isPersonalizavel
                                            , c.DataHoraExclusao
                                            , c.Imagem
                                            , c.OrdemExibicao
                                            , c.isOcultarObservacaoCliente
                                            , c.isConsiderarPromocoesMercadoriasAdicionais
                                            , c.isPrevisaoEstoque
                                            , c.RegistroGrupo 
                                    FROM Categorias AS c
                                    WHERE c.DataHoraExclusao IS NULL";

        /// <summary>
        /// Covers the sizes of every category, deleted ones included, since nothing joins back to
        /// Categorias; QuantidadeMaximaMercadoriasAdicionais comes back under the shorter name
        /// QuantidadeMaximaAdicional.
        /// </summary>
        public const string LISTAR_TAMANHOS = @"SELECT ct.RegistroCategoria
                                                        , ct.CodigoTamanho
                                                        , ct.PrecoMercadoriaAdicional
                                                        , ct.isMercadoriaAdicional
                                                        , ct.QuantidadeMaximaMercadoriasAdicionais AS QuantidadeMaximaAdicional
                                                FROM CategoriasTamanhos AS ct";

        /// <summary>
        /// SELECT * returns whatever columns the link table has, so a column added there changes
        /// the row shape here as well.
        /// </summary>
        public const string LISTAR_COMPLEMENTOS = @"SELECT * FROM CategoriasTiposComplementos";

        public const string LISTAR_OBSERVACOES = @"SELECT * FROM CategoriasObservacoes";
    }
}
