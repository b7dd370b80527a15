/*
 * Reads order data from MySQL for delivery reports, kitchen printing and order checking, and turns
 * the DataTable rows into Entrega and Pedido.Item objects. Each public method builds a SQL string
 * from fixed text plus optional filters. It runs that string through Connection.ExecutarComando in
 * ExecuteDataTable mode and maps each row by column name with the Auxiliar conversion helpers. The
 * print and checking listings work in two passes: they first build every item from the main query,
 * then call ListarComplementosPorItem, ListarObservacoesPorItem and ListarMercadoriasPorItem on
 * each item and rewrite its grouped name when it is split. Failures inside the try blocks go to
 * Auxiliar.RecuperarErro, and the method returns an empty or partly filled result instead of
 * throwing.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository.Vendas
{
    public partial class PedidosDAO
    {
        /// <summary>
        /// Lists delivery departures: saidas rows with TipoSaida 2 that are not pickups and not
        /// deleted. Each comes with its courier name, its customer's neighbourhood and the total of
        /// its items. Every filter is optional, and with the defaults all paid deliveries of every
        /// courier over all dates are returned.
        /// </summary>
        public static IEnumerable<Entrega> ListarEntregas(DateTime? dataInicial = null, DateTime? dataFinal = null, int codigoEntregador = 0, bool? isEntregasGratis = null)
        {
            // ValorDelivery sums Preco * Quantidade + Acrescimo - Desconto over the departure's
            // undeleted items. For example, items 10 x 2 + 1 - 0 = 21 and 5 x 1 + 0 - 2 = 3 give
            // 24. A departure with no items still passes the si.DataHoraExclusao test because the
            // LEFT JOIN yields NULL there, so its ValorDelivery is NULL. An unknown courier gets a
            // fixed placeholder name.
            var sql = "SELECT s.RegistroPedido, s.RegistroEntregador, s.Observacao, s.TaxaEntrega, s.DataHoraSaida,\r\n                            IFNULL(ent.NomeEntidade, 'NÃO IDENTIFICADO') AS NomeEntregador, s.RegistroPedidoZTR,\r\n                            SUM(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto) as ValorDelivery, ed.Bairro\r\n                            FROM saidas AS s\r\n                            LEFT JOIN entidades as ent ON s.RegistroEntregador = ent.CodigoEntidade\r\n                            LEFT JOIN entidades as cli ON s.RegistroEntidade = cli.CodigoEntidade\r\n                            LEFT JOIN enderecos as ed ON ed.CodigoEndereco = cli.RegistroEndereco\r\n                            LEFT JOIN saidasitens as si on s.CodigoSaida = si.RegistroSaida\r\n                            Where s.TipoSaida = 2\r\n                            AND s.isRetiradaEstabelecimento = 0\r\n                            AND s.DataHoraExclusao is null\r\n                            AND si.DataHoraExclusao is null";

            // Only an explicit true keeps departures with no delivery fee; null and false both add
            // the TaxaEntrega > 0 filter.
            if (isEntregasGratis != true)
                sql += " AND s.TaxaEntrega > 0";

            // Zero or a negative code means no courier filter.
            if (codigoEntregador > 0)
                sql += $" AND s.RegistroEntregador = {codigoEntregador}";

            // Both date bounds are inclusive. A null or DateTime.MinValue bound leaves that side
            // open, and the values are formatted through Connection.Adt.
            if (dataInicial != null && dataInicial > DateTime.MinValue)
                sql += " AND s.DataHoraSaida >= " + Connection.Adt((DateTime)dataInicial);
            if (dataFinal != null && dataFinal > DateTime.MinValue)
                sql += " AND s.DataHoraSaida <= " + Connection.Adt((DateTime)dataFinal);

            // Grouping by CodigoSaida gives one row per departure, so each SUM covers only that
            // departure's items.
            sql += " GROUP BY s.CodigoSaida;";

            try
            {
                // Select is deferred, so the rows are turned into Entrega objects only when the
                // caller enumerates the result.
                return ((DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false))
                    .Rows.Cast<DataRow>()
                    .Select((dr) =>
                    {
                        // GetDataRowProperty reads each column by name into the typed property.
                        // RegistroPedido becomes CodigoDelivery and RegistroPedidoZTR becomes
                        // CodigoOnline.
                        return new Entrega()
                        {
                            CodigoDelivery = dr.GetDataRowProperty<int>("RegistroPedido"),
                            CodigoEntregador = dr.GetDataRowProperty<int>("RegistroEntregador"),
                            Descricao = dr.GetDataRowProperty<string>("Observacao"),
                            TaxaEntrega = dr.GetDataRowProperty<decimal>("TaxaEntrega"),
                            DataHoraDelivery = dr.GetDataRowProperty<DateTime>("DataHoraSaida"),
                            NomeEntregador = dr.GetDataRowProperty<string>("NomeEntregador"),
                            ValorDelivery = dr.GetDataRowProperty<decimal>("ValorDelivery"),
                            Bairro = dr.GetDataRowProperty<string>("Bairro"),
                            CodigoOnline = dr.GetDataRowProperty<int>("RegistroPedidoZTR")
                        };
                    }) ?? Array.Empty<Entrega>();
            }
            catch (Exception ex)
            {
                // A failed query is reported and the caller gets an empty array, not an exception.
                Auxiliar.RecuperarErro(ex, true);
                return Array.Empty<Entrega>();
            }
        }

        /// <summary>
        /// Collects the items still waiting to be printed for comandas or deliveries, or, with
        /// isImpressaoExclusao, the deleted items whose deletion has not been printed yet. Only the
        /// NomeTabelaComandas and NomeTabelaDeliverys names produce a query. codigoPedido narrows
        /// the search to one order and takes priority over codigoItem. When both are 0, all pending
        /// items of that table are returned.
        /// </summary>
        public static List<Pedido.Item> ListarItensImpressao(string nomeTabela, int codigoPedido = 0, int codigoItem = 0, bool isImpressaoExclusao = false)
        {
            var lista = new List<Pedido.Item>();
            string sql = string.Empty;

            if (nomeTabela == NomeTabelaComandas)
            {
                // The constant '' NomeEntidade keeps the column set the same as in the delivery
                // query, so the mapping below can read the same names. The INNER JOIN to
                // Categorias leaves out items whose product has no category. The LEFT JOIN to
                // Impressoras keeps items with no printer.
                sql = "SELECT ci.RegistroComanda RegistroPedido, ci.CodigoItem \r\n\t\t                            , ci.Quantidade, ci.RegistroTamanho, ci.Observacao\r\n                                    , ci.NomeCliente, ci.Preco, c.isBebida, c.RegistroImpressora\r\n                                    , c.CodigoCategoria, c.isImprimirInsumos\r\n\t\t                             , c.isImprimirSomenteCodigoPesquisa, m.NomeMercadoria\r\n\t\t                             , m.CodigoMercadoria, m.CodigoPesquisa, m.ConsiderarComplementosMerc\r\n\t\t                             , i.IP, i.QuantidadeColunas, '' NomeEntidade, u.NomeUsuario, ue.NomeUsuario NomeUsuarioExclusao\r\n                            FROM ComandasItens ci\r\n\t                            LEFT JOIN Mercadorias m ON ci.RegistroMercadoria = m.CodigoMercadoria\r\n\t                            INNER JOIN Categorias c ON c.CodigoCategoria = m.RegistroCategoria \r\n\t                            LEFT JOIN Impressoras i ON c.RegistroImpressora = i.CodigoImpressora\r\n\t                            LEFT JOIN Usuarios u ON u.CodigoUsuario = ci.RegistroUsuario\r\n\t                            LEFT JOIN Usuarios ue ON ue.CodigoUsuario = ci.RegistroUsuarioExclusao ";

                // Deletion mode takes items that are deleted but not yet printed as deleted, and
                // only in categories with isImprimirExclusao = 1. Normal mode takes undeleted
                // items never printed.
                if (isImpressaoExclusao)
                    sql += " WHERE ci.DataHoraExclusao is not null AND ci.DataHoraImpressaoExclusao is null AND c.isImprimirExclusao = 1";
                else
                    sql += " WHERE ci.DataHoraImpressao is null AND ci.DataHoraExclusao is null";

                // The item code filter is used only when no order code is given.
                if (codigoPedido != 0)
                    sql += $" AND ci.RegistroComanda = {codigoPedido}";
                else if (codigoItem != 0)
                    sql += $" AND ci.CodigoItem = {codigoItem}";

                // Rows arrive grouped by printer, then by comanda, then alphabetically by product.
                sql += " ORDER BY c.RegistroImpressora, ci.RegistroComanda, m.NomeMercadoria";
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                // The delivery printer column is aliased as RegistroImpressora, and '' NomeCliente
                // forces the customer-name fallback below. The INNER JOINs drop items whose
                // delivery has no customer entity or whose category has no delivery printer.
                sql = "SELECT di.RegistroDelivery RegistroPedido, c.isBebida, di.CodigoItem, di.Quantidade, m.NomeMercadoria, \r\n                di.RegistroTamanho, di.Observacao, di.Preco, i.IP, i.QuantidadeColunas, u.NomeUsuario, m.CodigoMercadoria,\r\n                d.RegistroEntidade, '' NomeCliente, m.CodigoPesquisa, m.ConsiderarComplementosMerc, c.RegistroImpressoraDelivery RegistroImpressora, c.CodigoCategoria,\r\n                e.NomeEntidade, ue.NomeUsuario NomeUsuarioExclusao, c.isImprimirInsumos, c.isImprimirSomenteCodigoPesquisa            \r\n                FROM DeliverysItens di\r\n                INNER JOIN Deliverys d ON d.CodigoDelivery = di.RegistroDelivery\r\n                INNER JOIN Entidades e ON e.CodigoEntidade = d.RegistroEntidade\r\n                INNER JOIN Mercadorias m ON m.CodigoMercadoria = di.RegistroMercadoria\r\n                INNER JOIN Categorias c ON c.CodigoCategoria = m.RegistroCategoria\r\n                INNER JOIN Impressoras i ON i.CodigoImpressora = c.RegistroImpressoraDelivery\r\n                LEFT JOIN Usuarios u ON u.CodigoUsuario = di.RegistroUsuario\r\n                LEFT JOIN Usuarios ue ON ue.CodigoUsuario = di.RegistroUsuarioExclusao";

                if (isImpressaoExclusao)
                    sql += " WHERE di.DataHoraExclusao is not null AND di.DataHoraImpressaoExclusao is null AND c.isImprimirExclusao = 1";
                else
                    sql += " WHERE di.DataHoraImpressao is null AND di.DataHoraExclusao is null";

                if (codigoPedido != 0)
                    sql += $" AND di.RegistroDelivery = {codigoPedido}";
                else if (codigoItem != 0)
                    sql += $" AND di.CodigoItem = {codigoItem}";

                // Same grouping as the comanda query, by delivery printer first.
                sql += " ORDER BY c.RegistroImpressoraDelivery, di.RegistroDelivery, m.NomeMercadoria";
            }

            try
            {
                // First pass: map every row before any follow-up query runs.
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false)).Rows)
                {
                    // Each column is read as text and converted with Auxiliar.IsInt, IsDecimal or
                    // IsBool. The size code is kept as a string in TamanhoPadrao.
                    var item = new Pedido.Item()
                    {
                        CodigoItem = Auxiliar.IsInt(dr["CodigoItem"].ToString()),
                        RegistroPedido = Auxiliar.IsInt(dr["RegistroPedido"].ToString()),
                        Observacao = dr["Observacao"].ToString(),
                        Quantidade = Auxiliar.IsDecimal(dr["Quantidade"].ToString()),
                        Impressora = new Domain.Entities.Cadastros.Impressora()
                        {
                            CodigoImpressora = Auxiliar.IsInt(dr["RegistroImpressora"].ToString()),
                            IP = dr["IP"].ToString()
                        },
                        NomeMercadoriaAgrupamento = dr["NomeMercadoria"].ToString(),
                        Mercadoria = new Domain.Entities.Cadastros.Mercadoria()
                        {
                            CodigoMercadoria = Auxiliar.IsInt(dr["CodigoMercadoria"].ToString()),
                            NomeMercadoria = dr["NomeMercadoria"].ToString(),
                            CodigoPesquisa = dr["CodigoPesquisa"].ToString(),
                            ConsiderarComplementosMerc = Auxiliar.IsBool(dr["ConsiderarComplementosMerc"].ToString()),
                            TamanhoPadrao = new Domain.Entities.Cadastros.Mercadoria.Tamanho()
                            {
                                CodigoTamanho = dr["RegistroTamanho"].ToString()
                            }
                        },
                        Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                        RegistroCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                        Usuario = new Domain.Entities.Cadastros.Usuario()
                        {
                            NomeUsuario = dr["NomeUsuario"].ToString()
                        },
                        UsuarioExclusao = new Domain.Entities.Cadastros.Usuario()
                        {
                            NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                        },
                        NomeCliente = dr["NomeCliente"].ToString(),
                        IsBebida = Auxiliar.IsBool(dr["isBebida"].ToString()),
                    };

                    // Deliveries always take this branch, because their NomeCliente column is
                    // empty and the customer entity name is used. For comandas the fallback column
                    // is empty, so a blank item name stays blank.
                    if (string.IsNullOrWhiteSpace(item.NomeCliente))
                        item.NomeCliente = dr["NomeEntidade"].ToString();

                    // When search codes are enabled, the code is appended in brackets to both the
                    // grouped name and the product name, for example "Pizza" with code 12 becomes
                    // "Pizza [12]".
                    if (Configuracao.isUtilizarCodigoPesquisa && !string.IsNullOrWhiteSpace(item.Mercadoria.CodigoPesquisa))
                    {
                        item.NomeMercadoriaAgrupamento += " [" + item.Mercadoria.CodigoPesquisa + "]";
                        ((MercadoriaMin)item.Mercadoria).NomeMercadoria += " [" + item.Mercadoria.CodigoPesquisa + "]";
                    }

                    // The size is appended after any search code, so "Pizza [12]" with size G
                    // becomes "Pizza [12] (G)".
                    if (!string.IsNullOrWhiteSpace(item.Mercadoria.TamanhoPadrao.CodigoTamanho))
                    {
                        item.NomeMercadoriaAgrupamento += " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
                        ((MercadoriaMin)item.Mercadoria).NomeMercadoria += " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
                    }

                    // The category print flags are copied onto the product's category and used
                    // when the item is printed.
                    item.Mercadoria.Categoria.isImprimirInsumos = Auxiliar.IsBool(dr["isImprimirInsumos"].ToString());
                    item.Mercadoria.Categoria.isImprimirSomenteCodigoPesquisa = Auxiliar.IsBool(dr["isImprimirSomenteCodigoPesquisa"].ToString());
                    lista.Add(item);
                }

                // Second pass, once the DataTable loop is done. Each item runs three more lookups.
                foreach (var item in lista)
                {
                    item.Complementos = ListarComplementosPorItem(nomeTabela, item);
                    item.Observacoes = ListarObservacoesPorItem(nomeTabela, item);

                    // Mercadorias holds the extra products that share this item. With parts =
                    // count + 1, two extras give 3. "Pizza (G)" then becomes "1/3 Pizza (G) 1/3
                    // Calabresa (G) 1/3 Mussarela (G)", and the product name gets only the "1/3 "
                    // prefix.
                    item.Mercadorias = ListarMercadoriasPorItem(nomeTabela, item);
                    if (item.Mercadorias.Count > 0)
                    {
                        int parts = item.Mercadorias.Count + 1;
                        item.NomeMercadoriaAgrupamento = $"1/{parts} {item.NomeMercadoriaAgrupamento}";
                        ((MercadoriaMin)item.Mercadoria).NomeMercadoria = $"1/{parts} {((MercadoriaMin)item.Mercadoria).NomeMercadoria}";

                        foreach (var mercadoria in item.Mercadorias)
                        {
                            // Each extra gets its own search code when enabled, but always the
                            // main item's size, not a size of its own.
                            item.NomeMercadoriaAgrupamento += $" 1/{parts} {((MercadoriaMin)mercadoria).NomeMercadoria}";
                            if (Configuracao.isUtilizarCodigoPesquisa && !string.IsNullOrWhiteSpace(mercadoria.CodigoPesquisa))
                                item.NomeMercadoriaAgrupamento += " [" + mercadoria.CodigoPesquisa + "]";
                            if (!string.IsNullOrWhiteSpace(item.Mercadoria.TamanhoPadrao.CodigoTamanho))
                                item.NomeMercadoriaAgrupamento += " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Items added before the failure are still returned, possibly without complements,
                // notes or split names.
                Auxiliar.RecuperarErro(ex, true);
            }

            return lista;
        }

        /// <summary>
        /// Loads the items of one order for checking. itens is a comma-separated list of item
        /// codes, optionally written as code:quantity pairs, in which case the given quantity
        /// replaces the stored one. For example, "5:1.5,7:2" maps 5 to 1.5 and 7 to 2 and filters
        /// IN (5,7).
        /// </summary>
        public static List<Pedido.Item> ListarItensConferencia(string nomeTabela, int codigoPedido, string itens)
        {
            var lista = new List<Pedido.Item>();
            string sql = string.Empty;

            var itensPorQtd = new Dictionary<int, decimal>();
            // Once any colon appears, every entry must be a code:quantity pair. A duplicate code
            // makes Dictionary.Add throw, and this parsing runs outside the try block.
            bool isItensComQuantidade = itens.Contains(':');
            if (isItensComQuantidade)
            {
                foreach (string strItem in itens.Split(','))
                {
                    var split = strItem.Split(':');
                    int codigoItem = Auxiliar.IsInt(split[0]);
                    // A dot in the quantity is changed to a comma before Auxiliar.IsDecimal parses
                    // it.
                    decimal quantidade = Auxiliar.IsDecimal(split[1].Replace('.', ','));

                    itensPorQtd.Add(codigoItem, quantidade);
                }
            }

            // Without quantities, blank entries are dropped and each code goes through IsInt, so
            // "5,,7," becomes "5,7". An empty result adds no IN filter, and the whole order is
            // loaded.
            var strCodigosItens = isItensComQuantidade
                ? string.Join(",", itensPorQtd.Select(kv => kv.Key))
                : string.Join(",", itens.Split(',').Where(codigo => !string.IsNullOrWhiteSpace(codigo)).Select(codigo => Auxiliar.IsInt(codigo)));

            if (nomeTabela == NomeTabelaComandas)
            {
                // Only undeleted items of the given comanda whose product exists are read. The
                // LEFT JOIN to Categorias lets isBebida be NULL for items without a category.
                sql = $"SELECT ComandasItens.NomeCliente,Categorias.isBebida, ComandasItens.CodigoItem, ComandasItens.RegistroMercadoria, Mercadorias.NomeMercadoria, \r\n                ComandasItens.RegistroTamanho, ComandasItens.Quantidade,ComandasItens.Observacao, ComandasItens.Preco, ComandasItens.Acrescimo\r\n                FROM ComandasItens\r\n                    INNER JOIN Mercadorias ON Mercadorias.CodigoMercadoria = ComandasItens.RegistroMercadoria\r\n                    LEFT JOIN Categorias ON Mercadorias.RegistroCategoria = Categorias.CodigoCategoria\r\n                WHERE ComandasItens.DataHoraExclusao is null AND ComandasItens.RegistroComanda = {codigoPedido}";

                if (!string.IsNullOrWhiteSpace(strCodigosItens))
                    sql += $" AND ComandasItens.CodigoItem IN ({strCodigosItens})";

                sql += " ORDER BY Mercadorias.NomeMercadoria, ComandasItens.RegistroTamanho";
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                // Same shape as the comanda query, for the given delivery's items.
                sql = $"SELECT DeliverysItens.CodigoItem, Categorias.isBebida, DeliverysItens.NomeCliente, DeliverysItens.RegistroMercadoria, Mercadorias.NomeMercadoria, DeliverysItens.RegistroTamanho, \r\n                DeliverysItens.Quantidade,DeliverysItens.Observacao, DeliverysItens.Preco, DeliverysItens.Acrescimo\r\n                FROM DeliverysItens\r\n                    INNER JOIN Mercadorias ON Mercadorias.CodigoMercadoria = DeliverysItens.RegistroMercadoria\r\n                    LEFT JOIN Categorias ON Mercadorias.RegistroCategoria = Categorias.CodigoCategoria\r\n                WHERE DeliverysItens.DataHoraExclusao is null AND DeliverysItens.RegistroDelivery = {codigoPedido}";

                if (!string.IsNullOrWhiteSpace(strCodigosItens))
                    sql += $" AND DeliverysItens.CodigoItem IN ({strCodigosItens})";

                sql += " ORDER BY Mercadorias.NomeMercadoria, DeliverysItens.RegistroTamanho";
            }

            try
            {
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false)).Rows)
                {
                    var codigoItem = Auxiliar.IsInt(dr["CodigoItem"].ToString());
                    // A code passed with a quantity uses that quantity, so "5:1.5" overrides a
                    // stored 3. Other codes keep the database value.
                    var quantidade = itensPorQtd?.TryGetValue(codigoItem, out decimal value) == true ? value : Auxiliar.IsDecimal(dr["Quantidade"].ToString());

                    var item = new Pedido.Item()
                    {
                        RegistroPedido = codigoPedido,
                        CodigoItem = codigoItem,
                        NomeCliente = dr["NomeCliente"].ToString(),
                        Quantidade = quantidade,
                        Observacao = dr["Observacao"].ToString(),
                        Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                        Acrescimo = Auxiliar.IsDecimal(dr["Acrescimo"].ToString()),
                        NomeMercadoriaAgrupamento = dr["NomeMercadoria"].ToString(),
                        Mercadoria = new Mercadoria()
                        {
                            CodigoMercadoria = Auxiliar.IsInt(dr["RegistroMercadoria"].ToString()),
                            NomeMercadoria = dr["NomeMercadoria"].ToString(),
                            TamanhoPadrao = new Mercadoria.Tamanho()
                            {
                                CodigoTamanho = dr["RegistroTamanho"].ToString(),
                            }
                        },
                        IsBebida = Auxiliar.IsBool(dr["isBebida"].ToString()),
                    };

                    // Only the size is appended here, with no search code, unlike the print
                    // listing.
                    if (!string.IsNullOrWhiteSpace(item.Mercadoria.TamanhoPadrao.CodigoTamanho))
                        item.NomeMercadoriaAgrupamento += " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";

                    lista.Add(item);
                }

                foreach (var item in lista)
                {
                    // Same three lookups as the print listing, made per item after all rows are
                    // read.
                    item.Mercadorias = ListarMercadoriasPorItem(nomeTabela, item);
                    item.Complementos = ListarComplementosPorItem(nomeTabela, item);
                    item.Observacoes = ListarObservacoesPorItem(nomeTabela, item);

                    if (item.Mercadorias.Count > 0)
                    {
                        // Only the grouped name gets the fraction prefix here, and
                        // Mercadoria.NomeMercadoria is left as loaded.
                        int parts = item.Mercadorias.Count + 1;
                        item.NomeMercadoriaAgrupamento = $"1/{parts} {item.NomeMercadoriaAgrupamento}";
                        foreach (var mercadoria in item.Mercadorias)
                        {
                            item.NomeMercadoriaAgrupamento += $" 1/{parts} {((MercadoriaMin)mercadoria).NomeMercadoria}";
                            if (!string.IsNullOrWhiteSpace(item.Mercadoria.TamanhoPadrao.CodigoTamanho))
                                item.NomeMercadoriaAgrupamento += " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
                        }
                    }

                    // Only complements marked isCobrado are serialized into StrComplementos.
                    item.StrComplementos = Auxiliar.Serializar(item.Complementos.Where(comp => comp.isCobrado));

                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return lista;
        }

        /// <summary>
        /// Loads checking items for an order from saidasitens, found through the saidas row whose
        /// RegistroPedido matches. Only undeleted items of existing products are read. The WHERE on
        /// s.RegistroPedido drops items without a matching saida. NomeCliente is always empty, and
        /// no complements, size suffix or drink flag are set.
        /// </summary>
        public static List<Pedido.Item> ListarItensConferencia(int codigoPedido)
        {
            var lista = new List<Pedido.Item>();

            try
            {
                string sql = $"SELECT s.RegistroPedido, si.CodigoItem, si.RegistroMercadoria, m.NomeMercadoria, si.RegistroTamanho, \r\n                                    si.Quantidade,si.Observacao, si.Preco, si.Acrescimo, '' NomeCliente\r\n                                    FROM saidasitens as si\r\n                                    INNER JOIN Mercadorias as m ON m.CodigoMercadoria = si.RegistroMercadoria\r\n                                    LEFT JOIN saidas as s ON si.RegistroSaida = s.CodigoSaida\r\n                                    WHERE si.DataHoraExclusao is null AND s.RegistroPedido = {codigoPedido}";

                var dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                // An order with no rows yields an empty list.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        var item = new Pedido.Item()
                        {
                            RegistroPedido = codigoPedido,
                            CodigoItem = Auxiliar.IsInt(dr["CodigoItem"].ToString()),
                            NomeCliente = dr["NomeCliente"].ToString(),
                            Quantidade = Auxiliar.IsDecimal(dr["Quantidade"].ToString()),
                            Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                            Acrescimo = Auxiliar.IsDecimal(dr["Acrescimo"].ToString()),
                            NomeMercadoriaAgrupamento = dr["NomeMercadoria"].ToString(),
                            Mercadoria = new Mercadoria()
                            {
                                CodigoMercadoria = Auxiliar.IsInt(dr["RegistroMercadoria"].ToString()),
                                NomeMercadoria = dr["NomeMercadoria"].ToString(),
                                TamanhoPadrao = new Mercadoria.Tamanho()
                                {
                                    CodigoTamanho = dr["RegistroTamanho"].ToString()
                                }
                            }
                        };

                        lista.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return lista;
        }

        /// <summary>
        /// Maps one full item row, including dates, users, category and NFC-e block flag. The row
        /// must hold every column read here, plus the transfer and Online columns for comandas, or
        /// the DataRow indexer throws. This method has no try block of its own.
        /// </summary>
        private static Pedido.Item DefinirItem(string nomeTabela, DataRow dr)
        {
            var item = new Pedido.Item
            {
                CodigoItem = Auxiliar.IsInt(dr["CodigoItem"].ToString()),
                DataHoraItem = Auxiliar.IsDate(dr["DataHoraItem"].ToString()),
                Quantidade = Auxiliar.IsDecimal(dr["Quantidade"].ToString()),
                Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                Observacao = dr["Observacao"].ToString(),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                Acrescimo = Auxiliar.IsDecimal(dr["Acrescimo"].ToString()),
                DataHoraImpressao = Auxiliar.IsDate(dr["DataHoraImpressao"].ToString()),
                NomeMercadoriaAgrupamento = dr["NomeMercadoria"].ToString(),
                Mercadoria = new Mercadoria()
                {
                    CodigoMercadoria = Auxiliar.IsInt(dr["RegistroMercadoria"].ToString()),
                    NomeMercadoria = dr["NomeMercadoria"].ToString(),
                    isBloquearEmissaoNFCe = Auxiliar.IsBool(dr["isBloquearEmissaoNFCe"].ToString()),
                    TamanhoPadrao = new Mercadoria.Tamanho()
                    {
                        CodigoTamanho = dr["RegistroTamanho"].ToString()
                    },
                    Categoria = new Categoria()
                    {
                        CodigoCategoria = Auxiliar.IsInt(dr["RegistroCategoria"].ToString())
                    }
                },
                Usuario = new UsuarioMin()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuario"].ToString()),
                    NomeUsuario = dr["NomeUsuario"].ToString()
                },
                UsuarioExclusao = new UsuarioMin()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                },
                DataHoraImpressaoExclusao = Auxiliar.IsDate(dr["DataHoraImpressaoExclusao"].ToString()),
            };

            if (nomeTabela == NomeTabelaComandas)
            {
                // Transfer data exists only for comandas. It is written into the
                // ComandaTransferencia and UsuarioTransferencia objects already on the item.
                item.DataHoraTransferencia = Auxiliar.IsDate(dr["DataHoraTransferencia"].ToString());
                item.ComandaTransferencia.CodigoPedido = Auxiliar.IsInt(dr["RegistroComandaTransferencia"].ToString());
                item.UsuarioTransferencia.CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioTransferencia"].ToString());
                item.UsuarioTransferencia.NomeUsuario = dr["NomeUsuarioTransferencia"].ToString();
                item.Online = Auxiliar.IsBool(dr["Online"].ToString());
            }

            // The size suffix goes on both names, as in the print listing.
            if (!string.IsNullOrWhiteSpace(item.Mercadoria.TamanhoPadrao.CodigoTamanho))
            {
                item.NomeMercadoriaAgrupamento += " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
                ((MercadoriaMin)item.Mercadoria).NomeMercadoria += " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
            }

            item.NomeCliente = dr["NomeCliente"].ToString();
            // The loaded quantity and addition are copied into the Anterior fields at load time,
            // apart from any later change to Quantidade and Acrescimo.
            item.QuantidadeAnterior = item.Quantidade;
            item.AcrescimoAnterior = item.Acrescimo;

            // Runs one extra scalar query per mapped item.
            item.EmPromocao = VerificarItemEmPromocao(item.Mercadoria);

            return item;
        }

        /// <summary>
        /// True when the product, with this exact size, belongs to a promotion that is not deleted
        /// and whose Quantidade is above 1. The size is escaped with MySqlHelper.EscapeString, and
        /// a null size is matched as an empty string. The query returns the product code, so a
        /// match on product 42 gives 42 &gt; 0, which is true.
        /// </summary>
        private static bool VerificarItemEmPromocao(Mercadoria mercadoria)
        {

            return Convert.ToInt32(Connection.ExecutarComando(
                    $"SELECT ifnull( pm.RegistroMercadoria,0) FROM PromocoesMercadorias as pm\r\n                              LEFT JOIN promocoes as p on p.codigopromocao = pm.registropromocao\r\n                              WHERE pm.RegistroMercadoria = {((MercadoriaMin)mercadoria).CodigoMercadoria}\r\n                              AND pm.RegistroTamanho ='{MySqlHelper.EscapeString(mercadoria.TamanhoPadrao.CodigoTamanho ?? string.Empty)}'\r\n                              AND p.datahoraexclusao is null \r\n                              AND p.Quantidade > 1",
                    Connection.TipoComando.ExecuteScalar, false)) > 0;
        }
    }
}
