/*
 * Reads products for the menu, with stock, prices per price table and size, sizes, complement
 * links and additional products that can be added to an item, running SQL through Dapper on the
 * injected DbSession connection. ListarPorCategoriaAsync also consults PromocoesDAO for each row
 * and, through HasPromotion, swaps the price for a promotion valid today. The additional-product
 * queries price items from the default price table held in static configuration. Every public
 * method disposes the shared session through its using block when its query ends.
 */
using Promocao = Advanced.Domain.Entities.Cadastros.Promocao;
using Advanced.Repository.Cadastros;
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Domain.Produto.Mercadoria;
using AlveTra.API.Infra.Data;
using Dapper;
using Microsoft.AspNetCore.Http.HttpResults;
using MySqlConnector;
using System.Text;

namespace AlveTra.API.Infra.Repository.Produto.Mercadorias
{
    public class MercadoriaRepository : IMercadoriaRepository
    {
        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public MercadoriaRepository(DbSession session, ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }

        public async Task<IEnumerable<Mercadoria>> ListarAsync()  
        {
            using (_session)
            {
                // The inner join keeps only products that have a stock row with an empty
                // RegistroTamanho, and Estoque comes from that row; ConsiderarComplementosMerc is
                // aliased to isConsiderarComplementos to fill that property.
                var sql = @"SELECT m.CodigoMercadoria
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

               return await _session.Connection.QueryAsync<Mercadoria>(sql);
            }
        }

        public async Task<IEnumerable<Mercadoria>> ListarPorCategoriaAsync(int registroCategoria)
        {
            using (_session)
            {
                // Returns one row per product, price table and size, with CodigoMercadoria taken
                // from the price row. Although TabelasPrecoMercadorias is left-joined, the inner
                // join on TabelasPreco needs a price row, so products without any price entry drop
                // out, as do deleted price tables; a missing stock row gives Estoque 0 through
                // IFNULL.
                var sql = @"SELECT tpm.RegistroTabelaPreco, 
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
                    and tp.DataHoraExclusao is null and m.DataHoraExclusao is null"; 
                    
               // Dapper buffers results by default, so the objects changed in the loop below are
               // the same ones returned.
               var mercadoria = await _session.Connection.QueryAsync<Mercadoria>(sql, new {registroCategoria });

                foreach (var produto in mercadoria)
                {
                    // Each row triggers its own synchronous lookup, and a null size is passed as
                    // an empty string.
                    var promocao = PromocoesDAO.Recuperar(produto.CodigoMercadoria, produto.RegistroTamanho ?? string.Empty);

                    if (HasPromotion(promocao))
                    {
                        // aplica o novo preço
                        produto.Preco = promocao.Preco;
                    }
                }

                return mercadoria;
            }
        }

        public async Task<MercadoriaEstoque> ObterEstoqueAsync(int mercadoria, string tamanho)
        {
            using (_session)
            {
                // Joins the product to bring isControlarEstoque in with the stock row;
                // QueryFirstOrDefaultAsync returns null when no stock row exists for that product
                // and size.
                var sql = @"SELECT e.*, m.isControlarEstoque
                                              FROM mercadoriasestoque e
                                              INNER JOIN mercadorias m on m.CodigoMercadoria = e.RegistroMercadoria
                                              WHERE  RegistroMercadoria = @mercadoria AND RegistroTamanho = @tamanho"; 
                return await _session.Connection.QueryFirstOrDefaultAsync<MercadoriaEstoque>(sql, new { mercadoria, tamanho });
            }
        }

    


        public async Task<IEnumerable<MercadoriaTamanho>> ListarTamanhosAsync()
        {
            using (_session)
            {
                // Both inner joins drop sizes whose product or stock row is missing, and only
                // sizes with a null DataHoraExclusao are kept.
                var sql = @"SELECT t.*, e.Estoque, m.isControlarEstoque
                                                FROM MercadoriasTamanhos as t
                                                INNER JOIN mercadorias m on m.CodigoMercadoria = t.RegistroMercadoria
                                                INNER JOIN MercadoriasEstoque AS e ON t.RegistroMercadoria = e.RegistroMercadoria AND t.CodigoTamanho = e.RegistroTamanho Where t.DataHoraExclusao is null";

                return await _session.Connection.QueryAsync<MercadoriaTamanho>(sql);


            }
        }

