/*
 * Builds the data behind dashboard charts and rankings. Each method composes a SQL string for one
 * report, runs it through Connection.ExecutarComando as a DataTable, and maps the rows into
 * DashModel lists, year-string lists or month-keyed dictionaries. The reports cover accounts and
 * cash movements, sales items, sale types, users, registered customers and payment methods. Most
 * areas offer a list of years, an overall or ranking query, a per-year query grouped by month and
 * a per-month query grouped by day. Rows with DataHoraExclusao set are left out throughout. Errors
 * go to Auxiliar.RecuperarErro, and the collection filled so far is returned.
 */
using DashModel = Advanced.Domain.Entities.DashModel;
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Advanced.Functions.Auxiliar;

namespace Advanced.Repository
{
    /// <summary>
    /// Every member is static and builds its own SQL on each call, so the class keeps no state and
    /// its methods can be called in any order.
    /// </summary>
    public class DashboardDAO
    {
        #region Contas
        /// <summary>
        /// Returns the distinct years that appear either as an account due date or as a cash
        /// movement date, newest first, as strings for a year selector.
        /// </summary>
        public static List<String> ListarAnosContas()
        {
            var anos = new List<String>();
            // UNION drops repeated years across the two tables, and the result takes the column
            // name Ano from the first SELECT. For example, if Contas has 2023 and 2024 and
            // CaixasMovimentacoes has 2024 and 2025, the result is 2025, 2024, 2023.
            string sql = "SELECT " + Connection.DataHoraParaAnoSQL("c.DataVencimento") + " Ano " +
                        "FROM Contas c WHERE c.DataHoraExclusao is null GROUP BY " + Connection.DataHoraParaAnoSQL("c.DataVencimento") + " " +
                        "UNION " + "SELECT " + Connection.DataHoraParaAnoSQL("cm.DataHoraMovimentacao") + " " +
                        "FROM CaixasMovimentacoes cm WHERE cm.DataHoraExclusao is null " +
                        "GROUP BY " + Connection.DataHoraParaAnoSQL("cm.DataHoraMovimentacao") + " ORDER BY Ano DESC";
            // If the query throws, the exception is handed to Auxiliar.RecuperarErro and the
            // method still returns the list, which stays empty or partly filled.
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    anos.Add(dr["Ano"].ToString());
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return anos;
        }
        /// <summary>
        /// Totals accounts per type ('Receber', 'Pagar' or 'Outros') and month. With tipo 0 it uses
        /// the account values, with tipo 1 the values of linked ContasDocumentos, and with tipo 2
        /// the balance still open. For tipo 0 and 1, cash movements are added for the same months.
        /// </summary>
        public static List<DashModel> ListarContasPorAno(int tipo, string ano)
        {
            var dashs = new List<DashModel>();
            // TipoConta 1 becomes 'Receber', 2 becomes 'Pagar' and any other value becomes
            // 'Outros'. The label is then used as the Tipo of each DashModel.
            string sql = "SELECT " +
                "CASE " +
                "WHEN c.TipoConta = 1 THEN 'Receber'" +
                "WHEN c.TipoConta = 2 THEN 'Pagar'" +
                "ELSE 'Outros'" +
                "END TipoConta, " + Connection.DataHoraParaMesSQL("c.DataVencimento") + " Mes,";
            // tipo 0 sums the full value of every account that is not deleted, grouped by label
            // and due month.
            if (tipo.Equals(0))
            {
                sql += " sum(c.Valor) Valor FROM Contas c WHERE c.DataHoraExclusao is null";
                if (!ano.Equals("Todos"))
                {
                    sql += " AND " + Connection.DataHoraParaAnoSQL("c.DataVencimento") + " = " + Connection.At(ano);
                }
                sql += " GROUP BY TipoConta, " + Connection.DataHoraParaMesSQL("c.DataVencimento");
            }
            else if (tipo.Equals(1))
            {
                // tipo 1 sums document values. The INNER JOIN leaves out accounts with no
                // document, and deleted documents are excluded in the join condition itself.
                sql += " sum(cd.Valor) Valor FROM ContasDocumentos cd" +
                    " INNER JOIN Contas c ON c.CodigoConta = cd.RegistroConta AND cd.DataHoraExclusao is null" +
                    " AND c.DataHoraExclusao is null";
                if (!ano.Equals("Todos"))
                {
                  sql += " AND " + Connection.DataHoraParaAnoSQL("c.DataVencimento") + " = " + Connection.At(ano);
                }
                sql += " GROUP BY TipoConta, " + Connection.DataHoraParaMesSQL("c.DataVencimento");
            }
            else if (tipo.Equals(2))
            {
                // tipo 2 pre-sums the documents of each account in the subquery, so the LEFT JOIN
                // yields one row per account and the account value is not repeated once per
                // document. Example: in March, account A is 100 with documents 30 and 20, and
                // account B is 80 with none. That gives 180 − 50 = 130, and ifnull turns a month
                // where no account has documents into value − 0.
                sql += " sum(c.Valor) - ifnull(sum(cd.Valor), 0) Valor" +
                    " FROM Contas c" +
                    " LEFT JOIN (SELECT sum(Valor) Valor, RegistroConta FROM ContasDocumentos WHERE DataHoraExclusao is null GROUP BY RegistroConta) as cd ON cd.RegistroConta = c.CodigoConta" +
                    " WHERE c.DataHoraExclusao is null";
                if (!ano.Equals("Todos"))
                {
                    sql += " AND " + Connection.DataHoraParaAnoSQL("c.DataVencimento") + " = " + Connection.At(ano);
                }
                sql += " GROUP BY TipoConta, " + Connection.DataHoraParaMesSQL("c.DataVencimento");
            }
            // For tipo 0 and 1 the cash movements of the period are appended with UNION, labelled
            // by TipoMovimentacao in the same way. For tipo 2 only account balances are returned.
            if (!tipo.Equals(2))
            {
                // Movements whose Observacao begins with 'pagamento do convênio' are left out of
                // the totals. The month column takes its name Mes from the first SELECT of the
                // UNION.
                sql += " UNION" +
                " SELECT CASE " +
                "WHEN cm.TipoMovimentacao = 1 THEN 'Receber'" +
                "WHEN cm.TipoMovimentacao = 2 THEN 'Pagar'" +
                "ELSE 'Outros'" +
                "END TipoConta, " + Connection.DataHoraParaMesSQL("cm.DataHoraMovimentacao") + ", sum(cm.Valor) Valor" +
                " FROM CaixasMovimentacoes cm " +
                "WHERE cm.DataHoraExclusao is null" + 
                "  AND cm.Observacao NOT LIKE 'pagamento do convênio%'";
                if (!ano.Equals("Todos"))
                {
                  sql += " AND " + Connection.DataHoraParaAnoSQL("cm.DataHoraMovimentacao") + " = " + Connection.At(ano);
                }
                sql += " GROUP BY TipoConta, " + Connection.DataHoraParaMesSQL("cm.DataHoraMovimentacao");
            }
            // The clause is appended after the last GROUP BY, so it filters the groups of the
            // final SELECT in the statement: the movements part for tipo 0 and 1, and the accounts
            // part for tipo 2.
            sql += " HAVING Valor > 0";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // The same type and month can come back twice, once from accounts and once
                    // from movements. Each row becomes its own DashModel, and no merging happens
                    // here.
                    dashs.Add(new DashModel()
                    {
                        Mes = dr["Mes"].ToString().IsInt(),
                        Tipo = dr["TipoConta"].ToString(),
                        Valor = dr["Valor"].ToString().IsDecimal()
                    });
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        public static List<DashModel> ListarContasPorMes(int tipo, int mes, string ano)
        {
            var dashs = new List<DashModel>();
            string sql = "SELECT " +
                "CASE " +
                "WHEN TipoConta = 1 THEN 'Receber'" +
                "WHEN TipoConta = 2 THEN 'Pagar'" +
                "ELSE 'Outros'" +
                "END TipoConta, " + Connection.DataHoraParaDiaSQL("c.DataVencimento") + " Dia,";
            // tipo 0 sums account values for the chosen month and year, grouped by label and due
            // day.
            if (tipo.Equals(0))
            {
                sql += $" sum(c.Valor) Valor FROM Contas c WHERE c.DataHoraExclusao is null " +
                    $"AND {Connection.DataHoraParaMesSQL("c.DataVencimento")} = {mes} AND {Connection.DataHoraParaAnoSQL("c.DataVencimento")} = {Connection.At(ano)}" +
                    $" GROUP BY TipoConta, {Connection.DataHoraParaDiaSQL("c.DataVencimento")}";
            }
            else if (tipo.Equals(1))
            {
                // tipo 1 counts only accounts that have at least one document that is not deleted,
                // summing the document values per due day.
                sql += $" sum(cd.Valor) Valor FROM ContasDocumentos cd" +
                    $" INNER JOIN Contas c ON c.CodigoConta = cd.RegistroConta AND cd.DataHoraExclusao is null" +
                    $" AND c.DataHoraExclusao is null AND {Connection.DataHoraParaMesSQL("c.DataVencimento")} = {mes} AND {Connection.DataHoraParaAnoSQL("c.DataVencimento")} = {Connection.At(ano)}" +
                    $" GROUP BY TipoConta, {Connection.DataHoraParaDiaSQL("c.DataVencimento")}";
            }
            else if (tipo.Equals(2))
            {
                // tipo 2 uses the same per-account document pre-sum as the yearly query, so an
                // account of 100 with documents totalling 60 adds 40 to its due day.
                sql += $" sum(c.Valor) - ifnull(sum(cd.Valor), 0) Valor" +
                    $" FROM Contas c" +
                    $" LEFT JOIN (SELECT sum(Valor) Valor, RegistroConta FROM ContasDocumentos WHERE DataHoraExclusao is null GROUP BY RegistroConta) as cd ON cd.RegistroConta = c.CodigoConta" +
                    $" WHERE c.DataHoraExclusao is null AND {Connection.DataHoraParaMesSQL("c.DataVencimento")} = {mes} AND {Connection.DataHoraParaAnoSQL("c.DataVencimento")} = {Connection.At(ano)}" +
                $" GROUP BY TipoConta, {Connection.DataHoraParaDiaSQL("c.DataVencimento")}";
            }
            // Movements of the same month and year are added per day for tipo 0 and 1, still
            // leaving out the 'pagamento do convênio' observations.
            if (!tipo.Equals(2))
            {
                sql += $" UNION" +
                $" SELECT CASE " +
                    $"WHEN cm.TipoMovimentacao = 1 THEN 'Receber'" +
                    $"WHEN cm.TipoMovimentacao = 2 THEN 'Pagar'" +
                    $"ELSE 'Outros'" +
                $"END TipoConta, {Connection.DataHoraParaDiaSQL("DataHoraMovimentacao")}, sum(cm.Valor) Valor" +
                    $" FROM CaixasMovimentacoes cm " +
                $"WHERE cm.DataHoraExclusao is null" +
                $"  AND cm.Observacao NOT LIKE 'pagamento do convênio%'" +
                $" AND {Connection.DataHoraParaMesSQL("cm.DataHoraMovimentacao")} = {mes} AND {Connection.DataHoraParaAnoSQL("cm.DataHoraMovimentacao")} = {Connection.At(ano)}" +
                $" GROUP BY TipoConta, {Connection.DataHoraParaDiaSQL("cm.DataHoraMovimentacao")}";
            }
            // As in the yearly query, this condition lands on the last SELECT of the assembled
            // statement.
            sql += " HAVING Valor > 0";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // Dia holds the day of the month returned by the SQL day expression, and Valor
                    // holds the summed amount for that label and day.
                    dashs.Add(new DashModel()
                    {
                        Dia = dr["Dia"].ToString().IsInt(),
                        Tipo = dr["TipoConta"].ToString(),
                        Valor = dr["Valor"].ToString().IsDecimal()
                    });
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        #endregion

        #region Vendas
        /// <summary>
        /// Returns the distinct years with sales that are not deleted, newest first, as strings.
        /// </summary>
        public static List<string> ListarAnosSaidas()
        {
            var anos = new List<String>();
            string sql = "SELECT " + Connection.DataHoraParaAnoSQL("s.DataHoraSaida") +" Ano FROM Saidas s WHERE s.DataHoraExclusao is null GROUP BY " + $"{Connection.DataHoraParaAnoSQL("s.DataHoraSaida")}" + "  ORDER BY Ano DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    anos.Add(dr["Ano"].ToString());
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return anos;
        }
        /// <summary>
        /// Ranks the top 15 products by quantity (tipo 0) or by profit (any other tipo). Profit is
        /// price × quantity + Acrescimo − Desconto − cost × quantity, where cost is the item's
        /// PrecoCusto, or the default price table's cost when the item's is 0. Items with linked
        /// extra products in SaidasItensMercadorias are ranked as combinations, one entry per set
        /// of products.
        /// </summary>
        public static List<DashModel> ListarMercadorias(int tipo, string ano)
        {
            var dashs = new List<DashModel>();
            try
            {
                string sql = string.Empty;
                string sql2 = string.Empty;
                // This value acts as a switch. When it is 0, the combination subquery and the
                // exclusion join are not built at all, and the query ranks only plain items.
                int qtd = SaidasDAO.RecuperarQuantidadeRegistrosSaidasItensMercadorias();
                if (qtd > 0)
                {
                    // The inner query gives one row per sale item with its own quantity and
                    // profit, plus GROUP_CONCAT of the linked product codes. The outer query then
                    // sums items that share the main product, size and code list. Example: two
                    // sales of product 10 size G, each linked to 7, are summed into one row with
                    // Mercadorias "7".
                    sql2 = "SELECT q.RegistroMercadoria, q.NomeMercadoria, q.RegistroTamanho, q.Mercadorias, sum(q.Qtd) Qtd, sum(q.Valor) Valor FROM (" +
                        "select si.RegistroMercadoria, m.NomeMercadoria, si.RegistroTamanho, si.Quantidade Qtd, " +
                        "si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade Valor, " +
                        "GROUP_CONCAT(sim.RegistroMercadoria) Mercadorias from saidasitens si " +
                        "INNER JOIN Saidas s on s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null";
                    if (!ano.Equals("Todos"))
                    {
                        sql2 += " AND " + Connection.DataHoraParaAnoSQL("s.DataHoraSaida") + " = " + Connection.At(ano);
                    }
                    // The INNER JOIN to the default price table means that an item with no entry
                    // for its product and size in that table is left out of both halves of the
                    // ranking.
                    sql2 += $" inner join mercadorias m on m.CodigoMercadoria = si.RegistroMercadoria" +
                        $" inner join tabelasprecomercadorias tpm on tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco}" +
                        $"  and tpm.RegistroMercadoria = si.RegistroMercadoria and tpm.RegistroTamanho = si.RegistroTamanho" +
                        $" INNER join saidasitensmercadorias sim on sim.RegistroSaida = si.RegistroSaida and sim.RegistroItem = si.CodigoItem" +
                        $" group by si.RegistroSaida, si.CodigoItem, si.RegistroMercadoria, si.RegistroTamanho ) q GROUP BY  q.RegistroMercadoria, q.NomeMercadoria, q.RegistroTamanho, q.Mercadorias";
                }
                // The plain-item half returns an empty Mercadorias column so that its columns line
                // up with sql2 for the UNION ALL.
                sql = "SELECT si.RegistroMercadoria, m.NomeMercadoria, si.RegistroTamanho, '' Mercadorias, sum(si.Quantidade) Qtd, " +
                    "sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) Valor " +
                "FROM SaidasItens si " +
                "INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null";
                if (!ano.Equals("Todos"))
                {
                    sql += " AND " + Connection.DataHoraParaAnoSQL("s.DataHoraSaida") + " = " + Connection.At(ano);
                }
                sql += $" INNER JOIN Mercadorias m ON m.CodigoMercadoria = si.RegistroMercadoria " +
                    $"INNER JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco} " +
                    $"AND tpm.RegistroMercadoria = si.RegistroMercadoria AND tpm.RegistroTamanho = si.RegistroTamanho";
                // The LEFT JOIN with the IS NULL test keeps only items without linked products, so
                // a combination item is counted only in the sql2 half and not also under its main
                // product.
                if (qtd > 0)
                {
                    sql +=
                    $" LEFT JOIN SaidasItensMercadorias sim ON sim.RegistroSaida = si.RegistroSaida AND sim.RegistroItem = si.CodigoItem" +
                    $" WHERE sim.RegistroSaida is null";
                }
                sql += $" GROUP BY si.RegistroMercadoria, m.NomeMercadoria, si.RegistroTamanho HAVING Valor > 0";
                // With no combination records, the plain query alone is ordered by the chosen
                // measure and cut to 15 rows.
                if (qtd.Equals(0))
                {
                    sql += " ORDER BY" + (tipo.Equals(0) ? " Qtd DESC" : " Valor DESC") + " LIMIT 15";
                }
                // After UNION ALL, the ORDER BY and LIMIT apply to the combined result, so plain
                // products and combinations compete for the same 15 places.
                if (qtd > 0)
                {
                    sql += " UNION ALl " + sql2 + " ORDER BY";
                    sql += tipo.Equals(0) ? " Qtd DESC" : " Valor DESC";
                    sql += " LIMIT 15";
                }
               
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // Tipo carries the product code, Obs the size code and Obs2 the linked product
                    // codes. Valor holds quantity or profit according to tipo.
                    var model = new DashModel()
                    {
                        Tipo = dr["RegistroMercadoria"].ToString(),
                        Descricao = dr["NomeMercadoria"].ToString(),
                        Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal(),
                        Obs = dr["RegistroTamanho"].ToString(),
                        Obs2 = dr["Mercadorias"].ToString()
                    };
                    // A combination gets a fractional description. With main product A and linked
                    // codes "7,3", qtdMercs is 3 and Descricao becomes "1/3 A 1/3 name7 1/3
                    // name3". Each linked name comes from one MercadoriasDAO.RecuperarMin call per
                    // code.
                    if (!model.Obs2.Equals(string.Empty))
                    {
                        var listaMercs = new List<int>() { model.Tipo.IsInt() };
                        var mercadorias = model.Obs2.Split(',');
                        var qtdMercs = mercadorias.Length + 1;
                        model.Descricao = $"1/{qtdMercs} {model.Descricao}";
                        foreach (var mercadoria in mercadorias)
                        {
                            listaMercs.Add(mercadoria.IsInt());
                            MercadoriaMin merc = MercadoriasDAO.RecuperarMin(mercadoria.IsInt());
                            model.Descricao += $" 1/{qtdMercs} {merc.NomeMercadoria}";
                        }
                        // Sorting the codes builds a key that does not depend on which product was
                        // the main one or on the order of GROUP_CONCAT. Main 10 with "7,3" and
                        // main 3 with "10,7" both become "3,7,10".
                        listaMercs = listaMercs.OrderBy(x => x).ToList();
                        model.Obs2 = string.Empty;
                        foreach (var mercadoria in listaMercs)
                        {
                            if (!model.Obs2.Equals(string.Empty))
                            {
                                model.Obs2 += ",";
                            }
                            model.Obs2 += mercadoria.ToString();
                        }
                        // When an earlier entry already has the same key, this row's Valor is
                        // added to it and the row is dropped. This can leave fewer than 15
                        // entries, and the first entry's description and size are the ones kept.
                        var item = dashs.FirstOrDefault(x => x.Obs2.Equals(model.Obs2));
                        if (item is not null)
                        {
                            item.Valor += model.Valor;
                            continue;
                        }
                    }
                    // A non-empty size is appended in parentheses, for example "1/2 A 1/2 B (G)".
                    if (!model.Obs.Equals(string.Empty))
                    {
                        model.Descricao += " (" + model.Obs + ")";
                    }
                    dashs.Add(model);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Monthly detail for one ranking entry. With mercadorias empty, it sums plain items of the
        /// given product and size. Otherwise mercadorias is a sorted key like Obs2 from
        /// ListarMercadorias, and only combination items whose key matches are summed. The year is
        /// always filtered, and ValorCusto and ValorVenda give cost and sale totals next to Valor.
        /// </summary>
        public static List<DashModel> ListarMercadoriaPorAno(int tipo, string ano, int codigoMercadoria, string codigoTamanho, string mercadorias)
        {
            var dashs = new List<DashModel>();
            string sql = string.Empty;    
            if (mercadorias.Equals(string.Empty))
            {
                // The LEFT JOIN with the IS NULL test keeps only items without linked products,
                // matching the plain half of ListarMercadorias.
                sql = $"SELECT {Connection.DataHoraParaMesSQL("s.DataHoraSaida")} Mes, sum(si.Quantidade) Qtd, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) Valor, " +
                    $"sum(CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) ValorCusto, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto) ValorVenda  " +
                "FROM SaidasItens si " +
                $"INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null" +
                $" AND si.RegistroMercadoria = {codigoMercadoria} AND si.RegistroTamanho={Connection.At(codigoTamanho)}" +
                $" INNER JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco} " +
                $"AND tpm.RegistroMercadoria = si.RegistroMercadoria AND tpm.RegistroTamanho = si.RegistroTamanho" +
                $" LEFT JOIN SaidasItensMercadorias sim ON sim.RegistroSaida = si.RegistroSaida AND sim.RegistroItem = si.CodigoItem " +
                $"WHERE sim.RegistroSaida is null AND {Connection.DataHoraParaAnoSQL("s.DataHoraSaida")} = {Connection.At(ano)} " +
                $"GROUP BY {Connection.DataHoraParaMesSQL("s.DataHoraSaida")} HAVING Valor > 0";
            }
            else
            {
                // This query returns every combination item of the given size in the year, one row
                // per sale item, with its linked codes concatenated. The product filter happens
                // afterwards in C#, because the main product of a matching item can be any member
                // of the set.
                sql = $"select {Connection.DataHoraParaMesSQL("s.DataHoraSaida")} Mes, si.RegistroMercadoria, si.Quantidade Qtd, " +
                    "si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade Valor, " +
                    "CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade ValorCusto, " +
                    "si.Preco * si.Quantidade + si.Acrescimo - si.Desconto ValorVenda, " +
                    "GROUP_CONCAT(sim.RegistroMercadoria) Mercs from saidasitens si " +
                    $"INNER JOIN Saidas s on s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null AND {Connection.DataHoraParaAnoSQL("s.DataHoraSaida")} = {Connection.At(ano)}" +
                    $" AND si.RegistroTamanho={Connection.At(codigoTamanho)} " +
                    $"inner join mercadorias m on m.CodigoMercadoria = si.RegistroMercadoria" +
                    $" inner join tabelasprecomercadorias tpm on tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco} " +
                        $" and tpm.RegistroMercadoria = si.RegistroMercadoria and tpm.RegistroTamanho = si.RegistroTamanho" +
                    $" INNER join saidasitensmercadorias sim on sim.RegistroSaida = si.RegistroSaida and sim.RegistroItem = si.CodigoItem" +
                    $" group by si.RegistroSaida, si.CodigoItem";
            }
            try
            {               
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    if (mercadorias.Equals(string.Empty))
                    {
                        dashs.Add(new DashModel()
                        {
                            Mes = dr["Mes"].ToString().IsInt(),
                            Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal(),
                            ValorCusto = dr["ValorCusto"].ToString().IsDecimal(),
                            ValorVenda = dr["ValorVenda"].ToString().IsDecimal()
                        });
                    }
                    else
                    {
                        // The key is rebuilt exactly as in ListarMercadorias: the main code plus
                        // the split linked codes, sorted and comma-joined. Main 10 with "7,3"
                        // gives "3,7,10", which matches mercadorias "3,7,10".
                        var listaMercs = new List<int>() { dr["RegistroMercadoria"].ToString().IsInt() };
                        foreach (var item in dr["Mercs"].ToString().Split(','))
                        {
                            listaMercs.Add(item.IsInt());
                        }
                        var concat = string.Empty;
                        listaMercs = listaMercs.OrderBy(x => x).ToList();
                        foreach (var mercadoria in listaMercs)
                        {
                            if (!concat.Equals(string.Empty))
                            {
                                concat += ",";
                            }
                            concat += mercadoria.ToString();
                        }
                        if (concat.Equals(mercadorias))
                        {
                            // Matching items are summed per month. The first item of a month
                            // creates the entry, and later items add their quantity or profit,
                            // cost and sale value to it.
                            var item = dashs.FirstOrDefault(x => x.Mes.Equals(dr["Mes"].ToString().IsInt()));
                            if (item is not null)
                            {
                                item.Valor+= tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal();
                                item.ValorCusto += dr["ValorCusto"].ToString().IsDecimal();
                                item.ValorVenda += dr["ValorVenda"].ToString().IsDecimal();
                            }
                            else
                            {
                                dashs.Add(new DashModel()
                                {
                                    Mes = dr["Mes"].ToString().IsInt(),
                                    Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal(),
                                    ValorCusto = dr["ValorCusto"].ToString().IsDecimal(),
                                    ValorVenda = dr["ValorVenda"].ToString().IsDecimal()
                                });
                            }
                        }
                    }
                    
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Daily version of ListarMercadoriaPorAno for one month of one year. With mercadorias
        /// empty it sums plain items of the product and size, and otherwise it sums combination
        /// items whose sorted key equals mercadorias.
        /// </summary>
        public static List<DashModel> ListarMercadoriaPorMes(int tipo, int mes, string ano, int codigoMercadoria, string codigoTamanho, string mercadorias)
        {
            var dashs = new List<DashModel>();
            string sql = string.Empty;
            if (mercadorias.Equals(string.Empty))
            {
                // The plain branch applies the product, size, year and month filters in the Saidas
                // join and excludes items with linked products, then groups by sale day.
                sql = $"SELECT {Connection.DataHoraParaDiaSQL("s.DataHoraSaida")} Dia, sum(si.Quantidade) Qtd, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) Valor, " +
                    $"sum(CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) ValorCusto, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto) ValorVenda  " +
                "FROM SaidasItens si " +
                $"INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null" +
                $" AND si.RegistroMercadoria = {codigoMercadoria} AND si.RegistroTamanho={Connection.At(codigoTamanho)}" +
                    $" AND {Connection.DataHoraParaAnoSQL("s.DataHoraSaida")} = {Connection.At(ano)} AND {Connection.DataHoraParaMesSQL("s.DataHoraSaida")} = {mes}" +
                $" INNER JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco} " +
                $"AND tpm.RegistroMercadoria = si.RegistroMercadoria AND tpm.RegistroTamanho = si.RegistroTamanho" +
                $" LEFT JOIN SaidasItensMercadorias sim ON sim.RegistroSaida = si.RegistroSaida AND sim.RegistroItem = si.CodigoItem " +
                $"WHERE sim.RegistroSaida is null " +
                $"GROUP BY {Connection.DataHoraParaDiaSQL("s.DataHoraSaida")} HAVING Valor > 0";
            }
            else
            {
                // The combination branch returns one row per combination item of the size in that
                // month, and the code below selects those with the wanted key.
                sql = $"select {Connection.DataHoraParaDiaSQL("s.DataHoraSaida")} Dia, si.RegistroMercadoria, si.Quantidade Qtd, " +
                    "si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade Valor, " +
                    "CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade ValorCusto, " +
                    "si.Preco * si.Quantidade + si.Acrescimo - si.Desconto ValorVenda, " +
                    "GROUP_CONCAT(sim.RegistroMercadoria) Mercs from saidasitens si " +
                    $"INNER JOIN Saidas s on s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null " +
                    $"AND si.RegistroTamanho={Connection.At(codigoTamanho)}" +
                    $" AND {Connection.DataHoraParaAnoSQL("s.DataHoraSaida")} = {Connection.At(ano)} AND {Connection.DataHoraParaMesSQL("s.DataHoraSaida")} = {mes}" +
                    $" inner join mercadorias m on m.CodigoMercadoria = si.RegistroMercadoria" +
                    $" inner join tabelasprecomercadorias tpm on tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco} and tpm.RegistroMercadoria = si.RegistroMercadoria and tpm.RegistroTamanho = si.RegistroTamanho" +
                    $" INNER join saidasitensmercadorias sim on sim.RegistroSaida = si.RegistroSaida and sim.RegistroItem = si.CodigoItem" +
                    $" group by si.RegistroSaida, si.CodigoItem";
            }
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    if (mercadorias.Equals(string.Empty))
                    {
                        dashs.Add(new DashModel()
                        {
                            Dia = dr["Dia"].ToString().IsInt(),
                            Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal(),
                            ValorCusto = dr["ValorCusto"].ToString().IsDecimal(),
                            ValorVenda = dr["ValorVenda"].ToString().IsDecimal()
                        });
                    }
                    else
                    {
                        // Same key construction as the yearly method. The list is ordered
                        // numerically before joining, so the order of codes matches the keys built
                        // in ListarMercadorias.
                        var listaMercs = new List<int>() { dr["RegistroMercadoria"].ToString().IsInt() };
                        foreach (var item in dr["Mercs"].ToString().Split(','))
                        {
                            listaMercs.Add(item.IsInt());
                        }
                        var concat = string.Empty;
                        listaMercs = listaMercs.OrderBy(x => x).ToList();
                        foreach (var mercadoria in listaMercs)
                        {
                            if (!concat.Equals(string.Empty))
                            {
                                concat += ",";
                            }
                            concat += mercadoria.ToString();
                        }
                        if (concat.Equals(mercadorias))
                        {
                            // Matching rows are merged per day: the first row creates the entry
                            // and later rows add quantity or profit, cost and sale value.
                            var item = dashs.FirstOrDefault(x => x.Dia.Equals(dr["Dia"].ToString().IsInt()));
                            if (item is not null)
                            {
                                item.Valor += tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal();
                                item.ValorCusto += dr["ValorCusto"].ToString().IsDecimal();
                                item.ValorVenda += dr["ValorVenda"].ToString().IsDecimal();
                            }
                            else
                            {
                                dashs.Add(new DashModel()
                                {
                                    Dia = dr["Dia"].ToString().IsInt(),
                                    Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal(),
                                    ValorCusto = dr["ValorCusto"].ToString().IsDecimal(),
                                    ValorVenda = dr["ValorVenda"].ToString().IsDecimal()
                                });
                            }
                        }
                    }
                    
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Ranks the top 15 categories by quantity (tipo 0) or profit. Each item counts under the
        /// category of its own RegistroMercadoria, including items that have linked products. The
        /// same cost fallback and price table join as the product ranking apply.
        /// </summary>
        public static List<DashModel> ListarCategorias(int tipo, string ano)
        {
            var dashs = new List<DashModel>();
            string sql = $"SELECT c.CodigoCategoria, c.NomeCategoria, sum(si.Quantidade) Qtd, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) Valor " +
                "FROM SaidasItens si " +
                "INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null";
            if (!ano.Equals("Todos"))
            {
                sql += " AND " + Connection.DataHoraParaAnoSQL("s.DataHoraSaida") + " = " + Connection.At(ano);
            }
            // Items whose product has no category row, or no entry in the default price table for
            // product and size, fall out through the INNER JOINs.
            sql +=  $" INNER JOIN Mercadorias m ON m.CodigoMercadoria = si.RegistroMercadoria " +
                $"INNER JOIN Categorias c ON c.CodigoCategoria = m.RegistroCategoria " +
                $"INNER JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco} " +
                    $"AND tpm.RegistroMercadoria = si.RegistroMercadoria AND tpm.RegistroTamanho = si.RegistroTamanho" +
            $" GROUP BY c.CodigoCategoria, c.NomeCategoria HAVING Valor > 0 ORDER BY";
            sql += tipo.Equals(0) ? " Qtd DESC" : " Valor DESC";
            sql += " LIMIT 15";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // Tipo holds the category code, which callers can pass on as codigoCategoria
                    // to the detail methods.
                    var dash = new DashModel()
                    {
                        Tipo = dr["CodigoCategoria"].ToString(),
                        Descricao = dr["NomeCategoria"].ToString(),
                        Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        public static List<DashModel> ListarCategoriaPorAno(int tipo, string ano, int codigoCategoria)
        {
            var dashs = new List<DashModel>();
            string sql = $"SELECT " + Connection.DataHoraParaMesSQL("s.DataHoraSaida") + " Mes, sum(si.Quantidade) Qtd, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) Valor, " +
                    $"sum(CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) ValorCusto, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto) ValorVenda  " +
                "FROM SaidasItens si " +
                "INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null";
            if (!ano.Equals("Todos"))
            {
                sql += " AND " + Connection.DataHoraParaAnoSQL("s.DataHoraSaida") + " = " + Connection.At(ano);
            }
            // The category filter is applied in the Mercadorias join, so only items of products in
            // that category remain.
            sql += $" INNER JOIN Mercadorias m ON m.CodigoMercadoria = si.RegistroMercadoria AND m.RegistroCategoria = {codigoCategoria}" +
                $" INNER JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco} " +
                    $"AND tpm.RegistroMercadoria = si.RegistroMercadoria AND tpm.RegistroTamanho = si.RegistroTamanho" +
            $" GROUP BY {Connection.DataHoraParaMesSQL("s.DataHoraSaida")} HAVING Valor > 0 ";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // ValorCusto and ValorVenda are always filled whatever tipo is, so a chart can
                    // show cost and sale value beside the chosen measure.
                    var dash = new DashModel()
                    {
                        Mes = dr["Mes"].ToString().IsInt(),
                        Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal(),
                        ValorCusto = dr["ValorCusto"].ToString().IsDecimal(),
                        ValorVenda = dr["ValorVenda"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Daily quantity or profit of one category for one month of one year. Here the month and
        /// year filters are always applied.
        /// </summary>
        public static List<DashModel> ListarCategoriaPorMes(int tipo, int mes, string ano, int codigoCategoria)
        {
            var dashs = new List<DashModel>();
            string sql = $"SELECT {Connection.DataHoraParaDiaSQL("s.DataHoraSaida")} Dia, sum(si.Quantidade) Qtd, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto - CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) Valor, " +
                    $"sum(CASE WHEN si.PrecoCusto = 0 THEN tpm.PrecoCusto ELSE si.PrecoCusto END * si.Quantidade) ValorCusto, " +
                    $"sum(si.Preco * si.Quantidade + si.Acrescimo - si.Desconto) ValorVenda  " +
                "FROM SaidasItens si " +
                $"INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida AND s.DataHoraExclusao is null AND si.DataHoraExclusao is null " +
                $"AND {Connection.DataHoraParaMesSQL("DataHoraSaida")} = {mes} AND {Connection.DataHoraParaAnoSQL("DataHoraSaida")} = {Connection.At(ano)}" +
                $" INNER JOIN Mercadorias m ON m.CodigoMercadoria = si.RegistroMercadoria AND m.RegistroCategoria = {codigoCategoria}" +
                $" INNER JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco} " +
                    $"AND tpm.RegistroMercadoria = si.RegistroMercadoria AND tpm.RegistroTamanho = si.RegistroTamanho" +
            $" GROUP BY {Connection.DataHoraParaDiaSQL("s.DataHoraSaida")} HAVING Valor > 0";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    var dash = new DashModel()
                    {
                        Dia = dr["Dia"].ToString().IsInt(),
                        Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal(),
                        ValorCusto = dr["ValorCusto"].ToString().IsDecimal(),
                        ValorVenda = dr["ValorVenda"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Sales per type and month. tipo 0 counts sales and any other tipo sums their totals.
        /// TipoSaida 1 to 4 map to 'Comandas', 'Deliverys', 'Tickets' and 'PDV', and anything else
        /// to 'Outros'.
        /// </summary>
        public static List<DashModel> ListarVendasPorAno(int tipo, string ano)
        {
            var dashs = new List<DashModel>();
            // The inner query gives one row per sale: the item totals plus ValorTaxaGarcom and
            // TaxaEntrega, added once per sale because they sit outside the sum and in the GROUP
            // BY. Example: items of 2 × 15 − 5, plus fee 2.5 and delivery 5, give 32.5. The outer
            // query then counts and sums those rows by type and month.
            string sql = "SELECT Tipo, Mes, count(CodigoSaida) Qtd, sum(Valor) Valor FROM (SELECT " +
                "CASE " +
                "WHEN TipoSaida = 1 THEN 'Comandas'" +
                "WHEN TipoSaida = 2 THEN 'Deliverys'" +
                "WHEN TipoSaida = 3 THEN 'Tickets'" +
                "WHEN TipoSaida = 4 THEN 'PDV'" +
                "ELSE 'Outros'" +
                "END Tipo, " + Connection.DataHoraParaMesSQL("DataHoraSaida") + " Mes,\r\n" +
                "CodigoSaida,\r\n" +
                "sum(SaidasItens.Quantidade * SaidasItens.Preco + SaidasItens.Acrescimo - SaidasItens.Desconto) + Saidas.ValorTaxaGarcom + Saidas.TaxaEntrega Valor\r\n" +
                "\tFROM Saidas" +
                "\nINNER JOIN SaidasItens ON RegistroSaida = CodigoSaida AND Saidas.DataHoraExclusao is null AND SaidasItens.DataHoraExclusao is null";
            if (!ano.Equals("Todos"))
            {
                sql += " AND " + Connection.DataHoraParaAnoSQL("DataHoraSaida") + " = " + Connection.At(ano);
            }
            sql += " GROUP BY CodigoSaida, Saidas.ValorTaxaGarcom, Saidas.TaxaEntrega) Vendas GROUP BY Tipo, Mes";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // The count column is read through IsInt and the total through IsDecimal, and
                    // either one ends up in Valor depending on tipo.
                    var dash = new DashModel()
                    {
                        Mes = dr["Mes"].ToString().IsInt(),
                        Tipo = dr["Tipo"].ToString(),
                        Valor = tipo == 0 ? dr["Qtd"].ToString().IsInt() : dr["Valor"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Daily version of ListarVendasPorAno for one month of one year, with the same per-sale
        /// total including waiter and delivery fees.
        /// </summary>
        public static List<DashModel> ListarVendasPorMes(int tipo, int mes, string ano)
        {
            var dashs = new List<DashModel>();
            string sql = $"SELECT Tipo, Dia, count(CodigoSaida) Qtd, sum(Valor) Valor FROM (SELECT " +
                "CASE " +
                "WHEN TipoSaida = 1 THEN 'Comandas'" +
                "WHEN TipoSaida = 2 THEN 'Deliverys'" +
                "WHEN TipoSaida = 3 THEN 'Tickets'" +
                "WHEN TipoSaida = 4 THEN 'PDV'" +
                "ELSE 'Outros'" +
                $"END Tipo, {Connection.DataHoraParaDiaSQL("DataHoraSaida")} Dia,\r\n" +
                "CodigoSaida,\r\n" +
                "sum(SaidasItens.Quantidade * SaidasItens.Preco + SaidasItens.Acrescimo - SaidasItens.Desconto) + Saidas.ValorTaxaGarcom + Saidas.TaxaEntrega Valor\r\n" +
                "\tFROM Saidas" +
                "\nINNER JOIN SaidasItens ON RegistroSaida = CodigoSaida AND SaidasItens.DataHoraExclusao is null" +
                $"\nWHERE Saidas.DataHoraExclusao is null AND {Connection.DataHoraParaAnoSQL("DataHoraSaida")} = {Connection.At(ano)} " +
                $"AND {Connection.DataHoraParaMesSQL("DataHoraSaida")} = {mes}" +
                "\nGROUP BY CodigoSaida, Saidas.ValorTaxaGarcom, Saidas.TaxaEntrega) Vendas GROUP BY Tipo, Dia";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    var dash = new DashModel()
                    {
                        Dia = dr["Dia"].ToString().IsInt(),
                        Tipo = dr["Tipo"].ToString(),
                        Valor = tipo == 0 ? dr["Qtd"].ToString().IsInt() : dr["Valor"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        #endregion

        #region Usuarios
        /// <summary>
        /// Ranks the top 15 users by how many items they registered (tipo 0) or by the value of
        /// those items. This value is price × quantity + Acrescimo − Desconto, with no cost
        /// subtracted.
        /// </summary>
        public static List<DashModel> ListarUsuarios(int tipo, string ano)
        {
            var dashs = new List<DashModel>();
            // Items with RegistroUsuario 0 are left out, and the INNER JOIN to Usuarios drops
            // users that are deleted.
            string sql = $"SELECT Usuarios.CodigoUsuario, Usuarios.NomeUsuario, count(CodigoItem) Qtd, " +
                    $"sum(Preco * Quantidade + Acrescimo - Desconto) Valor " +
                "\tFROM Saidas\r\n" +
                "INNER JOIN SaidasItens ON RegistroSaida = CodigoSaida AND Saidas.DataHoraExclusao is null AND SaidasItens.DataHoraExclusao is null " +
                    $"AND SaidasItens.RegistroUsuario <> 0";
            if (!ano.Equals("Todos"))
            {
                sql += " AND " + Connection.DataHoraParaAnoSQL("DataHoraSaida") + " = " + Connection.At(ano);
            }
            sql += " INNER JOIN Usuarios ON Usuarios.CodigoUsuario = SaidasItens.RegistroUsuario\r\n" +
                    $"AND Usuarios.DataHoraExclusao IS NULL\r\n" +
                "GROUP BY Usuarios.CodigoUsuario, Usuarios.NomeUsuario \r\nORDER BY ";
            sql += tipo.Equals(0) ? " Qtd DESC" : " Valor DESC";
            sql += " LIMIT 15";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // Tipo carries the user code, which callers can pass as codigoUsuario to the
                    // per-year and per-month methods.
                    var dash = new DashModel()
                    {
                        Descricao = dr["NomeUsuario"].ToString(),
                        Tipo = dr["CodigoUsuario"].ToString(),
                        Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        public static Dictionary<int, decimal> ListarUsuarioPorAno(int tipo, string ano, int codigoUsuario)
        {
            var dashs = new Dictionary<int, decimal>();
            string sql = $"SELECT {Connection.DataHoraParaMesSQL("DataHoraSaida")} Mes, count(CodigoItem) Qtd, " +
                    $"sum(Preco * Quantidade + Acrescimo - Desconto) Valor " +
                "\tFROM Saidas\r\n" +
                "INNER JOIN SaidasItens ON RegistroSaida = CodigoSaida AND Saidas.DataHoraExclusao is null AND SaidasItens.DataHoraExclusao is null " +
                    $"AND SaidasItens.RegistroUsuario = {codigoUsuario}\r\n" +
                $"INNER JOIN Usuarios as u ON u.CodigoUsuario = SaidasItens.RegistroUsuario " +
                    $"AND SaidasItens.RegistroUsuario = {codigoUsuario}";
            if (!ano.Equals("Todos"))
            {
                sql += " AND " + Connection.DataHoraParaAnoSQL("DataHoraSaida") + " = " + Connection.At(ano);
            }
            sql += " WHERE u.DataHoraExclusao IS NULL GROUP BY " + Connection.DataHoraParaMesSQL("DataHoraSaida");
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // The month key comes from the Mes column through IsInt. The value is the
                    // count or the sum, depending on tipo.
                    dashs.Add(dr["Mes"].ToString().IsInt(), tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal());
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Daily item count (tipo 0) or item value for one user in one month of one year. Filtering
        /// is done on SaidasItens.RegistroUsuario only, with no join to Usuarios.
        /// </summary>
        public static List<DashModel> ListarUsuarioPorMes(int tipo, int mes, string ano, int codigoUsuario)
        {
            var dashs = new List<DashModel>();
            string sql = $"SELECT {Connection.DataHoraParaDiaSQL("DataHoraSaida")} Dia, count(CodigoItem) Qtd, " +
                    $"sum(Preco * Quantidade + Acrescimo - Desconto) Valor " +
                "\tFROM Saidas\r\n" +
                "INNER JOIN SaidasItens ON RegistroSaida = CodigoSaida AND Saidas.DataHoraExclusao is null AND SaidasItens.DataHoraExclusao is null " +
                    $"AND {Connection.DataHoraParaAnoSQL("DataHoraSaida")} = {Connection.At(ano)} AND {Connection.DataHoraParaMesSQL("DataHoraSaida")} = {mes}\r\n" +
                    $"AND SaidasItens.RegistroUsuario = {codigoUsuario}\r\n" +
                $"GROUP BY {Connection.DataHoraParaDiaSQL("DataHoraSaida")}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // The count is read through IsDecimal here, unlike the sales-by-type methods,
                    // which read it through IsInt.
                    var dash = new DashModel()
                    {
                        Dia = dr["Dia"].ToString().IsInt(),
                        Valor = tipo.Equals(0) ? dr["Qtd"].ToString().IsDecimal() : dr["Valor"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        #endregion

        #region Clientes
        /// <summary>
        /// Returns the distinct years in which entities still present were registered, newest
        /// first.
        /// </summary>
        public static List<string> ListarAnosClientes()
        {
            var anos = new List<string>();
            string sql = "SELECT " + Connection.DataHoraParaAnoSQL("e.DataCadastro") + " Ano FROM Entidades e WHERE e.DataHoraExclusao is null GROUP BY " + Connection.DataHoraParaAnoSQL("e.DataCadastro") + " ORDER BY Ano DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    anos.Add(dr["Ano"].ToString());
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return anos;
        }
        public static Dictionary<int, decimal> ListarClientesPorAno(string ano)
        {
            var dashs = new Dictionary<int, decimal>();
            string sql = "SELECT " + Connection.DataHoraParaMesSQL("DataCadastro") + " Mes, count(CodigoEntidade) Qtd\r\n" +
                "\tFROM Entidades\r\n" +
                "WHERE DataHoraExclusao is null";
            if (!ano.Equals("Todos"))
            {
                sql += " AND " + Connection.DataHoraParaAnoSQL("DataCadastro") + " = " + Connection.At(ano);
            }
            sql += " GROUP BY " + Connection.DataHoraParaMesSQL("DataCadastro");
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // Each month occurs once because the query groups only by month, so Add does
                    // not meet the same key twice.
                    dashs.Add(dr["Mes"].ToString().IsInt(), dr["Qtd"].ToString().IsDecimal());
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Counts entities registered on each day of one month of one year. The count is stored in
        /// Valor.
        /// </summary>
        public static List<DashModel> ListarClientesPorMes(int mes, string ano)
        {
            var dashs = new List<DashModel>();
            string sql = $"SELECT {Connection.DataHoraParaDiaSQL("DataCadastro")} Dia, count(CodigoEntidade) Qtd\r\n" +
                "\tFROM Entidades\r\n" +
                $"WHERE DataHoraExclusao is null AND {Connection.DataHoraParaAnoSQL("DataCadastro")} = {Connection.At(ano)} " +
                $"AND {Connection.DataHoraParaMesSQL("DataCadastro")} = {mes}\r\n" +
                $"GROUP BY {Connection.DataHoraParaDiaSQL("DataCadastro")}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    var dash = new DashModel()
                    {
                        Dia = dr["Dia"].ToString().IsInt(),
                        Valor = dr["Qtd"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        #endregion

        #region FormasPagamento
        /// <summary>
        /// Returns the distinct years with cash movements that are not deleted, newest first.
        /// </summary>
        public static List<string> ListarAnosFormasPagamento()
        {
            var anos = new List<String>();
            string sql = "SELECT " + Connection.DataHoraParaAnoSQL("cm.DataHoraMovimentacao") +  " Ano FROM CaixasMovimentacoes cm WHERE cm.DataHoraExclusao is null GROUP BY " + Connection.DataHoraParaAnoSQL("cm.DataHoraMovimentacao") + " ORDER BY Ano DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    anos.Add(dr["Ano"].ToString());
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return anos;
        }
        /// <summary>
        /// Sums incoming cash movements (TipoMovimentacao 1) per payment method. Only methods with
        /// a positive total are kept.
        /// </summary>
        public static List<DashModel> ListarFormasPagamento(string ano)
        {
            var dashs = new List<DashModel>();
            string sql = "SELECT RegistroFormaPagamento, NomeFormaPagamento, sum(Valor) Valor \r\n" +
            "\tFROM CaixasMovimentacoes\r\n" +
            "INNER JOIN FormasPagamento ON CodigoFormaPagamento = RegistroFormaPagamento\r\n" +
            "WHERE TipoMovimentacao = 1 AND CaixasMovimentacoes.DataHoraExclusao is null";
            if (!ano.Equals("Todos"))
            {
                sql += " AND " + Connection.DataHoraParaAnoSQL("DataHoraMovimentacao") + " = " + Connection.At(ano);
            }
            sql += " GROUP BY RegistroFormaPagamento, NomeFormaPagamento HAVING Valor > 0";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // Tipo holds the payment method code, which callers can pass as codigo to the
                    // per-year and per-month methods.
                    var dash = new DashModel()
                    {
                        Tipo = dr["RegistroFormaPagamento"].ToString(),
                        Descricao = dr["NomeFormaPagamento"].ToString(),
                        Valor = dr["Valor"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Monthly incoming totals of one payment method as a month → value dictionary. Grouping by
        /// method and month gives one row per month for the single method, so each key appears
        /// once.
        /// </summary>
        public static Dictionary<int, decimal> ListarFormasPagamentoPorAno(int codigo, string ano)
        {
            var dashs = new Dictionary<int, decimal>();
            string sql = "SELECT RegistroFormaPagamento, NomeFormaPagamento, " +
            "" + Connection.DataHoraParaMesSQL("DataHoraMovimentacao") + " Mes, sum(Valor) Valor \r\n" +
            "\tFROM CaixasMovimentacoes\r\n" +
            "INNER JOIN FormasPagamento ON CodigoFormaPagamento = RegistroFormaPagamento\r\n" +
            $"WHERE TipoMovimentacao = 1 AND CaixasMovimentacoes.DataHoraExclusao is null AND RegistroFormaPagamento = {codigo}";
            if (!ano.Equals("Todos"))
            {
                sql += " AND " + Connection.DataHoraParaAnoSQL("DataHoraMovimentacao") + " = " + Connection.At(ano);
            }
            sql += " GROUP BY RegistroFormaPagamento, NomeFormaPagamento, " +
             "" + Connection.DataHoraParaMesSQL("DataHoraMovimentacao") + " HAVING Valor > 0";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    dashs.Add(dr["Mes"].ToString().IsInt(), dr["Valor"].ToString().IsDecimal());
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        /// <summary>
        /// Daily incoming totals of one payment method for one month of one year. Each DashModel
        /// carries the method name in Tipo.
        /// </summary>
        public static List<DashModel> ListarFormasPagamentoPorMes(int codigo, int mes, string ano)
        {
            var dashs = new List<DashModel>();
            string sql = "SELECT RegistroFormaPagamento, NomeFormaPagamento, " +
            "" + Connection.DataHoraParaDiaSQL("DataHoraMovimentacao") + " Dia, sum(Valor) Valor \r\n" +
            "\tFROM CaixasMovimentacoes\r\n" +
            "INNER JOIN FormasPagamento ON CodigoFormaPagamento = RegistroFormaPagamento\r\n" +
            $"WHERE TipoMovimentacao = 1 AND CaixasMovimentacoes.DataHoraExclusao is null AND {Connection.DataHoraParaMesSQL("DataHoraMovimentacao")} = {mes} " +
            $"AND {Connection.DataHoraParaAnoSQL("DataHoraMovimentacao")} = {Connection.At(ano)} AND RegistroFormaPagamento = {codigo}";
            // Grouping by method and day gives one row per day, and days whose total is not
            // positive are dropped.
            sql += " GROUP BY RegistroFormaPagamento, NomeFormaPagamento, " +
            "" + Connection.DataHoraParaDiaSQL("DataHoraMovimentacao") + " HAVING Valor > 0";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    var dash = new DashModel()
                    {
                        Dia = dr["Dia"].ToString().IsInt(),
                        Tipo = dr["NomeFormaPagamento"].ToString(),
                        Valor = dr["Valor"].ToString().IsDecimal()
                    };
                    dashs.Add(dash);
                }
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex, true); }
            return dashs;
        }
        #endregion
    }
}
