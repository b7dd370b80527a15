/*
 * SQL text for reading merchandise: lists with base stock, sizes, complements, stock for one size,
 * candidates for additional merchandise, and prices per category. Most of these queries filter out
 * rows marked deleted through DataHoraExclusao, and the no-size stock row is the one whose
 * RegistroTamanho is the empty string. The statements use named parameters such as @mercadoria,
 * @tamanho, @categoria, @tabelaPreco, @grupo and @registroCategoria, and the caller must supply
 * them by those names.
 */
namespace AlveTra.API.Infra.Data.Queries.Produto
{
    public class MercadoriaQuery
    {
        /// <summary>
        /// Returns non-deleted merchandise with the stock of its no-size row. The INNER JOIN drops
        /// any merchandise that has no MercadoriasEstoque row with RegistroTamanho ''.
        /// ConsiderarComplementosMerc comes back under the name isConsiderarComplementos.
        /// </summary>
        public const string LISTAR = @"SELECT m.CodigoMercadoria
                                            , m.NomeMercadoria
                                            , m.RegistroCategoria
                                            , m.CodigoPesquisa
                                            , m.DescricaoMercadoria
                                            , m.ExibirCardapio
                                            , m.ComercializavelDelivery
                                            , m.isControlarEstoque
                                            , m.ConsiderarComplementosMerc AS isConsiderarComplementos
                                            , e.Estoque
                                            , m.isAlterarPrecoManualmente  
                                    FROM Mercadorias AS m
                                    INNER JOIN MercadoriasEstoque AS e
                                        ON e.RegistroMercadoria = m.CodigoMercadoria AND e.RegistroTamanho = ''
                                    WHERE m.DataHoraExclusao IS NULL";


        /// <summary>
        /// Returns the same rows as LISTAR plus ImagemMercadoria. Here ConsiderarComplementosMerc
        /// keeps its own column name, so the result column is named differently from LISTAR.
        /// </summary>
        public const string LISTAR_COM_IMAGENS = @"SELECT m.CodigoMercadoria
                                            , m.NomeMercadoria
                                            , m.RegistroCategoria
                                            , m.CodigoPesquisa
                                            , m.DescricaoMercadoria
                                            , m.ExibirCardapio
                                            , m.ComercializavelDelivery
                                            , m.isControlarEstoque
                                            , m.ImagemMercadoria
                                            , m.ConsiderarComplementosMerc
                                            , e.Estoque
                                            , m.isAlterarPrecoManualmente  
                                    FROM Mercadorias AS m
                                    INNER JOIN MercadoriasEstoque AS e
                                        ON e.RegistroMercadoria = m.CodigoMercadoria AND e.RegistroTamanho = ''
                                    WHERE m.DataHoraExclusao IS NULL";


        /// <summary>
        /// Returns one row per non-deleted size, with that size's own stock (matched by
        /// RegistroTamanho = CodigoTamanho) and the parent's isControlarEstoque. Sizes without a
        /// stock row are left out. Only the size's DataHoraExclusao is checked, not the
        /// merchandise's.
        /// </summary>
        public const string LISTAR_TAMANHOS = @"SELECT t.*, e.Estoque, m.isControlarEstoque
                                                FROM MercadoriasTamanhos as t
                                                INNER JOIN mercadorias m on m.CodigoMercadoria = t.RegistroMercadoria
                                                INNER JOIN MercadoriasEstoque AS e ON t.RegistroMercadoria = e.RegistroMercadoria AND e.RegistroTamanho = t.CodigoTamanho Where t.DataHoraExclusao is null";

        /// <summary>
        /// Returns one row per pair of a merchandise complement type and a complement of that type.
        /// The LEFT JOIN keeps a type with no complements as a single row whose RegistroComplemento
        /// is NULL. No deletion filter is applied.
        /// </summary>
        public const string LISTAR_COMPLEMENTOS = @"SELECT mt.*, c.CodigoComplemento as RegistroComplemento
                                                    FROM MercadoriasTiposComplementos AS mt 
                                                    LEFT JOIN Complementos AS c ON mt.RegistroTipoComplemento = c.RegistroTipoComplemento";

        public const string OBTER_ESTOQUE = @"SELECT e.*, m.isControlarEstoque
                                              FROM mercadoriasestoque e
                                              INNER JOIN mercadorias m on m.CodigoMercadoria = e.RegistroMercadoria
                                              WHERE  RegistroMercadoria = @mercadoria AND RegistroTamanho = @tamanho";