        public async Task<IEnumerable<MercadoriaComplemento>> ListarComplementosAsync()
        {
            using (_session)
            {
                // The left join yields one row per complement of each linked type, so a type with
                // three complements gives three rows, and a type with none still gives one row
                // with RegistroComplemento null; deleted complements are not filtered out.
                var sql = @"SELECT mt.*, c.CodigoComplemento as RegistroComplemento
                                                    FROM MercadoriasTiposComplementos AS mt 
                                                    LEFT JOIN Complementos AS c ON mt.RegistroTipoComplemento = c.RegistroTipoComplemento";

               return await _session.Connection.QueryAsync<MercadoriaComplemento>(sql);
            }
        }

        //ADICIONAL
        public async Task<IEnumerable<Mercadoria>> ListarMercadoriasAdicionaisAsync(int categoria, int mercadoria, string tamanho  = "", int? grupo = default)
        {
            // A grupo that is null, zero or negative picks the first query, limited to products of
            // the same category; a positive grupo picks the second, which accepts products from
            // any non-deleted category of that group. Both keep only products other than
            // mercadoria, not deleted, with a non-deleted size equal to tamanho, priced above zero
            // in the default price table for that size, and only when that size is set up for
            // categoria with a positive QuantidadeMaximaMercadoriasAdicionais. For example, grupo
            // 0 and categoria 4 lists other category-4 products.
            using (_session)
            {
                //se passar o grupo, significa que veio do cardapio virtual, faz o paranaue do kibao de opções
                var sql = grupo is null || grupo <= 0 ? 
                    @"SELECT m.CodigoMercadoria, m.NomeMercadoria, tpm.Preco, 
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
                                                    )" :
                    @"SELECT m.CodigoMercadoria, m.NomeMercadoria, tpm.Preco, 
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

                // The @ prefix on the anonymous members is C#'s verbatim-identifier syntax, so the
                // parameters bind as categoria, mercadoria, tamanho, tabelaPreco and grupo; grupo
                // is sent even when the chosen query does not use it.
                var mercadorias = await _session.Connection.QueryAsync<Mercadoria>(sql,
                                    new {
                                            @categoria = categoria,
                                            @mercadoria = mercadoria, 
                                            @tamanho = tamanho, 
                                            @tabelaPreco = Advanced.Domain.Entities.Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco,
                                            @grupo = grupo
                                    });

                return mercadorias;

            }
        }

        //ADICIONAL
        //Utilizado para obter a quantidade de adicionais em um produto
        public async Task<int> ObterQuantidadeMaximaMercadoriasAdicionaisAsync(int categoria, string tamanho = "")
        {
            using (_session)
            {
                var sql = @"SELECT QuantidadeMaximaMercadoriasAdicionais 
                                                    FROM CategoriasTamanhos WHERE RegistroCategoria = @categoria 
                                                    AND CodigoTamanho = @tamanho";

                // Reads the limit for one category and size; when no row matches,
                // QueryFirstOrDefaultAsync<int> returns 0.
                return await _session.Connection.QueryFirstOrDefaultAsync<int>(sql, new { categoria, tamanho });
            }
        }

       
        /// <summary>
        /// A promotion applies only when it exists, has a positive CodigoPromocao, a Quantidade of
        /// exactly 1, a positive Preco, and a day whose CodigoDiaSemana equals today's DayOfWeek
        /// number, where Sunday is 0 and Saturday is 6, taken from the server's local date. For
        /// example, on a Wednesday a promotion needs a day with code 3.
        /// </summary>
        private static bool HasPromotion(Promocao promocao)
        {
            // The pattern is not > 0 rejects zero and negatives, and null as well if the property
            // is nullable.
            if (promocao == null || promocao.CodigoPromocao is not > 0 || promocao.Quantidade != 1 || promocao.Preco <= 0)
                return false;

            // verifica se tem algum dia cadastrado
            return promocao.Dias.Any(x => x.CodigoDiaSemana == (int)DateTime.Today.DayOfWeek);
        }


        public async Task<string> ObterImagemAsync(int registroMercadoria)
        {
            using (_session)
            {
                // LIMIT 1 keeps a single image value for the product code.
                var sql = @"SELECT ImagemMercadoria FROM Mercadorias WHERE CodigoMercadoria = @registroMercadoria LIMIT 1";

                var imagem = await _session.Connection.QueryFirstOrDefaultAsync<string>(sql, new { registroMercadoria });

                // A missing product or a null ImagemMercadoria becomes an empty string, so callers
                // never receive null from this method.
                if (imagem == null)
                {
                    return string.Empty;
                }

              return imagem;
            }
        }

    }
}
