/*
 * Builds stock inventory reports from the stock-movement tables, reading through the static
 * `Connection` helper and returning lists of `InventarioEstoque` or `InventarioNaoFiscal`.
 * `Recuperar` sums all entries and exits up to a date per product and subtracts them, pricing each
 * product through `TabelasPrecoDAO`. The two `ListarInventarioNaoFiscal` methods load entry and
 * exit item lists through the private `Obter...PorData` loaders. They then pass both lists to
 * `CalcularInventarioEstoque` or `CalcularEstoqueZerado`, which use up each product's exits
 * against its entries in list order. `ListarEstoqueAtual` instead reads the stored balance from
 * MercadoriasEstoque directly. Every public method catches exceptions, hands them to
 * `Auxiliar.RecuperarErro` and returns whatever list it has built so far.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using static Advanced.Domain.Entities.Estoque.Entrada;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Functions;
using Advanced.Repository.Financeiro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository.Estoque
{
    /// <summary>
    /// Stateless: every member is static and each call runs its own queries, so calls need no
    /// particular order.
    /// </summary>
    public class InventarioEstoqueDAO
    {
        /// <summary>
        /// Returns per-product balances as of the end of `dataInventario`. The balance is total
        /// entered quantity minus total exited quantity, valued at the default price table's cost.
        /// With `isDetalhado` the result covers products with a non-empty NCM and keeps only
        /// positive balances with a fixed CST. Otherwise it also keeps zero balances and takes the
        /// CST from the product's entries.
        /// </summary>
        public static List<InventarioEstoque> Recuperar(DateTime dataInventario, bool isDetalhado = false)
        {
            // Exit and entry totals are held in memory so both branches below can match them to
            // products by `CodigoMercadoria`.
            var saidas = new List<InventarioEstoque>();
            var entradas = new List<InventarioEstoque>();
            var inventario = new List<InventarioEstoque>();

            try
            {
                // One row per product: total exited quantity and exited value, limited to
                // non-deleted exits and items dated on or before the inventory date, compared as
                // dates through `DataHoraParaDataSQL`.
                var table = (DataTable)Connection.ExecutarComando($@"SELECT si.RegistroMercadoria, 
                sum(si.Quantidade) Quantidade, 
                sum(si.Quantidade * si.Preco - si.Acrescimo + si.Desconto) Valor, 
                sum(si.PrecoCusto * si.Quantidade) FROM SaidasItens si
                    INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida 
                AND {Connection.DataHoraParaDataSQL("s.DataHoraSaida")} <= {Connection.Adt(dataInventario)} 
                AND si.DataHoraExclusao is null 
                AND s.DataHoraExclusao is null
                    GROUP BY si.RegistroMercadoria", Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow item in table.Rows)
                {
                    InventarioEstoque saida = new InventarioEstoque
                    {
                        Quantidade = item["Quantidade"].ToString().IsDecimal(),
                        ValorTotal = item["Valor"].ToString().IsDecimal(),
                        CodigoMercadoria = item["RegistroMercadoria"].ToString().IsInt()
                    };

                    saidas.Add(saida);
                }

                // Grouped by product and CST, so a product whose entries carry two CST codes
                // yields two rows here; the balance sums below add all of them together.
                table = (DataTable)Connection.ExecutarComando($@"SELECT ei.RegistroMercadoria, sum(ei.Quantidade) Quantidade, sum(ei.Quantidade * ei.Preco) Valor, ei.RegistroICMSCST FROM EntradasItens ei
                INNER JOIN Entradas e ON e.CodigoEntrada = ei.RegistroEntrada AND {Connection.DataHoraParaDataSQL("e.DataHoraEntrada")} <= {Connection.Adt(dataInventario)} AND ei.DataHoraExclusao is null AND e.DataHoraExclusao is null 
                GROUP BY ei.RegistroMercadoria,  ei.RegistroICMSCST ", Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow item in table.Rows)
                {
                    InventarioEstoque entrada = new InventarioEstoque
                    {
                        CodigoMercadoria = item["RegistroMercadoria"].ToString().IsInt(),
                        Quantidade = item["Quantidade"].ToString().IsDecimal(),
                        ValorTotal = item["Valor"].ToString().IsDecimal(),
                        CST = item["RegistroICMSCST"].ToString().IsInt().ToString("000")
                    };

                    entradas.Add(entrada);
                }

                // The detailed branch returns from inside the `try`, so the non-detailed query
                // below runs only when `isDetalhado` is false.
                if (isDetalhado)
                {
                    // Only products with stock control on, not deleted, with a non-empty NCM and
                    // with `isBloquearEmissaoNFCe` equal to 0 are listed.
                    table = (DataTable)Connection.ExecutarComando($@"SELECT m.CodigoMercadoria, m.NomeMercadoria, m.NCM, 
                                    m.RegistroUnidade FROM Mercadorias m 
                                WHERE m.isControlarEstoque = 1 
                                    AND m.DataHoraExclusao is null 
                                    AND m.NCM != '' 
                                    AND isBloquearEmissaoNFCe = 0 
                                GROUP BY m.CodigoMercadoria,  m.NomeMercadoria, m.NCM, 
                                    m.RegistroUnidade", Connection.TipoComando.ExecuteDataTable, false);

                    foreach (DataRow item in table.Rows)
                    {
                        InventarioEstoque model = new InventarioEstoque
                        {
                            CodigoMercadoria = item["CodigoMercadoria"].ToString().IsInt(),
                            NomeMercadoria = item["NomeMercadoria"].ToString(),
                            Unidade = item["RegistroUnidade"].ToString(),
                            NCM = item["NCM"].ToString()
                        };

                        // The balance is the sum over all entry rows for the product minus the sum
                        // over all exit rows; a product with no movements gets 0 and is then
                        // dropped by the filter below.
                        model.Quantidade = entradas.Where(e => e.CodigoMercadoria == model.CodigoMercadoria).Sum(m => m.Quantidade) - saidas.Where(e => e.CodigoMercadoria == model.CodigoMercadoria).Sum(m => m.Quantidade);
                        // Cost comes from the configured default price table for each product, one
                        // call per product, with an empty string passed as the third argument.
                        model.PrecoCusto = TabelasPrecoDAO.RecuperarMercadoria(Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, model.CodigoMercadoria, string.Empty).PrecoCusto;
                        model.CST = "000";
                        // Worked example: 10 entered minus 4 exited gives 6; at a cost of 2.50 the
                        // total value is 15.
                        model.ValorTotal = model.Quantidade * model.PrecoCusto;

                        // Keeps only strictly positive quantity and value, so zero, negative or
                        // unpriced balances are left out of the detailed list.
                        if (model.Quantidade > 0 && model.ValorTotal > 0)
                        {
                            inventario.Add(model);
                        }
                    }

                    return inventario;
                }

                // Joins stock and price tables, so products without a row in either are not
                // listed; `MAX(p.PrecoCusto)` collapses the product's several price-table rows
                // into one.
                table = (DataTable)Connection.ExecutarComando($@"SELECT m.CodigoMercadoria, m.NomeMercadoria,  m.RegistroUnidade, e.estoque AS Quantidade,
                                   MAX(p.PrecoCusto) AS PrecoCusto
                                FROM Mercadorias m 
                                INNER JOIN mercadoriasestoque AS e
                                    ON m.CodigoMercadoria = e.RegistroMercadoria
                                INNER JOIN tabelasprecomercadorias AS p
                                    ON m.CodigoMercadoria = p.RegistroMercadoria
                                WHERE m.isControlarEstoque = 1 
                                    AND m.DataHoraExclusao is null 
                                    AND isBloquearEmissaoNFCe = 0
                                GROUP BY m.CodigoMercadoria,  m.NomeMercadoria,  m.RegistroUnidade, e.estoque", Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow item in table.Rows)
                {
                    InventarioEstoque model = new InventarioEstoque
                    {
                        CodigoMercadoria = item["CodigoMercadoria"].ToString().IsInt(),
                        NomeMercadoria = item["NomeMercadoria"].ToString(),
                        Quantidade = item["Quantidade"].ToString().IsDecimal(),
                        PrecoCusto = item["PrecoCusto"].ToString().IsDecimal(),
                        Unidade = item["RegistroUnidade"].ToString()
                    };

                    // Same balance as the detailed branch: all entries up to the date minus all
                    // exits up to the date for this product.
                    model.Quantidade = entradas.Where(e => e.CodigoMercadoria == model.CodigoMercadoria).Sum(m => m.Quantidade) - saidas.Where(e => e.CodigoMercadoria == model.CodigoMercadoria).Sum(m => m.Quantidade);
                    model.PrecoCusto = TabelasPrecoDAO.RecuperarMercadoria(Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, model.CodigoMercadoria, string.Empty).PrecoCusto;
                    // Takes the CST of the first entry row found for the product; a product with
                    // no entries gets a null CST.
                    model.CST = entradas.Where(e => e.CodigoMercadoria == model.CodigoMercadoria).FirstOrDefault()?.CST;
                    model.ValorTotal = model.Quantidade * model.PrecoCusto;

                    // Comparing against -1 lets zero balances through, and any value between -1
                    // and 0; a balance of -1 or lower is left out.
                    if (model.Quantidade > -1 && model.ValorTotal > -1)
                    {
                        inventario.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the list built so far is returned, which may be partial or empty.
                Auxiliar.RecuperarErro(ex, true);
            }

            return inventario;
        }

        /// <summary>
        /// Lists stock left per product and price group as of `dataInventario`, computed from dated
        /// entries and exits rather than from the stored balance. Only `isEstoqueZerado == true`
        /// selects the zeroed-stock calculation; null and false both take the regular one.
        /// </summary>
        public static List<InventarioNaoFiscal> ListarInventarioNaoFiscal(DateTime dataInventario, bool? isEstoqueZerado)
        {
            var inventario = new List<InventarioNaoFiscal>();

            try
            {
                // Sorting by product code groups each product's entries together. `OrderBy` is
                // stable, so entries of one product keep the query order, and that is the order in
                // which exits are used up against them.
                var entradasEstoque = ObterEntradasEstoquePorData(dataInventario).OrderBy(x => x.Mercadoria.CodigoMercadoria).ToList();

                var saidasEstoque = ObterSaidasEstoquePorData(dataInventario).OrderBy(x => x.Mercadoria.CodigoMercadoria).ToList();

                if (isEstoqueZerado == true)
                    inventario = CalcularEstoqueZerado(entradasEstoque, saidasEstoque);
                else
                    inventario = CalcularInventarioEstoque(entradasEstoque, saidasEstoque).OrderBy(x => x.CodigoMercadoria).ToList();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return inventario;
        }

        /// <summary>
        /// Returns entry rows whose stock has been fully used up by exits. Each product key's exit
        /// total is spread over its entries in list order. The last entry of a key absorbs whatever
        /// exit quantity is left, so its quantity can come out negative.
        /// </summary>
        private static List<InventarioNaoFiscal> CalcularEstoqueZerado(List<Item> entradasEstoque, 
                                                                       List<Domain.Entities.Estoque.Saida.Item> saidasEstoque)
        {
            var inventario = new List<InventarioNaoFiscal>();

            // Remaining exit quantity per key, filled lazily on the first entry of each key and
            // reduced as entries use it up.
            var saldoSaidas = new Dictionary<string, decimal>();

            foreach (var entrada in entradasEstoque)
            {
                var quantidade = entrada.Quantidade;
                // Key is product code plus `RegistroTamanho`, joined with a pipe so entries and
                // exits of the same product and size share one balance.
                var chave = $"{entrada.Mercadoria.CodigoMercadoria}|{entrada.RegistroTamanho}";

                if (!saldoSaidas.ContainsKey(chave))
                    saldoSaidas[chave] = saidasEstoque.Where(s => s.Mercadoria.CodigoMercadoria.Equals(entrada.Mercadoria.CodigoMercadoria) &&
                                                              s.RegistroTamanho.Equals(entrada.RegistroTamanho)).Sum(s => s.Quantidade);

                // Finds whether this is the last entry in the list with the same key, by comparing
                // it with the last match using `==`.
                var isUltimaEntrada = entradasEstoque.Last(e => $"{e.Mercadoria.CodigoMercadoria}|{e.RegistroTamanho}" == chave) == entrada;
                // Non-last entries take at most their own quantity from the remaining exits; the
                // last one takes all that remains.
                var saida = isUltimaEntrada ? saldoSaidas[chave] : Math.Min(saldoSaidas[chave], entrada.Quantidade);
                saldoSaidas[chave] -= saida;

                // Example with entries 10 and 5 and exits 18: the first takes 10, leaving 8, and
                // is listed with 0. The second is last, takes 8 and is listed with -3. With exits
                // 12 instead, the second takes 2 and is skipped.
                if (saida > 0 && saida >= entrada.Quantidade)
                {
                    quantidade = entrada.Quantidade - saida;

                    // Reached only when exits covered at least the entry's quantity, so
                    // `quantidade` is zero or negative here and this check does not skip anything
                    // in that path.
                    if (quantidade > 0)
                        continue;

                    // Cost on the report is the entry's purchase price loaded into
                    // `Mercadoria.PrecoCusto`; `Preco` is the price-table price from the entry
                    // query.
                    inventario.Add(new InventarioNaoFiscal
                    {
                        CodigoCategoria = entrada.Categoria.CodigoCategoria,
                        NomeCategoria = entrada.Categoria.NomeCategoria,
                        CodigoMercadoria = entrada.Mercadoria.CodigoMercadoria,
                        NomeMercadoria = entrada.Mercadoria.NomeMercadoria,
                        Unidade = entrada.Mercadoria.Unidade.CodigoUnidade,
                        PrecoCusto = entrada.Mercadoria.PrecoCusto,
                        Preco = entrada.Preco,
                        Quantidade = quantidade
                    });
                }
            }

            return inventario;
        }

        /// <summary>
        /// Same as `ListarInventarioNaoFiscal`, restricted to one category matched by name,
        /// ignoring case through `ToLower`. A null `nomeCategoria` raises inside the `try`, so the
        /// method returns an empty list.
        /// </summary>
        public static List<InventarioNaoFiscal> ListarInventarioNaoFiscalPorCategoria(DateTime dataInventario, string nomeCategoria, bool? isEstoqueZerado)
        {
            List<InventarioNaoFiscal> inventario = new List<InventarioNaoFiscal>();

            try
            {
                // Unlike the unfiltered listing, entries are not sorted by product here, so exits
                // are used up in the order the query returned the rows.
                var entradasEstoque = ObterEntradasEstoquePorData(dataInventario).Where(x => x.Categoria.NomeCategoria.ToLower() == nomeCategoria.ToLower()).ToList();

                var saidasEstoque = ObterSaidasEstoquePorData(dataInventario).Where(x => x.Categoria.NomeCategoria.ToLower() == nomeCategoria.ToLower()).ToList();

                // Only `true` selects the zeroed-stock calculation; null or false select the
                // regular remainder calculation, whose result is then sorted by product code.
                if (isEstoqueZerado == true)
                    inventario = CalcularEstoqueZerado(entradasEstoque, saidasEstoque);
                else
                    inventario = CalcularInventarioEstoque(entradasEstoque, saidasEstoque).OrderBy(x => x.CodigoMercadoria).ToList();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return inventario;
        }

        /// <summary>
        /// Loads exit items dated up to the inventory date, one per product, price, cost,
        /// surcharge, discount and category combination. Deleted exits, items, products or
        /// categories are left out. A product sold at two prices therefore appears twice.
        /// </summary>
        private static List<Domain.Entities.Estoque.Saida.Item> ObterSaidasEstoquePorData(DateTime dataInventario)
        {
            List<Domain.Entities.Estoque.Saida.Item> saidasItens = new List<Domain.Entities.Estoque.Saida.Item>();

            try
            {
                // `Preco` is the unit price minus surcharge plus discount, and `Quantidade` is the
                // summed quantity within each group.
                var tableSaidas = (DataTable)Connection.ExecutarComando($@"SELECT c.CodigoCategoria, c.NomeCategoria,	si.RegistroMercadoria AS CodigoMercadoria,
		                                m.NomeMercadoria, m.RegistroUnidade,
                                        SUM(si.Quantidade) AS Quantidade, 
		                                si.PrecoCusto ,
                                        (si.Preco - si.Acrescimo + si.Desconto) AS Preco
                                  FROM SaidasItens AS si
                                  INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida
                                  INNER JOIN Mercadorias AS m ON m.CodigoMercadoria = si.RegistroMercadoria
                                  INNER JOIN Categorias AS c ON m.RegistroCategoria = c.CodigoCategoria
                                 WHERE {Connection.DataHoraParaDataSQL("s.DataHoraSaida")} <= {Connection.Adt(dataInventario)} 
	                                 AND si.DataHoraExclusao IS NULL 
                                     AND s.DataHoraExclusao IS NULL
                                     AND c.DataHoraExclusao IS NULL
                                     AND m.DataHoraExclusao IS NULL
                                  GROUP BY si.RegistroMercadoria, 
                                        m.NomeMercadoria, 
                                        m.RegistroUnidade, 
                                        si.PrecoCusto, 
                                        si.Preco, 
                                        si.Acrescimo, 
                                        si.Desconto,
                                        c.CodigoCategoria, c.NomeCategoria", Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow item in tableSaidas.Rows)
                {
                    // `RegistroTamanho` is not read from the query, so the item keeps whatever
                    // value the type gives it by default, and the calculators key on that.
                    Domain.Entities.Estoque.Saida.Item saidaItem = new Domain.Entities.Estoque.Saida.Item
                    {
                        Categoria = new Domain.Entities.Cadastros.Categoria
                        {
                            CodigoCategoria = item["CodigoCategoria"].ToString().IsInt(),
                            NomeCategoria = item["NomeCategoria"].ToString()
                        },
                        Mercadoria = new Mercadoria
                        {
                            CodigoMercadoria = item["CodigoMercadoria"].ToString().IsInt(),
                            NomeMercadoria = item["NomeMercadoria"].ToString(),
                            PrecoCusto = item["PrecoCusto"].ToString().IsDecimal(),
                            Unidade = new Domain.Entities.Fiscal.Unidade
                            {
                                CodigoUnidade = item["RegistroUnidade"].ToString()
                            }
                        },
                        Quantidade = item["Quantidade"].ToString().IsDecimal(),
                        Preco = item["Preco"].ToString().IsDecimal()
                    };

                    saidasItens.Add(saidaItem);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return saidasItens;
        }

        /// <summary>
        /// Loads entry items dated up to the inventory date, one row per product, purchase price
        /// and category. The purchase price goes into `Mercadoria.PrecoCusto` and the highest
        /// price-table price of the product into `Preco`.
        /// </summary>
        private static List<Item> ObterEntradasEstoquePorData(DateTime dataInventario)
        {
            List<Item> entradaItens = new List<Item>();
            try
            {
                // The inner join on the price-table subquery drops products that have no
                // price-table row at all; grouping by `ei.Preco` splits a product into one row per
                // distinct purchase price.
                var tableEntradas = (DataTable)Connection.ExecutarComando($@"SELECT c.CodigoCategoria, c.NomeCategoria, ei.RegistroMercadoria AS CodigoMercadoria, 
                                      m.NomeMercadoria,m.RegistroUnidade AS Unidade, p.Preco,
                                      SUM(ei.Quantidade) AS Quantidade, 
                                      ei.Preco AS PrecoCusto
                                  FROM EntradasItens AS ei
                                  INNER JOIN Entradas AS e ON e.CodigoEntrada = ei.RegistroEntrada
                                  INNER JOIN Mercadorias as m on m.CodigoMercadoria = ei.RegistroMercadoria
                                  INNER JOIN Categorias as c on m.RegistroCategoria = c.CodigoCategoria
                                  INNER JOIN (SELECT RegistroMercadoria, MAX(Preco) AS Preco FROM tabelasprecomercadorias GROUP BY RegistroMercadoria) AS p on ei.RegistroMercadoria = p.RegistroMercadoria
                                  WHERE {Connection.DataHoraParaDataSQL("e.DataHoraEntrada")} <= {Connection.Adt(dataInventario)} 
	                                  AND e.DataHoraExclusao IS NULL 
	                                  AND ei.DataHoraExclusao IS NULL 
                                      AND e.DataHoraExclusao IS NULL
                                      AND c.DataHoraExclusao IS NULL
                                      AND m.DataHoraExclusao IS NULL
                                  GROUP BY ei.RegistroMercadoria,m.NomeMercadoria, m.RegistroUnidade, ei.Preco,  p.Preco, c.CodigoCategoria, c.NomeCategoria", Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow item in tableEntradas.Rows)
                {
                    // As with exits, `RegistroTamanho` is left unset here, so entries and exits of
                    // one product share a key in the calculators.
                    Item entradaItem = new Item
                    {
                        Categoria = new Domain.Entities.Cadastros.Categoria
                        {
                            CodigoCategoria = item["CodigoCategoria"].ToString().IsInt(),
                            NomeCategoria = item["NomeCategoria"].ToString(),
                        },
                        Mercadoria = new Mercadoria
                        {
                            CodigoMercadoria = item["CodigoMercadoria"].ToString().IsInt(),
                            NomeMercadoria = item["NomeMercadoria"].ToString(),
                            PrecoCusto = item["PrecoCusto"].ToString().IsDecimal(),
                            Unidade = new Domain.Entities.Fiscal.Unidade
                            {
                                CodigoUnidade = item["Unidade"].ToString()
                            }
                        },
                        Quantidade = item["Quantidade"].ToString().IsDecimal(),
                        Preco = item["Preco"].ToString().IsDecimal()
                    };

                    entradaItens.Add(entradaItem);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return entradaItens;
        }

        /// <summary>
        /// Lists the stored current stock from MercadoriasEstoque with cost and price from price
        /// table 1, using only rows with an empty size. By default it returns balances above zero;
        /// with `isEstoqueZerado == true` it returns only balances equal to zero. Negative balances
        /// are returned by neither.
        /// </summary>
        public static List<InventarioNaoFiscal> ListarEstoqueAtual(bool? isEstoqueZerado)
        {
            var inventario = new List<InventarioNaoFiscal>();

            try
            {
                // The inner join on price table 1 with `RegistroTamanho = ''` drops products that
                // lack such a row, whatever their stock.
                var query = @"SELECT c.CodigoCategoria, c.NomeCategoria, m.NomeMercadoria, m.RegistroUnidade AS Unidade, e.RegistroMercadoria, 
	                                    p.PrecoCusto, e.Estoque as Quantidade, p.Preco
                                    FROM MercadoriasEstoque as e
                                    INNER JOIN TabelasPrecoMercadorias as p 
	                                    ON p.RegistroTabelaPreco = 1 AND p.RegistroMercadoria = e.RegistroMercadoria AND p.RegistroTamanho = ''
                                    INNER JOIN Mercadorias AS m ON e.RegistroMercadoria = m.CodigoMercadoria
                                    INNER JOIN Categorias as c ON m.RegistroCategoria = c.CodigoCategoria
                                    WHERE e.Estoque > 0 AND m.DataHoraExclusao IS NULL AND c.DataHoraExclusao IS NULL
                                    ORDER BY Quantidade DESC, c.CodigoCategoria";

                // The two queries differ only in the stock condition in the WHERE clause.
                if (isEstoqueZerado == true)
                {
                    query = @"SELECT c.CodigoCategoria, c.NomeCategoria, m.NomeMercadoria, m.RegistroUnidade AS Unidade, e.RegistroMercadoria, 
	                                    p.PrecoCusto, e.Estoque as Quantidade, p.Preco
                                    FROM MercadoriasEstoque as e
                                    INNER JOIN TabelasPrecoMercadorias as p 
	                                    ON p.RegistroTabelaPreco = 1 AND p.RegistroMercadoria = e.RegistroMercadoria AND p.RegistroTamanho = ''
                                    INNER JOIN Mercadorias AS m ON e.RegistroMercadoria = m.CodigoMercadoria
                                    INNER JOIN Categorias as c ON m.RegistroCategoria = c.CodigoCategoria
                                    WHERE e.Estoque = 0 AND m.DataHoraExclusao IS NULL AND c.DataHoraExclusao IS NULL
                                    ORDER BY Quantidade DESC, c.CodigoCategoria";
                }

                // Rows arrive ordered by quantity, highest first, then by category code, and the
                // list keeps that order.
                var table = (DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow item in table.Rows)
                {
                    InventarioNaoFiscal model = new InventarioNaoFiscal
                    {
                        CodigoCategoria = item["CodigoCategoria"].ToString().IsInt(),
                        NomeCategoria = item["NomeCategoria"].ToString(),
                        CodigoMercadoria = item["RegistroMercadoria"].ToString().IsInt(),
                        NomeMercadoria = item["NomeMercadoria"].ToString(),
                        PrecoCusto = item["PrecoCusto"].ToString().IsDecimal(),
                        Unidade = item["Unidade"].ToString(),
                        Quantidade = item["Quantidade"].ToString().IsDecimal(),
                        Preco = item["Preco"].ToString().IsDecimal()
                    };

                    inventario.Add(model);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return inventario;
        }

        /// <summary>
        /// Returns what is left of each entry row after exits are used up against it. Each key's
        /// exit total is taken from entries in list order, each entry absorbing at most its own
        /// quantity. Any exit quantity beyond the total of the entries is ignored, and an entry is
        /// listed only if part of it remains.
        /// </summary>
        private static List<InventarioNaoFiscal> CalcularInventarioEstoque(List<Item> entradasEstoque, 
                                                                           List<Domain.Entities.Estoque.Saida.Item> saidasEstoque)
        {
            List<InventarioNaoFiscal> inventario = new List<InventarioNaoFiscal>();

            // Per key, the exit quantity not yet matched to an entry; computed once on the first
            // entry of the key.
            var saldoSaidas = new Dictionary<string, decimal>();

            foreach (var entrada in entradasEstoque)
            {
                var quantidade = entrada.Quantidade;
                var chave = $"{entrada.Mercadoria.CodigoMercadoria}|{entrada.RegistroTamanho}";

                if (!saldoSaidas.ContainsKey(chave))
                    saldoSaidas[chave] = saidasEstoque.Where(s => s.Mercadoria.CodigoMercadoria.Equals(entrada.Mercadoria.CodigoMercadoria) &&
                                                              s.RegistroTamanho.Equals(entrada.RegistroTamanho)).Sum(s => s.Quantidade);

                // Example with entries 10 and 5 and exits 12: the first entry takes 10, leaving 2,
                // and is fully used; the second takes 2 and is listed with 3.
                var saida = Math.Min(saldoSaidas[chave], entrada.Quantidade);
                saldoSaidas[chave] -= saida;

                // Entries fully covered by exits are skipped, so the result holds only positive
                // remainders.
                if (saida < entrada.Quantidade)
                {
                    quantidade = entrada.Quantidade - saida;

                    inventario.Add(new InventarioNaoFiscal
                    {
                        CodigoCategoria = entrada.Categoria.CodigoCategoria,
                        NomeCategoria = entrada.Categoria.NomeCategoria,
                        CodigoMercadoria = entrada.Mercadoria.CodigoMercadoria,
                        NomeMercadoria = entrada.Mercadoria.NomeMercadoria,
                        Unidade = entrada.Mercadoria.Unidade.CodigoUnidade,
                        PrecoCusto = entrada.Mercadoria.PrecoCusto,
                        Preco = entrada.Preco,
                        Quantidade = quantidade
                    });
                }
            }

            return inventario;
        }
    }
}