        public const string LISTAR_ADICIONAIS = @"SELECT m.CodigoMercadoria, m.NomeMercadoria, tpm.Preco, 
                                                    c.isConsiderarPromocoesMercadoriasAdicionais 
                                                FROM Mercadorias AS m
                                                INNER JOIN Categorias AS c ON c.CodigoCategoria = m.RegistroCategoria
                                                INNER JOIN MercadoriasTamanhos AS mt ON mt.RegistroMercadoria = m.CodigoMercadoria 
                                                    AND mt.CodigoTamanho = @tamanho AND mt.DataHoraExclusao is null
                                                INNER JOIN TabelasPrecoMercadorias AS tpm ON tpm.RegistroTabelaPreco = @tabelaPreco 
                                                    AND tpm.RegistroMercadoria = m.CodigoMercadoria and tpm.RegistroTamanho = @tamanho
                                                WHERE m.RegistroCategoria = @categoria 
                                                    AND m.CodigoMercadoria <> @mercadoria 
                                                    AND m.DataHoraExclusao is null AND tpm.Preco > 0
                                                    AND mt.CodigoTamanho IN (
                                                        SELECT CodigoTamanho FROM categoriastamanhos where RegistroCategoria = @categoria and QuantidadeMaximaMercadoriasAdicionais > 0
                                                    )";


        public const string LISTAR_ADICIONAIS_POR_GRUPO = @"SELECT m.CodigoMercadoria, m.NomeMercadoria, tpm.Preco, 
                                                    c.isConsiderarPromocoesMercadoriasAdicionais 
                                                FROM Mercadorias AS m
                                                INNER JOIN Categorias AS c ON c.CodigoCategoria = m.RegistroCategoria
                                                INNER JOIN MercadoriasTamanhos AS mt ON mt.RegistroMercadoria = m.CodigoMercadoria 
                                                    AND mt.CodigoTamanho = @tamanho AND mt.DataHoraExclusao is null
                                                INNER JOIN TabelasPrecoMercadorias AS tpm ON tpm.RegistroTabelaPreco = @tabelaPreco 
                                                    AND tpm.RegistroMercadoria = m.CodigoMercadoria and tpm.RegistroTamanho = @tamanho
                                                WHERE m.RegistroCategoria IN (
	                                                SELECT CodigoCategoria FROM Categorias WHERE RegistroGrupo = @grupo AND 
                                                        DataHoraExclusao IS NULL 
                                                    )
                                                    AND mt.CodigoTamanho IN (
                                                        SELECT CodigoTamanho FROM categoriastamanhos where RegistroCategoria = @categoria and QuantidadeMaximaMercadoriasAdicionais > 0
                                                    )
                                                    AND m.CodigoMercadoria <> @mercadoria 
                                                    AND m.DataHoraExclusao is null AND tpm.Preco > 0";

        /// <summary>
        /// Returns the maximum number of additionals for one category and size. It yields no row
        /// when the pair is not configured, and a zero here makes both additional-merchandise
        /// queries return nothing.
        /// </summary>
        public const string OBTER_QTD_ADICIONAL = @"SELECT QuantidadeMaximaMercadoriasAdicionais 
                                                    FROM CategoriasTamanhos WHERE RegistroCategoria = @categoria 
                                                    AND CodigoTamanho = @tamanho";


        public const string LISTAR_POR_CATEGORIA = @"SELECT tpm.RegistroTabelaPreco, 
                                    m.NomeMercadoria, 
                                    m.CodigoPesquisa, 
                                    m.DescricaoMercadoria,
                                    m.RegistroCategoria,
                                    tpm.RegistroMercadoria as CodigoMercadoria, 
                                    tpm.RegistroTamanho, 
                                    tpm.Preco,
			                        m.isControlarEstoque,
                            IFNULL(e.Estoque, 0.000) AS Estoque
                    FROM Mercadorias as m
                    LEFT JOIN TabelasPrecoMercadorias AS tpm on m.CodigoMercadoria = tpm.RegistroMercadoria
			        left JOIN MercadoriasEstoque as e on e.RegistroMercadoria = tpm.RegistroMercadoria and tpm.RegistroTamanho = e.RegistroTamanho
                    INNER JOIN TabelasPreco AS tp on tpm.RegistroTabelaPreco = tp.CodigoTabelaPreco
                    WHERE  m.RegistroCategoria = @registroCategoria 
                    and tp.DataHoraExclusao is null";


    }
}
