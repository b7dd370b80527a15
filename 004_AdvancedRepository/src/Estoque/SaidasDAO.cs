/*
 * Loads and saves sales exits (Saidas) and their item rows in the database through Connection. It
 * also handles the per-item child tables for extra mercadorias, complementos and observações, and
 * builds the period, payment, waiter-fee and couvert report queries. Rows become objects in
 * Definir and DefinirItem, which read columns whose names come from Saida properties via nameof,
 * so the SQL in Campos and CamposItens must stay in step with those property names. Excluir and
 * Liberar change the saida row first and, only when that succeeds, walk ListarItens to apply
 * ExcluirItem or LiberarItem to each item. Most readers catch exceptions, hand them to
 * RecuperarErro and return an empty object, an empty list, zero or -1 instead of throwing.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Financeiro.Caixa;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Repository.Cadastros;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using static Advanced.Functions.Auxiliar;
using Mercadoria = Advanced.Domain.Entities.Cadastros.Mercadoria;

namespace Advanced.Repository.Estoque
{
    public static class SaidasDAO
    {
        /// <summary>
        /// Table name shared by Campos, the write calls and ConfirmarImpressaoItem. That method
        /// builds its table name by appending "Itens" to this value, so changing it also changes
        /// the table that method updates.
        /// </summary>
        public static string NomeTabela { get; } = "Saidas";

        /// <summary>
        /// Column list and FROM clause in one string, so callers write "SELECT {Campos} WHERE ...".
        /// Entidades is joined twice: unaliased for the customer and aliased as Entregador for the
        /// courier. Usuarios is aliased as UsuarioExclusao. Because the aliases and column names
        /// come from nameof, they resolve to names like NomeEntidade, NomeEntregador and
        /// NomeUsuarioExclusao, which are exactly the columns Definir reads. Renaming a Saida
        /// property therefore changes the SQL.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*, 
            {EntidadesDAO.NomeTabela}.Nome{nameof(Entidade)}, 
            {nameof(Saida.Entregador)}.Nome{nameof(Entidade)} Nome{nameof(Saida.Entregador)}, 
            {nameof(Saida.UsuarioExclusao)}.NomeUsuario Nome{nameof(Saida.UsuarioExclusao)}, {nameof(Saida.UsuarioExclusao)}.NomeUsuario
        FROM {NomeTabela}
        LEFT JOIN {UsuariosDAO.NomeTabela} {nameof(Saida.UsuarioExclusao)} ON {nameof(Saida.UsuarioExclusao)}.CodigoUsuario = {NomeTabela}.Registro{nameof(Saida.UsuarioExclusao)}
        LEFT JOIN {EntidadesDAO.NomeTabela} ON {EntidadesDAO.NomeTabela}.CodigoEntidade = {NomeTabela}.Registro{nameof(Entidade)}
        LEFT JOIN {EntidadesDAO.NomeTabela} {nameof(Saida.Entregador)} ON {nameof(Saida.Entregador)}.CodigoEntidade = {NomeTabela}.Registro{nameof(Saida.Entregador)}";

        /// <summary>
        /// Maps one row produced by Campos into a full Saida, nesting the customer, courier and
        /// deleting user as small objects. Every value goes through ToString and the IsInt, IsDate,
        /// IsBool or IsDecimal helpers. TipoSaida is the stored integer cast straight to the enum.
        /// </summary>
        private static Saida Definir(DataRow dr)
        {
            Saida obj =
            new Saida
            {
                CodigoSaida = IsInt(dr[$"{nameof(Saida.CodigoSaida)}"].ToString()),
                Entidade = new EntidadeMin
                {
                    CodigoEntidade = IsInt(dr[$"Registro{nameof(Entidade)}"].ToString()),
                    NomeEntidade = dr[$"Nome{nameof(Entidade)}"].ToString()
                },
                DataHoraSaida = IsDate(dr[$"{nameof(Saida.DataHoraSaida)}"].ToString()),
                Observacao = dr[$"{nameof(Saida.Observacao)}"].ToString(),
                TipoSaida = (Domain.Entities.Enums.Financeiro.TipoSaida)IsInt(dr[$"{nameof(Saida.TipoSaida)}"].ToString()),
                isAlimentare = IsBool(dr[$"{nameof(Saida.isAlimentare)}"].ToString()),
                RegistroPedido = IsInt(dr[$"{nameof(Saida.RegistroPedido)}"].ToString()),
                DataHoraExclusao = IsDate(dr[$"{nameof(Saida.DataHoraExclusao)}"].ToString()),
                UsuarioExclusao = new UsuarioMin
                {
                    CodigoUsuario = IsInt(dr[$"Registro{nameof(Saida.UsuarioExclusao)}"].ToString()),
                    NomeUsuario = dr[$"Nome{nameof(Saida.UsuarioExclusao)}"].ToString()
                },
                isRetiradaEstabelecimento = IsBool(dr[$"{nameof(Saida.isRetiradaEstabelecimento)}"].ToString()),
                Entregador = new EntidadeMin
                {
                    CodigoEntidade = IsInt(dr[$"Registro{nameof(Saida.Entregador)}"].ToString()),
                    NomeEntidade = dr[$"Nome{nameof(Saida.Entregador)}"].ToString()
                },
                ValorTaxaGarcom = IsDecimal(dr[$"{nameof(Saida.ValorTaxaGarcom)}"].ToString()),
                TaxaEntrega = IsDecimal(dr[$"{nameof(Saida.TaxaEntrega)}"].ToString()),
                RegistroPedidoZTR = IsInt(dr[$"{nameof(Saida.RegistroPedidoZTR)}"].ToString()),
                CouvertArtistico = IsDecimal(dr[$"{nameof(Saida.CouvertArtistico)}"].ToString()),
                Troco = IsDecimal(dr[$"{nameof(Saida.Troco)}"].ToString()),
                DataHoraEntrega = IsDate(dr[$"{nameof(Saida.DataHoraEntrega)}"].ToString())
            };
            // A DataHoraExclusao equal to DateTime.MinValue is what marks the saida as not
            // deleted, so IsExcluido depends on IsDate producing MinValue for an empty column.
            obj.IsExcluido = obj.DataHoraExclusao != DateTime.MinValue;
            return obj;
        }

        /// <summary>
        /// Saves the saida header row. One dictionary holds the lookup key (CodigoSaida) and the
        /// other holds the column values, and both are handed to Connection.GravarRegistro. Column
        /// names again come from nameof, so they must match the Saidas table. Items are not written
        /// here; GravarItem does that separately.
        /// </summary>
        public static bool Gravar(Saida model, bool isGravarLog = true)
        {
            // The lookup holds only CodigoSaida. The value dictionary below does not contain
            // CodigoSaida, so the key is never part of the written columns.
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"{nameof(Saida.CodigoSaida)}", model.CodigoSaida }
            };

            var registros = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Entidade)}", model.Entidade.CodigoEntidade },
                { $"{nameof(Saida.DataHoraSaida)}", model.DataHoraSaida },
                { $"{nameof(Saida.Observacao)}", model.Observacao },
                { $"{nameof(Saida.TipoSaida)}", (int)model.TipoSaida },
                { $"{nameof(Saida.RegistroPedido)}", model.RegistroPedido },
                { $"{nameof(Saida.isAlimentare)}", model.isAlimentare },
                { $"{nameof(Saida.isRetiradaEstabelecimento)}", model.isRetiradaEstabelecimento},
                { $"Registro{nameof(Saida.Entregador)}", model.Entregador.CodigoEntidade },
                { $"{nameof(Saida.ValorTaxaGarcom)}", model.ValorTaxaGarcom},
                { $"{nameof(Saida.TaxaEntrega)}", model.TaxaEntrega},
                { $"{nameof(Saida.RegistroPedidoZTR)}", model.RegistroPedidoZTR},
                { $"{nameof(Saida.CouvertArtistico)}", model.CouvertArtistico},
                { $"{nameof(Saida.Troco)}", model.Troco}
            };

            // DataHoraEntrega is sent only when it has been set. An unset value (MinValue) leaves
            // the column out of the write entirely rather than storing MinValue.
            if (model.DataHoraEntrega != DateTime.MinValue)
                registros.Add($"{nameof(Saida.DataHoraEntrega)}", model.DataHoraEntrega);

            // The logging flag is passed straight through, so callers can suppress the log for
            // bulk or internal saves.
            return Connection.GravarRegistro(NomeTabela, registroesPesquisa, registros, isGravarLog);
        }

        /// <summary>
        /// Deletes the saida row through Connection.ExcluirRegistro, keyed on CodigoSaida, with
        /// isExclusaoReal chosen by the caller. Returns the result of the header deletion only; the
        /// results of the item deletions are not combined into it.
        /// </summary>
        public static bool Excluir(Saida model, bool isExclusaoReal = false)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"{nameof(Saida.CodigoSaida)}", model.CodigoSaida }
            };

            // These two assignments only change the in-memory model. The call below receives just
            // the key dictionary, so the timestamp and user name reach the database only if
            // ExcluirRegistro records them itself.
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;

            //EXCLUSÃO DA SAÍDA 
            var resultadoGravacao = Connection.ExcluirRegistro(NomeTabela, registroesPesquisa, isExclusaoReal);

            // Items are cascaded only when the header call succeeded and the exclusion was not the
            // real kind. With isExclusaoReal true, this method does not touch the item rows.
            if (resultadoGravacao == true && isExclusaoReal == false)
            {
                // EXCLUSÃO DOS ITENS DA SAÍDAS
                var listaItens = SaidasDAO.ListarItens(codigoSaida: model.CodigoSaida);

                foreach (var item in listaItens)
                {
                    // Pointing each item at the passed model makes ExcluirItem build its key from
                    // model.CodigoSaida. The items are deleted with isExclusaoReal false.
                    item.Saida = model;
                    ExcluirItem(item, false);
                }
            }

            return resultadoGravacao;
        }

        /// <summary>
        /// Reverses Excluir. It calls Connection.LiberarRegistro on the saida row and, if that
        /// returns true, releases every item that ListarItens returns for the same code. Only the
        /// header result is returned.
        /// </summary>
        public static bool Liberar(Saida model)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"{nameof(Saida.CodigoSaida)}", model.CodigoSaida }
            };

            // The in-memory model is reset to the not-deleted state: MinValue for the date and an
            // empty name for the deleting user. This matches the check Definir uses for
            // IsExcluido.
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;

            //LIBERAÇÃO DA SAÍDA 
            var resultadoGravacao = Connection.LiberarRegistro(NomeTabela, registroesPesquisa);

            // Unlike Excluir, this cascade has no real-deletion flag to check and always runs
            // after a successful release.
            if (resultadoGravacao == true)
            {
                // LIBERAÇÃO DOS ITENS DA SAÍDAS
                var listaItens = SaidasDAO.ListarItens(codigoSaida: model.CodigoSaida);

                foreach (var item in listaItens)
                {
                    item.Saida = model;
                    LiberarItem(item);
                }
            }

            return resultadoGravacao;
        }

        /// <summary>
        /// Loads one saida by code. When no row matches, or the query throws, a freshly constructed
        /// Saida is returned instead of null. Callers must therefore test something like
        /// CodigoSaida to see whether a record was found.
        /// </summary>
        public static Saida Recuperar(int codigoSaida)
        {
            Saida obj = new Saida();

            // codigoSaida is an int, so the interpolated value is always a plain number. Only the
            // first row is used, even if more come back.
            string sql = $@"SELECT {Campos} WHERE {NomeTabela}.{nameof(Saida.CodigoSaida)}={codigoSaida}";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql);

                if (dt.Rows.Count > 0)
                {
                    obj = Definir(dr: dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }

            return obj;
        }

        /// <summary>
        /// Entry point for period reports. DefinirPeriodoSaida turns the dates into an AND-prefixed
        /// filter, and tipoSaida picks the shape of the result. When tipoSaida is 0 you get one row
        /// per saida; any other value gives one row per product. Any exception is sent to
        /// RecuperarErro and an empty list is returned, which also covers the private helpers that
        /// do not catch.
        /// </summary>
        public static List<Saida> ListarPorPeriodo(DateTime dataInicial, DateTime dataFinal, int tipoSaida, int mercadoriaCouvert = 0)
        {
            try
            {
                var periodo = DefinirPeriodoSaida(dataInicial, dataFinal);

                // For product rows, the helper is chosen by whether SaidasItensMercadorias holds
                // any rows at all, across all saidas, not just this period. If the table is
                // non-empty, the variant that shows extra mercadorias per item is used.
                // mercadoriaCouvert > 0 only matters for the per-saida branch.
                if (tipoSaida == 0)
                    return ListarSaidasPorPeriodo(periodo, mercadoriaCouvert > 0);
                else
                    if (RecuperarQuantidadeRegistrosSaidasItensMercadorias() > 0)
                    return ListarProdutosPersonalizaveisPorPeriodo(periodo);
                else
                    return ListarProdutosPorPeriodo(periodo);
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
                return new List<Saida>();
            }
        }

        /// <summary>
        /// Aggregates item rows per saida for the period. The query starts from SaidasItens, so a
        /// saida with no items never appears. WHERE s.TipoSaida &gt; 0 also drops items whose saida
        /// is missing or has TipoSaida 0. Deleted saidas and deleted items are excluded, and the
        /// configured couvert mercadoria is left out of the sums.
        /// </summary>
        private static List<Saida> ListarSaidasPorPeriodo(string periodo, bool isCovertPorMercadoria)
        {
            // When no couvert mercadoria is configured, idCouvert becomes 0, and the filter
            // RegistroMercadoria <> 0 then excludes only items whose code is 0.
            var idCouvert = Parametros.Configuracao.MercadoriaCouvertArtistico?.CodigoMercadoria ?? 0;
            // ValorTotal sums Quantidade * Preco - Desconto + Acrescimo per item. For example,
            // items (2 × 10, desconto 1) and (1 × 5, acréscimo 0.5) give 19 + 5.5 = 24.5, with
            // QuantidadeItens 3. The period fragment is spliced in after the fixed conditions
            // because it begins with AND.
            string sql = $@"SELECT s.CodigoSaida, s.Observacao, s.TipoSaida, s.RegistroPedido, s.RegistroEntidade, s.isAlimentare,
                                                        SUM(si.Quantidade) QuantidadeItens, 
                                                        SUM(si.Quantidade * si.Preco - si.Desconto + si.Acrescimo) AS ValorTotal,
                                                        s.DataHoraExclusao, s.DataHoraSaida, e.NomeEntidade, s.ValorTaxaGarcom, s.CouvertArtistico
                                                        FROM SaidasItens si
                                                            LEFT JOIN Saidas s ON si.RegistroSaida = s.CodigoSaida
                                                            LEFT JOIN Entidades e ON s.RegistroEntidade = e.CodigoEntidade
                                                            WHERE s.TipoSaida > 0 
                                                                AND si.RegistroMercadoria <> {idCouvert}
                                                                AND s.DataHoraExclusao is NULL 
                                                                AND si.DataHoraExclusao IS NULL
                                                      {periodo}                                
                                                    GROUP BY s.CodigoSaida, s.Observacao ORDER BY s.CodigoSaida DESC";

            // This variant adds a join on Mercadorias. Its columns, filters and grouping are the
            // same as the query above.
            if (isCovertPorMercadoria)
                sql = $@"SELECT s.CodigoSaida, s.Observacao, s.TipoSaida, s.RegistroPedido, 
                                                                s.RegistroEntidade, s.isAlimentare,
                                                                SUM(si.Quantidade) QuantidadeItens, 
                                                                SUM(si.Quantidade * si.Preco - si.Desconto + si.Acrescimo) AS ValorTotal,
                                                                s.DataHoraExclusao, s.DataHoraSaida, e.NomeEntidade, s.ValorTaxaGarcom, s.CouvertArtistico
                                                            FROM SaidasItens si
                                                            LEFT JOIN Saidas s ON si.RegistroSaida = s.CodigoSaida
                                                            LEFT JOIN Entidades e ON s.RegistroEntidade = e.CodigoEntidade
                                                            LEFT JOIN Mercadorias m ON si.RegistroMercadoria =  m.CodigoMercadoria
                                                            WHERE s.TipoSaida > 0 
                                                                AND si.RegistroMercadoria <> {idCouvert}
                                                                AND s.DataHoraExclusao is NULL 
                                                                AND si.DataHoraExclusao IS NULL
                                                            {periodo}                                                            
                                                            GROUP BY s.CodigoSaida, s.Observacao ORDER BY s.CodigoSaida DESC";

            DataTable dt = (DataTable)Connection.ExecutarComando(sql);

            // Only the aggregated columns are mapped; fields such as Entregador stay at their
            // defaults. IsExcluido is computed from DataHoraExclusao the same way as in Definir.
            return dt.Rows.Cast<DataRow>().Select(dr => new Saida
            {
                QuantidadeItens = IsDecimal(dr["QuantidadeItens"].ToString()),
                ValorTotal = IsDecimal(dr["ValorTotal"].ToString()),
                Observacao = dr["Observacao"].ToString(),
                CodigoSaida = IsInt(dr["CodigoSaida"].ToString()),
                TipoSaida = (Domain.Entities.Enums.Financeiro.TipoSaida)IsInt(dr["TipoSaida"].ToString()),
                RegistroPedido = IsInt(dr["RegistroPedido"].ToString()),
                Entidade = new EntidadeMin
                {
                    CodigoEntidade = IsInt(dr["RegistroEntidade"].ToString()),
                    NomeEntidade = dr["NomeEntidade"].ToString()
                },
                isAlimentare = IsBool(dr["isAlimentare"].ToString()),
                DataHoraSaida = IsDate(dr["DataHoraSaida"].ToString()),
                DataHoraExclusao = IsDate(dr["DataHoraExclusao"].ToString()),
                ValorTaxaGarcom = IsDecimal(dr["ValorTaxaGarcom"].ToString()),
                CouvertArtistico = IsDecimal(dr["CouvertArtistico"].ToString()),
                IsExcluido = IsDate(dr["DataHoraExclusao"].ToString()) > DateTime.MinValue
            }).ToList();
        }

        /// <summary>
        /// Builds one row per mercadoria and size for the period. Non-insumo rows (m.isInsumo = 0)
        /// and insumo rows (m.isInsumo = 1) come from two identical subqueries joined with UNION
        /// ALL. HAVING ValorTotal &gt; 0 drops groups whose net total is zero or negative. Because
        /// Categorias is an INNER JOIN, items whose mercadoria has no matching category are left
        /// out.
        /// </summary>
        private static List<Saida> ListarProdutosPorPeriodo(string periodo)
        {
            var idCouvert = Parametros.Configuracao.MercadoriaCouvertArtistico?.CodigoMercadoria ?? 0;
            string sql = $@"SELECT p.* FROM (
                                                                    SELECT si.RegistroMercadoria, 
		                                                                    m.NomeMercadoria AS Observacao,
		                                                                    si.RegistroTamanho, 
		                                                                    sum(si.Quantidade) QuantidadeItens, 
		                                                                    sum(si.Quantidade * si.Preco - si.Desconto + si.Acrescimo) ValorTotal,
		                                                                    c.NomeCategoria
                                                                    FROM SaidasItens si
                                                                     LEFT JOIN Saidas as s ON si.RegistroSaida = s.CodigoSaida
                                                                    LEFT JOIN Mercadorias as m ON si.RegistroMercadoria = m.CodigoMercadoria
                                                                    INNER JOIN Categorias as c ON c.CodigoCategoria = m.RegistroCategoria
                                                                    WHERE s.TipoSaida > 0
	                                                                     {periodo} 
                                                                        AND si.RegistroMercadoria <> {idCouvert}
		                                                                AND s.DataHoraExclusao IS NULL
		                                                                AND si.DataHoraExclusao IS NULL
		                                                                AND m.isInsumo = 0             
                                                                    GROUP BY si.RegistroMercadoria, m.NomeMercadoria, si.RegistroTamanho, c.NomeCategoria
                                                                    HAVING ValorTotal > 0
                                                                    ) as p
                                                                    UNION ALL
                                                                SELECT I.* FROM (
                                                                SELECT si.RegistroMercadoria, 
		                                                                m.NomeMercadoria AS Observacao,
		                                                                si.RegistroTamanho, 
		                                                                sum(si.Quantidade) QuantidadeItens, 
		                                                                sum(si.Quantidade * si.Preco - si.Desconto + si.Acrescimo) ValorTotal,
		                                                                c.NomeCategoria
                                                                FROM SaidasItens si
                                                                    LEFT JOIN Saidas as s ON si.RegistroSaida = s.CodigoSaida
                                                                LEFT JOIN Mercadorias as m ON si.RegistroMercadoria = m.CodigoMercadoria
                                                                INNER JOIN Categorias as c ON c.CodigoCategoria = m.RegistroCategoria
                                                                WHERE s.TipoSaida > 0
	                                                                {periodo} 
                                                                    AND si.RegistroMercadoria <> {idCouvert}
		                                                            AND s.DataHoraExclusao IS NULL
		                                                            AND si.DataHoraExclusao IS NULL
		                                                            AND m.isInsumo = 1            
                                                                GROUP BY si.RegistroMercadoria, m.NomeMercadoria, si.RegistroTamanho, c.NomeCategoria
                                                                HAVING ValorTotal > 0
                                                                ) as i";
            DataTable dt = (DataTable)Connection.ExecutarComando(sql);

            // Each row reuses Saida as a report line. Observacao becomes name plus size (for
            // example "Pizza G"), Observacao2 holds the category name, and RegistroMercadoria
            // holds the product code.
            return dt.Rows.Cast<DataRow>().Select(dr => new Saida
            {
                QuantidadeItens = IsDecimal(dr["QuantidadeItens"].ToString()),
                ValorTotal = IsDecimal(dr["ValorTotal"].ToString()),
                RegistroMercadoria = IsInt(dr["RegistroMercadoria"].ToString()),
                Observacao = $"{dr["Observacao"]} {dr["RegistroTamanho"]}",
                Observacao2 = dr["NomeCategoria"].ToString()
            }).ToList();
        }

        /// <summary>
        /// Per-product report used when items can carry extra mercadorias. The inner query
        /// collapses each item to one row per saida and item, with GROUP_CONCAT listing the codes
        /// from SaidasItensMercadorias linked to it. The outer query then sums quantity and value
        /// over items that share the same mercadoria, size, size index, concatenated code list and
        /// category. Results are ordered by category, name and size index.
        /// </summary>
        private static List<Saida> ListarProdutosPersonalizaveisPorPeriodo(string periodo)
        {
            var idCouvert = Parametros.Configuracao.MercadoriaCouvertArtistico?.CodigoMercadoria ?? 0;
            string sql = $@"SELECT q.RegistroMercadoria, q.Observacao, q.CodigoTamanho, q.Indice, sum(q.Quantidade) QuantidadeItens, sum(q.ValorTotal) ValorTotal, q.NomeCategoria, q.Mercadorias
                                                                            FROM (SELECT si.RegistroMercadoria, m.NomeMercadoria Observacao, si.RegistroTamanho as CodigoTamanho, mt.Indice, si.Quantidade, 
                                                                            si.Quantidade * si.Preco - si.Desconto + si.Acrescimo ValorTotal, c.NomeCategoria, GROUP_CONCAT(sim.RegistroMercadoria) Mercadorias
                                                                            FROM Saidas s
                                                                            LEFT JOIN SaidasItens si ON si.RegistroSaida = s.CodigoSaida
                                                                            LEFT JOIN MercadoriasTamanhos mt ON (si.RegistroMercadoria = mt.RegistroMercadoria AND si.RegistroTamanho = mt.CodigoTamanho)
                                                                            INNER JOIN Mercadorias m ON si.RegistroMercadoria = m.CodigoMercadoria
                                                                            INNER JOIN Categorias c ON m.RegistroCategoria = c.CodigoCategoria 
                                                                            LEFT JOIN SaidasItensMercadorias sim ON sim.RegistroSaida = si.RegistroSaida AND sim.RegistroItem = si.CodigoItem 
                                                                            WHERE s.TipoSaida > 0 
                                                                                {periodo}
                                                                                AND si.RegistroMercadoria <> {idCouvert}
                                                                                AND s.DataHoraExclusao IS NULL
                                                                                AND si.DataHoraExclusao IS NULL
                                                                            GROUP BY si.RegistroSaida, si.CodigoItem, si.RegistroMercadoria, si.RegistroTamanho) q 
                                                                            GROUP BY q.RegistroMercadoria, q.Observacao, q.CodigoTamanho, q.Indice, q.Mercadorias, q.NomeCategoria
                                                                            ORDER BY NomeCategoria, Observacao, Indice";
            DataTable dt = (DataTable)Connection.ExecutarComando(sql);

            // Observacao and Observacao2 start as in the plain product report and are then rebuilt
            // below, depending on the concatenated codes and the size.
            return dt.Rows.Cast<DataRow>().Select(dr =>
            {
                var saida = new Saida
                {
                    QuantidadeItens = IsDecimal(dr["QuantidadeItens"].ToString()),
                    ValorTotal = IsDecimal(dr["ValorTotal"].ToString()),
                    RegistroMercadoria = IsInt(dr["RegistroMercadoria"].ToString()),
                    Observacao = $"{dr["Observacao"]} {dr["CodigoTamanho"]}",
                    Observacao2 = dr["NomeCategoria"].ToString()
                };

                var codigoTamanho = dr["CodigoTamanho"].ToString();
                var mercadorias = dr["Mercadorias"].ToString();
                saida.RegistroMercadoria = IsInt(dr["RegistroMercadoria"].ToString());

                // With no extra codes, the text keeps the name-and-size built above and also gets
                // the size in parentheses. For example, "Pizza G" becomes "Pizza G (G)".
                if (!string.IsNullOrWhiteSpace(mercadorias))
                {
                    // The main mercadoria is appended to the extra codes and the list is sorted
                    // numerically, so each part shows the same fraction. Trace: Mercadorias "12,7"
                    // with main code 30 becomes "12,7,30", then sorts to 7, 12, 30. That gives
                    // three parts, each labelled " 1/3 Name". The text starts with a space because
                    // each part is prefixed by one.
                    var listaMercadorias = $"{mercadorias},{dr["RegistroMercadoria"]}".Split(',').OrderBy(x => IsInt(x)).ToList();
                    saida.Observacao = string.Empty;

                    foreach (var codigoMercadoria in listaMercadorias)
                    {
                        // One MercadoriasDAO.RecuperarMin query runs per code in every row, so the
                        // cost grows with the number of rows times the number of parts.
                        var mercadoria = MercadoriasDAO.RecuperarMin(IsInt(codigoMercadoria));
                        saida.Observacao += $" 1/{listaMercadorias.Count} {mercadoria.NomeMercadoria}";
                    }
                }

                if (!string.IsNullOrWhiteSpace(codigoTamanho))
                    saida.Observacao = saida.Observacao + " (" + codigoTamanho + ")";

                saida.Observacao2 = dr["NomeCategoria"].ToString();
                return saida;
            }).ToList();
        }

        /// <summary>
        /// Counts every row in SaidasItensMercadorias, regardless of period or deletion.
        /// ListarPorPeriodo uses the result only as a zero or non-zero switch. Returns 0 on error,
        /// which sends that caller to the plain product report.
        /// </summary>
        public static int RecuperarQuantidadeRegistrosSaidasItensMercadorias()
        {
            var valorRetorno = 0;
            string sql = $"SELECT count(RegistroSaida) Quantidade FROM SaidasItensMercadorias";

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(sql);
                if(dt.Rows.Count > 0)
                    valorRetorno = IsInt(dt.Rows[0]["Quantidade"].ToString());
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }

            return valorRetorno;
        }

        /// <summary>
        /// Lists the cash movements tied to one saida as payment forms, in movement order. Movement
        /// deletion is not filtered, so every linked row is returned. Returns an empty list when
        /// the query throws.
        /// </summary>
        public static List<FormaPagamento> ListarPagamentosPorSaida(int codigoSaida)
        {
            List<FormaPagamento> listaRetorno = new List<FormaPagamento>();

            string sql = $@"SELECT c.RegistroSaida, c.RegistroFormaPagamento, f.NomeFormaPagamento, c.Valor 
                                FROM caixasmovimentacoes as c
                            INNER JOIN formaspagamento as f on f.CodigoFormaPagamento =  c.RegistroFormaPagamento
                            WHERE c.RegistroSaida = {codigoSaida} ORDER BY c.CodigoCaixaMovimentacao";

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(sql);

                // NomeFormaPagamentoAntigo receives the same loaded name as NomeFormaPagamento, so
                // the two can be compared later to tell whether the name was changed.
                return dt.Rows.Cast<DataRow>().Select(dr => new FormaPagamento
                {
                    CodigoFormaPagamento = IsInt(dr["RegistroFormaPagamento"].ToString()),
                    NomeFormaPagamento = dr["NomeFormaPagamento"].ToString(),
                    NomeFormaPagamentoAntigo = dr["NomeFormaPagamento"].ToString(),
                    Valor = Conversores.ToDecimal(dr["Valor"])
                }).ToList();
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
                return listaRetorno;
            }
        }

        /// <summary>
        /// Returns one Saida per item row, not grouped, for saidas whose DataHoraSaida falls inside
        /// the inclusive BETWEEN range. Deleted saidas and deleted items are skipped. Because
        /// usuarios is an INNER JOIN, items without a matching user are dropped. There is no
        /// try/catch, so query errors reach the caller.
        /// </summary>
        public static List<Saida> ListarVendasPorUsuarios(DateTime inicio, DateTime fim)
        {
            // The total is computed here rather than in SQL, as Preco × Quantidade + Acrescimo −
            // Desconto. For example, 3 × 4 + 1 − 2 = 11. Observacao2 and Usuario.NomeUsuario both
            // carry the user name.
            return ((DataTable)Connection.ExecutarComando($@"select 
                     si.RegistroMercadoria
                     , m.NomeMercadoria
                    , si.Quantidade
                    , si.Preco 
                    , si.Acrescimo
                    , si.Desconto
                    , si.RegistroUsuario
                    , u.NomeUsuario
                    from saidas as s
                    left join saidasitens as si on s.CodigoSaida = si.RegistroSaida
                    left join mercadorias as m on si.RegistroMercadoria = m.CodigoMercadoria
                    inner join usuarios as u on u.CodigoUsuario = si.RegistroUsuario
                    Where s.DataHoraExclusao is null and si.DataHoraExclusao is null
                            AND s.DataHoraSaida BETWEEN {Connection.Adt(inicio)} AND {Connection.Adt(fim)};")).Rows.Cast<DataRow>()?
                    .Select(dr => new Saida
                    {
                        RegistroMercadoria = dr.GetDataRowProperty<int>("RegistroMercadoria"),
                        Observacao2 = dr.GetDataRowProperty<string>("NomeUsuario"),
                        QuantidadeItens = dr.GetDataRowProperty<decimal>($"Quantidade"),
                        ValorTotal =  dr.GetDataRowProperty<decimal>("Preco")*dr.GetDataRowProperty<decimal>("Quantidade")+dr.GetDataRowProperty<decimal>("Acrescimo")-dr.GetDataRowProperty<decimal>("Desconto"),
                        Observacao = dr.GetDataRowProperty<string>("NomeMercadoria"),
                        Usuario = new UsuarioMin()
                        {
                            CodigoUsuario = dr.GetDataRowProperty<int>("RegistroUsuario"),
                            NomeUsuario = dr.GetDataRowProperty<string>("NomeUsuario"),
                        }
                    }).ToList() ?? new List<Saida>();
        }

        /// <summary>
        /// Lists every non-deleted cash movement of non-deleted saidas as a Pagamento, with a
        /// readable sale type. Movements whose payment form is missing are dropped by the INNER
        /// JOIN, and so are saidas without movements. There is no try/catch here.
        /// </summary>
        public static List<Domain.Entities.Estoque.Pagamento> ListarVendasPorPagamentos(DateTime? inicio, DateTime? fim)
        {
            // Each bound is optional. A null or MinValue date leaves its condition out, so passing
            // both as null lists every period. The "\n" keeps the fragments on their own lines
            // inside the SQL.
            var where = inicio is not null && inicio != DateTime.MinValue ? $"\n AND s.DataHoraSaida >= {Connection.Adt((DateTime)inicio)} " : string.Empty;
            var whereFim = fim is not null && fim != DateTime.MinValue ? $"\n AND s.DataHoraSaida <= {Connection.Adt((DateTime)fim)}" : string.Empty;

            // The CASE runs top to bottom, so TipoSaida 2 with isAlimentare = 1 must be tested
            // before plain 2. Any value not listed, including 0, is labelled 'PDV'.
            return ((DataTable)Connection.ExecutarComando($@"select  s.CodigoSaida
, s.Observacao
, cm.Valor AS ValorMovimentacao
, fp.NomeFormaPagamento
, cm.CodigoCaixaMovimentacao
, cm.DataHoraMovimentacao
, CASE
		WHEN s.TipoSaida = 1 THEN 'Comanda'
        WHEN s.TipoSaida = 2 AND s.isAlimentare = 1 then 'VellaVik'
        WHEN s.TipoSaida = 2 THEN 'Delivery'
        WHEN s.TipoSaida = 3 THEN 'Ticket'
        ELSE 'PDV'
	end TipoSaida
                    from saidas as s
                    left join caixasmovimentacoes as cm on s.CodigoSaida = cm.RegistroSaida
                    inner join formaspagamento as fp on fp.CodigoFormaPagamento = cm.RegistroFormaPagamento
                    Where s.DataHoraExclusao is null and cm.DataHoraExclusao is null {where} {whereFim};")).Rows.Cast<DataRow>()?
                    .Select(dr => new Domain.Entities.Estoque.Pagamento
                    {
                        CodigoMovimentacao = dr.GetDataRowProperty<int>("CodigoCaixaMovimentacao"),
                        FormaPagamento = dr.GetDataRowProperty<string>("NomeFormaPagamento"),
                        Valor =  dr.GetDataRowProperty<decimal>("ValorMovimentacao"),
                        Observacao = dr.GetDataRowProperty<string>("Observacao"),
                        TipoSaida = dr.GetDataRowProperty<string>("TipoSaida"),
                        DataHoraMovimentacao = dr.GetDataRowProperty<DateTime>("DataHoraMovimentacao"),
                        CodigoSaida = dr.GetDataRowProperty<int>("CodigoSaida"),
                    }).ToList() ?? new List<Domain.Entities.Estoque.Pagamento>();
        }

        #region Saída - Itens

        /// <summary>
        /// Item table name used by CamposItens, GravarItem, ExcluirItem and LiberarItem.
        /// RecuperarNovoCodigo also uses it to number items within a saida.
        /// </summary>
        public static string NomeTabelaItens { get; } = "SaidasItens";

        /// <summary>
        /// Like Campos, this string already contains the FROM clause. Usuarios is joined twice:
        /// unaliased for the user who added the item (NomeUsuario) and aliased as UsuarioExclusao
        /// for the deleting user, giving NomeUsuarioExclusao.
        /// </summary>
        private static string CamposItens { get; } = $@"{NomeTabelaItens}.*,
            {MercadoriasDAO.NomeTabela}.Nome{nameof(Mercadoria)}, {UsuariosDAO.NomeTabela}.Nome{nameof(Usuario)},
            {nameof(Saida.UsuarioExclusao)}.NomeUsuario Nome{nameof(Saida.UsuarioExclusao)}
        FROM {NomeTabelaItens}
        LEFT JOIN {UsuariosDAO.NomeTabela} {nameof(Saida.UsuarioExclusao)} ON {nameof(Saida.UsuarioExclusao)}.CodigoUsuario = {NomeTabelaItens}.Registro{nameof(Saida.UsuarioExclusao)}
        LEFT JOIN {MercadoriasDAO.NomeTabela} ON {MercadoriasDAO.NomeTabela}.CodigoMercadoria = {NomeTabelaItens}.Registro{nameof(Mercadoria)}
        LEFT JOIN {UsuariosDAO.NomeTabela} ON {UsuariosDAO.NomeTabela}.CodigoUsuario = {NomeTabelaItens}.Registro{nameof(Usuario)}";

        /// <summary>
        /// Maps one row produced by CamposItens into a Saida.Item. Saida, Mercadorias, complementos
        /// and observações are not set here; ListarItens fills Saida.CodigoSaida and Mercadorias
        /// afterwards.
        /// </summary>
        private static Saida.Item DefinirItem(DataRow dr)
        {
            // Subtotal is Quantidade × Preco − Desconto + Acrescimo, computed from the row rather
            // than read from a column. For example, 3 × 4.50 − 1 + 0.50 = 13.00. IsExcluido uses
            // the same MinValue rule as the header.
            return new Saida.Item
            {
                CodigoItem = dr.GetDataRowProperty<int>($"Codigo{nameof(Saida.Item)}"),
                Mercadoria = new Mercadoria
                {
                    CodigoMercadoria = dr.GetDataRowProperty<int>($"Registro{nameof(Mercadoria)}"),
                    NomeMercadoria = dr.GetDataRowProperty<string>($"Nome{nameof(Mercadoria)}"),
                },
                RegistroTamanho = dr.GetDataRowProperty<string>("RegistroTamanho"),
                Quantidade = IsDecimal(dr["Quantidade"].ToString()),
                Preco = IsDecimal(dr["Preco"].ToString()),
                PrecoCusto = IsDecimal(dr["PrecoCusto"].ToString()),
                Desconto = IsDecimal(dr["Desconto"].ToString()),
                Acrescimo = IsDecimal(dr["Acrescimo"].ToString()),
                Observacao = dr["Observacao"].ToString(),
                Usuario = new UsuarioMin
                {
                    CodigoUsuario = IsInt(dr["RegistroUsuario"].ToString()),
                    NomeUsuario = dr["NomeUsuario"].ToString()
                },
                Subtotal = IsDecimal(dr["Quantidade"].ToString()) * IsDecimal(dr["Preco"].ToString())
                            - IsDecimal(dr["Desconto"].ToString()) + IsDecimal(dr["Acrescimo"].ToString()),
                RegistroItem = IsInt(dr["RegistroItem"].ToString()),
                RegistroNotaFiscal = IsInt(dr["RegistroNotaFiscal"].ToString()),
                RegistroItemNotaFiscal = IsInt(dr["RegistroItemNotaFiscal"].ToString()),
                DataHoraExclusao = IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new UsuarioMin
                {
                    CodigoUsuario = IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                },
                Online = IsBool(dr["Online"].ToString()),
                IsExcluido = IsDate(dr["DataHoraExclusao"].ToString()) > DateTime.MinValue
            };
        }

        /// <summary>
        /// Saves one item under its saida. The item is keyed by the pair RegistroSaida and
        /// CodigoItem, so item codes only need to be unique within a saida. item.Saida must be set
        /// before the call, because both dictionaries read its CodigoSaida.
        /// </summary>
        public static bool GravarItem(Saida.Item item, bool hasGravarLog = true)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Saida)}", item.Saida.CodigoSaida },
                { $"Codigo{nameof(Saida.Item)}", item.CodigoItem }
            };

            // A zero code means a new item. RecuperarNovoCodigo is scoped with a WHERE on this
            // saida, so numbering restarts for each saida. The lookup dictionary above was filled
            // before this assignment and keeps the value 0, while registros below carries the new
            // code.
            if (item.CodigoItem == 0)
                item.CodigoItem = Connection.RecuperarNovoCodigo(NomeTabelaItens, $"Codigo{nameof(Saida.Item)}",
                    $"WHERE Registro{nameof(Saida)} = {item.Saida.CodigoSaida}");

            // The value set repeats both key columns, so the written row always holds the saida
            // and item code that were just resolved.
            var registros = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Saida)}", item.Saida.CodigoSaida },
                { $"Codigo{nameof(Saida.Item)}", item.CodigoItem },
                { $"Registro{nameof(Mercadoria)}", item.Mercadoria.CodigoMercadoria },
                {
                    "RegistroTamanho", item.RegistroTamanho
                },
                { "Quantidade", item.Quantidade },
                { "Preco", item.Preco },
                { "PrecoCusto", item.PrecoCusto },
                { "Desconto", item.Desconto },
                { "Acrescimo", item.Acrescimo },
                { "RegistroUsuario", item.Usuario.CodigoUsuario },
                { "Observacao", item.Observacao },
                { $"Registro{nameof(Saida.Item)}", item.RegistroItem },
                { "RegistroNotaFiscal", item.RegistroNotaFiscal },
                { "RegistroItemNotaFiscal", item.RegistroItemNotaFiscal },
                { nameof(Saida.Item.Online), item.Online}
            };

            return Connection.GravarRegistro(NomeTabelaItens, registroesPesquisa, registros, hasGravarLog);
        }

        /// <summary>
        /// Loads all items of a saida, including deleted ones, since CamposItens has no exclusion
        /// filter. For each item it runs one more query, ListarMercadoriasPorItem. Because an
        /// exception is caught after the loop starts, the list returned can be partial: it holds
        /// the items added before the failure.
        /// </summary>
        public static List<Saida.Item> ListarItens(int codigoSaida)
        {
            List<Saida.Item> listaRetorno = new List<Saida.Item>();

            string sql = $"SELECT {CamposItens} WHERE {NomeTabelaItens}.Registro{nameof(Saida)} = {codigoSaida}";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow dr in dt.Rows)
                {
                    var saidaItem = DefinirItem(dr);
                    // DefinirItem does not set Saida, so this line depends on Saida.Item already
                    // holding a Saida object. It must run before ListarMercadoriasPorItem, which
                    // filters by item.Saida.CodigoSaida.
                    saidaItem.Saida.CodigoSaida = codigoSaida;
                    saidaItem.Mercadorias = ListarMercadoriasPorItem(saidaItem);

                    var nomeMercadoria = saidaItem.Mercadoria.NomeMercadoria;
                    // Builds the display name with equal fractions over the main mercadoria plus
                    // each extra one. With size "G" and one extra named B, main A becomes "1/2 A
                    // (G) 1/2 B (G)". The result replaces Mercadoria.NomeMercadoria, so code that
                    // saves the item name afterwards gets this decorated text.
                    if (saidaItem.Mercadorias.Count > 0)
                        nomeMercadoria = $"1/{saidaItem.Mercadorias.Count + 1} {saidaItem.Mercadoria.NomeMercadoria}";
                    if (!string.IsNullOrWhiteSpace(saidaItem.RegistroTamanho))
                        nomeMercadoria = nomeMercadoria + " (" + saidaItem.RegistroTamanho + ")";
                    foreach (var mercadoria in saidaItem.Mercadorias)
                    {
                        nomeMercadoria += $" 1/{saidaItem.Mercadorias.Count + 1} {mercadoria.NomeMercadoria}";
                        if (!string.IsNullOrWhiteSpace(saidaItem.RegistroTamanho))
                            nomeMercadoria = nomeMercadoria + " (" + saidaItem.RegistroTamanho + ")";
                    }

                    saidaItem.Mercadoria.NomeMercadoria = nomeMercadoria;

                    listaRetorno.Add(saidaItem);
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }

            return listaRetorno;
        }

        /// <summary>
        /// Deletes one item through Connection.ExcluirRegistro, keyed on the saida and item code,
        /// honouring isExclusaoReal. Excluir calls it with false for every item of a deleted saida.
        /// </summary>
        public static bool ExcluirItem(Saida.Item model, bool isExclusaoReal = false)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Saida)}", model.Saida.CodigoSaida },
                { $"Codigo{nameof(Saida.Item)}", model.CodigoItem }
            };

            // Only the in-memory model is marked here. The database call receives just the keys
            // and the flag.
            model.DataHoraExclusao = DateTime.Now;
            model.IsExcluido = true;
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;

            return Connection.ExcluirRegistro(NomeTabelaItens, registroesPesquisa, isExclusaoReal);
        }

        /// <summary>
        /// Counterpart of ExcluirItem. It resets the in-memory deletion fields, replacing
        /// UsuarioExclusao with a fresh UsuarioMin, and calls LiberarRegistro with the same
        /// two-column key.
        /// </summary>
        public static bool LiberarItem(Saida.Item model)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Saida)}", model.Saida.CodigoSaida },
                { $"Codigo{nameof(Saida.Item)}", model.CodigoItem }
            };

            model.DataHoraExclusao = DateTime.MinValue;
            model.IsExcluido = false;
            model.UsuarioExclusao = new UsuarioMin();

            return Connection.LiberarRegistro(NomeTabelaItens, registroesPesquisa);
        }

        /// <summary>
        /// Removes every extra-mercadoria row of one item. These child tables key the item as
        /// RegistroItem, not CodigoItem, so the lookup names differ from those used for
        /// SaidasItens.
        /// </summary>
        public static bool ExcluirItensMercadorias(Saida.Item SaidaItem)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Saida)}", SaidaItem.Saida.CodigoSaida },
                { $"Registro{nameof(Saida.Item)}", SaidaItem.CodigoItem }
            };
                                   
           // The true argument is passed as isExclusaoReal, unlike the item and header deletions,
           // which default to false.
           return Connection.ExcluirRegistro("SaidasItensMercadorias", registroesPesquisa, true);

        }

        /// <summary>
        /// Same pattern as ExcluirItensMercadorias, but for SaidasItensComplementos, again with
        /// isExclusaoReal set to true.
        /// </summary>
        public static bool ExcluirItensComplementos(Saida.Item SaidaItem)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Saida)}", SaidaItem.Saida.CodigoSaida },
                { $"Registro{nameof(Saida.Item)}", SaidaItem.CodigoItem }
            };

            return Connection.ExcluirRegistro("SaidasItensComplementos", registroesPesquisa, true);

        }

        /// <summary>
        /// Same pattern for SaidasItensObservacoes. Together, these three delete methods clear
        /// every child table that the matching Gravar methods fill.
        /// </summary>
        public static bool ExcluirItensObservacoes(Saida.Item SaidaItem)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Saida)}", SaidaItem.Saida.CodigoSaida },
                { $"Registro{nameof(Saida.Item)}", SaidaItem.CodigoItem }
            };

            return Connection.ExcluirRegistro("SaidasItensObservacoes", registroesPesquisa, true);

        }

        /// <summary>
        /// Writes one SaidasItensMercadorias row per mercadoria in the list. The lookup and value
        /// dictionaries are identical, so each row holds only the three key columns. A duplicate
        /// code in the list targets the same row again.
        /// </summary>
        public static bool GravarItensMercadorias(List<Domain.Entities.Cadastros.Mercadoria> listaMercadorias, int codigoSaida, int codigoItem)
        {
            bool gravado = false;
            foreach (var mercadorias in listaMercadorias)
            {
                var registroesPesquisa = new Dictionary<string, object>()
                {
                    { $"Registro{nameof(Saida)}", codigoSaida },
                    { $"Registro{nameof(Saida.Item)}", codigoItem },
                    { $"Registro{nameof(Mercadoria)}", mercadorias.CodigoMercadoria }
                };

                var registros = new Dictionary<string, object>()
                {
                    { $"Registro{nameof(Saida)}", codigoSaida },
                    { $"Registro{nameof(Saida.Item)}", codigoItem },
                    { $"Registro{nameof(Mercadoria)}", mercadorias.CodigoMercadoria }
                };

                // Each pass overwrites gravado, so the method returns the result of the last write
                // only. An empty list returns false without touching the database.
                gravado = Connection.GravarRegistro("SaidasItensMercadorias", registroesPesquisa, registros, true);
            }

            return gravado;
        }

        /// <summary>
        /// Writes one complemento row per entry, keyed by saida, item, mercadoria and complemento
        /// code. It also stores whether it is charged, its quantity and its unit value. As with the
        /// mercadorias version, only the last write's result is returned, and an empty list yields
        /// false.
        /// </summary>
        public static bool GravarItensComplementos(List<Domain.Entities.Cadastros.Complemento> listaComplementos, int codigoSaida, int codigoItem, int codigoMercadoria)
        {
            bool gravado = false;
            foreach (var complemento in listaComplementos)
            {
                var registroesPesquisa = new Dictionary<string, object>()
                {
                    { $"Registro{nameof(Saida)}", codigoSaida },
                    { $"Registro{nameof(Saida.Item)}", codigoItem },
                    { $"Registro{nameof(Mercadoria)}", codigoMercadoria },
                    { $"Registro{nameof(Complemento)}", complemento.CodigoComplemento }
                };

                var registros = new Dictionary<string, object>()
                {
                    { $"Registro{nameof(Saida)}", codigoSaida },
                    { $"Registro{nameof(Saida.Item)}", codigoItem },
                    { $"Registro{nameof(Mercadoria)}", codigoMercadoria },
                    { $"Registro{nameof(Complemento)}", complemento.CodigoComplemento },
                    { nameof(Complemento.isCobrado), complemento.isCobrado },
                    { nameof(Complemento.Quantidade), complemento.Quantidade },
                    { nameof(Complemento.ValorComplemento), complemento.ValorComplemento }
                };

                gravado = Connection.GravarRegistro("SaidasItensComplementos", registroesPesquisa, registros, true);
            }

            return gravado;
        }

        /// <summary>
        /// Writes the chosen observações of an item, one row per observação, keyed by saida, item,
        /// mercadoria and observação code. Rows carry only their keys, the result is that of the
        /// last write, and an empty list returns false.
        /// </summary>
        public static bool GravarItensObservacoes(List<Domain.Entities.Cadastros.Observacao> listaObservacoes, int codigoSaida, int codigoItem, int codigoMercadoria)
        {
            bool gravado = false;
            foreach (var observação in listaObservacoes)
            {
                var registroesPesquisa = new Dictionary<string, object>()
                {
                    { $"Registro{nameof(Saida)}", codigoSaida },
                    { $"Registro{nameof(Saida.Item)}", codigoItem },
                    { $"Registro{nameof(Mercadoria)}", codigoMercadoria },
                    { $"Registro{nameof(Observacao)}", observação.CodigoObservacao }
                };

                var registros = new Dictionary<string, object>()
                {
                    { $"Registro{nameof(Saida)}", codigoSaida },
                    { $"Registro{nameof(Saida.Item)}", codigoItem },
                    { $"Registro{nameof(Mercadoria)}", codigoMercadoria },
                    { $"Registro{nameof(Observacao)}", observação.CodigoObservacao }
                };

                gravado = Connection.GravarRegistro("SaidasItensObservacoes", registroesPesquisa, registros, true);
            }

            return gravado;
        }

        /// <summary>
        /// Reads the complementos stored for one item and mercadoria, with names from Complementos.
        /// A LEFT JOIN keeps rows whose complemento no longer exists, leaving the name empty.
        /// Returns whatever was read before an error.
        /// </summary>
        public static List<Domain.Entities.Cadastros.Complemento> ListarComplementosPorItem(Saida.Item item)
        {
            var lista = new List<Domain.Entities.Cadastros.Complemento>();

            var sql = $@"SELECT SaidasItensComplementos.*, Complementos.NomeComplemento
            FROM SaidasItensComplementos 
            LEFT JOIN Complementos ON Complementos.CodigoComplemento = SaidasItensComplementos.RegistroComplemento 
            WHERE SaidasItensComplementos.RegistroSaida = {item.Saida.CodigoSaida} AND SaidasItensComplementos.RegistroItem = {item.CodigoItem}
            AND SaidasItensComplementos.RegistroMercadoria = {item.Mercadoria.CodigoMercadoria}";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow dr in dt.Rows)
                {
                    Domain.Entities.Cadastros.Complemento complemento = new Domain.Entities.Cadastros.Complemento
                    {
                        CodigoComplemento = IsInt(dr[$"Registro{nameof(Complemento)}"].ToString()),
                        NomeComplemento = dr[$"Nome{nameof(Complemento)}"].ToString(),
                        ValorComplemento = IsDecimal(dr["ValorComplemento"].ToString()),
                        Quantidade = IsInt(dr["Quantidade"].ToString()),
                        isCobrado = Convert.ToBoolean(IsInt(dr["isCobrado"].ToString())),
                    };

                    // isCobrado is read through IsInt and Convert.ToBoolean, so any non-zero
                    // stored value counts as charged. IsCobradoStr is set to "SIM" only when the
                    // complemento is charged; otherwise it keeps its default.
                    if(complemento.isCobrado)
                        complemento.IsCobradoStr = "SIM";

                    // Subtotal is quantity times unit value. For example, 2 × 1.50 = 3.00,
                    // computed whether or not the complemento is charged.
                    complemento.Subtotal = (complemento.Quantidade * complemento.ValorComplemento);

                    lista.Add(complemento);
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }

            return lista;
        }

        /// <summary>
        /// Reads the observações of one item and mercadoria, keeping only the code and name. As
        /// with the complementos, the LEFT JOIN keeps rows whose observação is gone, with an empty
        /// name.
        /// </summary>
        public static List<Domain.Entities.Cadastros.Observacao> ListarObservacoesPorItem(Saida.Item item)
        {
            var lista = new List<Domain.Entities.Cadastros.Observacao>();

            var sql = $@"SELECT SaidasItensObservacoes.*, Observacoes.NomeObservacao
            FROM SaidasItensObservacoes 
            LEFT JOIN Observacoes ON Observacoes.CodigoObservacao = SaidasItensObservacoes.RegistroObservacao 
            WHERE SaidasItensObservacoes.RegistroSaida = {item.Saida.CodigoSaida} AND SaidasItensObservacoes.RegistroItem = {item.CodigoItem}
            AND SaidasItensObservacoes.RegistroMercadoria = {item.Mercadoria.CodigoMercadoria}";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow dr in dt.Rows)
                {
                    lista.Add(new Domain.Entities.Cadastros.Observacao
                    {
                        CodigoObservacao = IsInt(dr[$"Registro{nameof(Observacao)}"].ToString()),
                        NomeObservacao = dr[$"Nome{nameof(Observacao)}"].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }

            return lista;
        }

        /// <summary>
        /// Lists the extra mercadorias attached to an item. Unlike the complementos and observações
        /// queries, it filters only by saida and item, not by mercadoria. ListarItens and the
        /// display-name logic rely on this list.
        /// </summary>
        public static List<Mercadoria> ListarMercadoriasPorItem(Saida.Item item)
        {
            var lista = new List<Mercadoria>();

            var sql = $@"SELECT SaidasItensMercadorias.*, Mercadorias.NomeMercadoria
            FROM SaidasItensMercadorias 
            LEFT JOIN Mercadorias ON Mercadorias.CodigoMercadoria = SaidasItensMercadorias.RegistroMercadoria 
            WHERE SaidasItensMercadorias.RegistroSaida = {item.Saida.CodigoSaida} AND SaidasItensMercadorias.RegistroItem = {item.CodigoItem}";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow dr in dt.Rows)
                {
                    // Each extra mercadoria inherits the item's size as its default size, since
                    // the link table stores no size of its own.
                    lista.Add(new Mercadoria
                    {
                        CodigoMercadoria = IsInt(dr["RegistroMercadoria"].ToString()),
                        NomeMercadoria = dr["NomeMercadoria"].ToString(),
                        TamanhoPadrao = new Mercadoria.Tamanho
                        {
                            CodigoTamanho = item.RegistroTamanho
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }

            return lista;
        }

        /// <summary>
        /// Stamps the current time into DataHoraImpressao for one item, without writing a log.
        /// After this, the item no longer matches the DataHoraImpressao IS NULL filter in
        /// ListarItensTicketsNaoImpressos.
        /// </summary>
        public static bool ConfirmarImpressaoItem(int codigoSaida, int codigoItem)
        {
            var registroesPesquisa = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Saida)}", codigoSaida },
                { $"Codigo{nameof(Saida.Item)}", codigoItem }
            };

            var registros = new Dictionary<string, object>()
            {
                { $"DataHoraImpressao", DateTime.Now}
            };

            // The table name is built as NomeTabela + "Itens", which currently equals
            // NomeTabelaItens.
            return Connection.GravarRegistro($"{NomeTabela}Itens", registroesPesquisa, registros, false);
        }

        /// <summary>
        /// Collects items whose print time is still empty, from non-deleted saidas with TipoSaida
        /// 3. That is the value the CASE in ListarVendasPorPagamentos labels 'Ticket'. Results are
        /// ordered by saida and then mercadoria name, so items print grouped per ticket.
        /// </summary>
        public static List<Domain.Entities.Vendas.Pedido.Item> ListarItensTicketsNaoImpressos()
        {
            var lista = new List<Domain.Entities.Vendas.Pedido.Item>();

            // Saidas, Mercadorias and Categorias are INNER JOINs, so items missing any of them are
            // skipped. Usuarios is a LEFT JOIN, so items without a user still print with an empty
            // name. The item's own DataHoraExclusao is not part of this filter.
            var sql = "SELECT SaidasItens.RegistroSaida RegistroPedido, SaidasItens.CodigoItem, SaidasItens.Quantidade, \r\n                Mercadorias.NomeMercadoria, \r\n                SaidasItens.RegistroTamanho, Usuarios.NomeUsuario, Mercadorias.CodigoMercadoria, \r\n                Mercadorias.CodigoPesquisa, Categorias.CodigoCategoria, SaidasItens.RegistroUsuario\r\n                FROM SaidasItens\r\n                INNER JOIN Saidas ON Saidas.CodigoSaida = SaidasItens.RegistroSaida\r\n                INNER JOIN Mercadorias ON Mercadorias.CodigoMercadoria = SaidasItens.RegistroMercadoria\r\n                INNER JOIN Categorias ON Categorias.CodigoCategoria = Mercadorias.RegistroCategoria \r\n                LEFT JOIN Usuarios ON Usuarios.CodigoUsuario = SaidasItens.RegistroUsuario\r\n                WHERE SaidasItens.DataHoraImpressao is null AND Saidas.DataHoraExclusao is null AND Saidas.TipoSaida = 3\r\n                ORDER BY SaidasItens.RegistroSaida, Mercadorias.NomeMercadoria";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow dr in dt.Rows)
                {
                    var item = new Domain.Entities.Vendas.Pedido.Item
                    {
                        CodigoItem = IsInt(dr["CodigoItem"].ToString()),
                        RegistroPedido = IsInt(dr["RegistroPedido"].ToString()),
                        Quantidade = IsDecimal(dr["Quantidade"].ToString()),
                        NomeMercadoriaAgrupamento = dr["NomeMercadoria"].ToString(),
                        Mercadoria = new Mercadoria
                        {
                            CodigoMercadoria = IsInt(dr["CodigoMercadoria"].ToString()),
                            NomeMercadoria = dr["NomeMercadoria"].ToString(),
                            CodigoPesquisa = dr["CodigoPesquisa"].ToString(),
                            TamanhoPadrao = new Mercadoria.Tamanho
                            {
                                CodigoTamanho = dr["RegistroTamanho"].ToString()
                            }
                        },
                        RegistroCategoria = IsInt(dr["CodigoCategoria"].ToString()),
                        Usuario = new Usuario
                        {
                            CodigoUsuario = IsInt(dr["RegistroUsuario"].ToString()),
                            NomeUsuario = dr["NomeUsuario"].ToString(),
                        }
                    };

                    // Both the grouping name and the mercadoria name get a bracketed code. With
                    // the search-code setting on, CodigoPesquisa is appended only when it is not
                    // blank; otherwise the numeric code is always appended, as in "Suco [15]".
                    if (Parametros.Configuracao.isUtilizarCodigoPesquisa)
                    {
                        if (!String.IsNullOrWhiteSpace(item.Mercadoria.CodigoPesquisa))
                        {
                            item.NomeMercadoriaAgrupamento = item.NomeMercadoriaAgrupamento + " [" + item.Mercadoria.CodigoPesquisa + "]";
                            item.Mercadoria.NomeMercadoria = item.Mercadoria.NomeMercadoria + " [" + item.Mercadoria.CodigoPesquisa + "]";
                        }
                    }
                    else
                    {
                        item.NomeMercadoriaAgrupamento += $" [{item.Mercadoria.CodigoMercadoria}]";
                        item.Mercadoria.NomeMercadoria += $" [{item.Mercadoria.CodigoMercadoria}]";
                    }

                    // The size is added after the code, so a full label reads like "Suco [15]
                    // (500ml)".
                    if (!String.IsNullOrWhiteSpace(item.Mercadoria.TamanhoPadrao.CodigoTamanho))
                    {
                        item.NomeMercadoriaAgrupamento = item.NomeMercadoriaAgrupamento + " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
                        item.Mercadoria.NomeMercadoria = item.Mercadoria.NomeMercadoria + " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
                    }

                    lista.Add(item);
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }

            return lista;
        }

        /// <summary>
        /// Returns the gross profit of each item in one saida, computed as Quantidade × Preco −
        /// Quantidade × PrecoCusto. For example, 2 × 10 − 2 × 6 = 8. Items without a cost above
        /// zero are left out. Desconto and Acrescimo are not considered, and neither is item
        /// deletion.
        /// </summary>
        public static List<decimal> ListarLucrosItem(int registroSaida)
        {
            var listaSaidasItens = new List<decimal>();

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(@$"SELECT *,(s.Quantidade * s.Preco) - (s.Quantidade * s.PrecoCusto) as Lucro
                                    FROM saidasitens AS s where s.RegistroSaida = {registroSaida} AND s.PrecoCusto > 0");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow rows in dt.Rows)
                    {
                        listaSaidasItens.Add(IsDecimal(rows["Lucro"].ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }

            return listaSaidasItens;
        }

        /// <summary>
        /// Runs the same profit formula over all saidas with LIMIT 1, so the list has at most one
        /// entry. An empty list means no item has a cost above zero, or that the query failed.
        /// </summary>
        public static List<decimal> ListarLucrosItem()
        {
            var listaSaidasItens = new List<decimal>();

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(@$"SELECT *,(s.Quantidade * s.Preco) - (s.Quantidade * s.PrecoCusto) as Lucro
                                    FROM saidasitens AS s WHERE s.PrecoCusto > 0 LIMIT 1");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow rows in dt.Rows)
                    {
                        listaSaidasItens.Add(IsDecimal(rows["Lucro"].ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }
            return listaSaidasItens;
        }

        /// <summary>
        /// Returns true when the saida has at least one item row, deleted ones included. Returns
        /// false both when there are none and when the query throws.
        /// </summary>
        public static bool VerificarExistenciaSaidaItens(int registroSaida)
        {
            bool existe = false;
            try
            {
                var dt = (DataTable)Connection.ExecutarComando(@$"SELECT * FROM saidasitens where RegistroSaida = {registroSaida}");
                if (dt.Rows.Count > 0)
                {
                    existe =  true;
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }
            return existe;
        }

        #endregion

        #region Métodos das Telas

        /// <summary>
        /// Updates only the Observacao column of a saida. The text is escaped with
        /// MySqlHelper.EscapeString before it is placed inside the quoted literal. A zero code or a
        /// blank observacao throws ArgumentNullException, so this method cannot clear an
        /// observation. Database errors, by contrast, go to RecuperarErro and do not throw.
        /// </summary>
        public static void AtualizarObservacaoSaida(int codigoSaida, string observacao)
        {
            if (codigoSaida != 0 && !string.IsNullOrWhiteSpace(observacao))
            {
                try
                {
                    Connection.ExecutarComando(@$"UPDATE saidas SET Observacao = '{MySqlConnector.MySqlHelper.EscapeString(observacao)}' WHERE CodigoSaida = {codigoSaida}");
                }
                catch (Exception ex)
                {
                    RecuperarErro(ex, true);
                }
            }
            else
              throw new ArgumentNullException();
        }

        /// <summary>
        /// Sums CouvertArtistico over non-deleted saidas in the period, of any TipoSaida. Returns
        /// -1 on error, so callers must not treat a negative value as a real total.
        /// </summary>
        public static decimal ObterTotalCouvertArtistico(DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                var periodo = DefinirPeriodoSaida(dataInicial, dataFinal);
                var valorTotal = 0m;

                DataTable dt = (DataTable)Connection.ExecutarComando($@"SELECT SUM(s.CouvertArtistico) AS ValorTotal                                                             
                                                        FROM Saidas s
                                                        WHERE s.DataHoraExclusao IS NULL
                                                        {periodo}");

                if (dt.Rows.Count > 0)
                    valorTotal = IsDecimal(dt.Rows[0]["ValorTotal"].ToString());

                return valorTotal;
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
                return -1;
            }
        }

        /// <summary>
        /// Counts couvert charges in the period. If a couvert mercadoria is configured, it adds up
        /// that item's quantities, truncated to whole units. Otherwise it counts saidas with
        /// CouvertArtistico &gt; 0. Returns -1 on error.
        /// </summary>
        public static int ObterQuantidadeCouvertArtistico(DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                var periodo = DefinirPeriodoSaida(dataInicial, dataFinal);

                // The null-conditional comparison is false when no couvert mercadoria is
                // configured, because a null compared with > 0 gives false, so that case falls
                // through to the per-saida count.
                if (Parametros.Configuracao.MercadoriaCouvertArtistico?.CodigoMercadoria > 0)
                {
                    var qtd = (DataTable)Connection.ExecutarComando($@"SELECT TRUNCATE(SUM(si.Quantidade),0) QuantidadeItens                                                                      
                                                            FROM SaidasItens si
                                                            LEFT JOIN Saidas s ON si.RegistroSaida = s.CodigoSaida                                                       
                                                            WHERE si.RegistroMercadoria = {Parametros.Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria} AND s.DataHoraExclusao IS NULL AND si.DataHoraExclusao IS NULL
                                                            {periodo}");
                    // An aggregate query always returns one row, so Rows[0] exists even when
                    // nothing matches.
                    return IsInt(qtd.Rows[0]["QuantidadeItens"].ToString());
                }

                var Qtd = (DataTable)Connection.ExecutarComando(@$" SELECT TRUNCATE(COUNT(*), 0) QuantidadeItens                                                                      
                                                            FROM Saidas s
                                                            WHERE s.DataHoraExclusao IS NULL AND s.CouvertArtistico > 0 {periodo}");


                return IsInt(Qtd.Rows[0]["QuantidadeItens"].ToString());
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
                return -1;
            }
        }

        /// <summary>
        /// Sums Acrescimo over non-deleted items of non-deleted saidas in the period, with no
        /// TipoSaida or couvert filter. Returns -1 on error.
        /// </summary>
        public static decimal ObterTotalAcrescimos(DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                var periodo = DefinirPeriodoSaida(dataInicial, dataFinal);
                var valorTotal = 0m;

                DataTable dt = (DataTable)Connection.ExecutarComando($@"SELECT SUM(si.Acrescimo) AS ValorTotal                                                            
                                                       FROM SaidasItens si
                                                       LEFT JOIN Saidas s ON si.RegistroSaida = s.CodigoSaida                                                       
                                                       WHERE s.DataHoraExclusao IS NULL AND si.DataHoraExclusao IS NULL {periodo}");

                if (dt.Rows.Count > 0)
                    valorTotal = IsDecimal(dt.Rows[0]["ValorTotal"].ToString());

                return valorTotal;
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
                return -1;
            }
        }

        /// <summary>
        /// Same as ObterTotalAcrescimos but summing Desconto. Returns -1 on error.
        /// </summary>
        public static decimal ObterTotalDesconto(DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                var periodo = DefinirPeriodoSaida(dataInicial, dataFinal);
                var valorTotal = 0m;

                DataTable dt = (DataTable)Connection.ExecutarComando($@"SELECT SUM(si.Desconto) AS ValorTotal                                                            
                                                       FROM SaidasItens si
                                                       LEFT JOIN Saidas s ON si.RegistroSaida = s.CodigoSaida                                                       
                                                       WHERE s.DataHoraExclusao IS NULL AND si.DataHoraExclusao IS NULL {periodo}");

                if (dt.Rows.Count > 0)
                    valorTotal = IsDecimal(dt.Rows[0]["ValorTotal"].ToString());

                return valorTotal;
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
                return -1;
            }
        }

        /// <summary>
        /// Lists the waiter fee and couvert of the saidas linked to one cash history through
        /// movements with TipoMovimentacao = 1. There is one result per movement row, so a saida
        /// paid by two such movements appears twice.
        /// </summary>
        public static List<Saida> ListarServicosSaida(int registroCaixa)
        {
            var listServicos = new List<Saida>();
            try
            {
                var dtServicos = (DataTable)Connection.ExecutarComando(@$"SELECT s.CodigoSaida,s.ValorTaxaGarcom, s.CouvertArtistico, m.tipoMovimentacao, m.RegistroCaixaHistorico 
                                FROM saidas as s 
                                left join caixasmovimentacoes as m on s.CodigoSaida = m.RegistroSaida 
                                where m.RegistroCaixaHistorico = {registroCaixa} and m.TipoMovimentacao = 1");

                if (dtServicos.Rows.Count > 0)
                {
                    foreach (DataRow rows in dtServicos.Rows)
                    {
                        Saida saida = new Saida
                        {
                            CodigoSaida = IsInt(rows["CodigoSaida"].ToString()),
                            CouvertArtistico = IsDecimal(rows["CouvertArtistico"].ToString()),
                            ValorTaxaGarcom = IsDecimal(rows["ValorTaxaGarcom"].ToString()),
                        };

                        listServicos.Add(saida);
                    }
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }
            return listServicos;
        }

        /// <summary>
        /// Builds per-item waiter-fee lines for saidas with a non-zero ValorTaxaGarcom and
        /// DataHoraSaida inside the inclusive range. The fee is recomputed in SQL from percentual
        /// rather than read from the saida. Deletion is not filtered here.
        /// </summary>
        public static List<Saida> ListarSaidasTaxaGarcom(DateTime dataInicial, DateTime dataFinal, decimal percentual)
        {
            var listServicos = new List<Saida>();
            try
            {
                // "N2" with en-US formatting always gives a dot as the decimal separator, such as
                // "10.00", whatever the machine culture is, so the number is valid inside the SQL.
                var strPercentual = percentual.ToString("N2", CultureInfo.CreateSpecificCulture("en-US"));
                var idCouvert = Parametros.Configuracao.MercadoriaCouvertArtistico?.CodigoMercadoria ?? 0;
                var sql = string.Empty;
                // The formula depends on whether a couvert mercadoria is configured. Without one,
                // the fee is ROUND((Preco × Qtd + Acrescimo − Desconto) × pct / 100, 2). With one,
                // the couvert item is excluded and the fee is TRUNCATE(Preco × Qtd × pct / 100,
                // 3). With pct 10, Preco 12.5, Qtd 3 and Desconto 2.5, that gives 3.50 versus
                // 3.750.
                if(idCouvert.Equals(0))
                    sql = @$"SELECT m.NomeMercadoria, si.RegistroMercadoria, si.Quantidade as QuantidadeItens, 
                                 (si.Preco * si.Quantidade + si.Acrescimo - si.Desconto) as Total,
                                 s.DataHoraSaida, s.CouvertArtistico, u.NomeUsuario, 
                                 ROUND((si.Preco * si.Quantidade  + si.Acrescimo - si.Desconto) * ({strPercentual} / 100), 2) as ValorTaxaGarcom
                                 FROM saidasitens as si 
                                 LEFT JOIN saidas AS s on si.RegistroSaida = s.CodigoSaida  
                                 LEFT JOIN usuarios AS u on si.RegistroUsuario = u.CodigoUsuario  
                                 LEFT JOIN mercadorias as m ON si.RegistroMercadoria = m.CodigoMercadoria
                                 WHERE s.valorTaxagarcom <> 0
                                        AND s.DataHoraSaida >= {Connection.Adth(dataInicial)} 
                                        AND s.DataHoraSaida <=  {Connection.Adth(dataFinal)}; ";
                else        
                    sql = @$"SELECT m.NomeMercadoria, si.RegistroMercadoria, si.Quantidade as QuantidadeItens, 
                                 (si.Preco * si.Quantidade + si.Acrescimo - si.Desconto) as Total,
                                 s.DataHoraSaida, s.CouvertArtistico,u.NomeUsuario, 
                                 TRUNCATE(((si.Preco * si.Quantidade) * ({strPercentual} / 100)), 3) as ValorTaxaGarcom
                                 FROM saidasitens as si 
                                 LEFT JOIN saidas AS s on si.RegistroSaida = s.CodigoSaida  
                                 LEFT JOIN usuarios AS u on si.RegistroUsuario = u.CodigoUsuario  
                                 LEFT JOIN mercadorias as m ON si.RegistroMercadoria = m.CodigoMercadoria
                                 WHERE s.valorTaxagarcom <> 0
                                        AND si.RegistroMercadoria <> {idCouvert}
                                        AND s.DataHoraSaida >= {Connection.Adth(dataInicial)} 
                                        AND s.DataHoraSaida <=  {Connection.Adth(dataFinal)}; ";

                var dtServicos = (DataTable)Connection.ExecutarComando(sql);

                if (dtServicos.Rows.Count > 0)
                {
                    foreach (DataRow rows in dtServicos.Rows)
                    {
                        Saida saida;
                        // Only the first row carries CouvertArtistico; all later rows leave it at
                        // its default. Summing it over the list therefore counts the couvert of
                        // only the first row's saida.
                        if (dtServicos.Rows.IndexOf(rows) == 0)
                        {
                            saida = new Saida
                            {
                                ValorTaxaGarcom = IsDecimal(rows["ValorTaxaGarcom"].ToString()),
                                DataHoraSaida = IsDate(rows["DataHoraSaida"].ToString()),
                                Usuario = new UsuarioMin
                                {
                                    NomeUsuario = rows["NomeUsuario"].ToString(),
                                },
                                Mercadoria = new MercadoriaMin
                                {
                                    CodigoMercadoria = IsInt(rows["RegistroMercadoria"].ToString()),
                                    NomeMercadoria = rows["NomeMercadoria"].ToString()
                                },
                                ValorTotal = IsDecimal(rows["Total"].ToString()),
                                QuantidadeItens = IsDecimal(rows["QuantidadeItens"].ToString()),
                                Observacao2 = rows["NomeUsuario"].ToString(),
                                CouvertArtistico = IsDecimal(rows["CouvertArtistico"].ToString()),

                            };
                        }
                        else
                        {
                            saida = new Saida
                            {
                                ValorTaxaGarcom = IsDecimal(rows["ValorTaxaGarcom"].ToString()),
                                DataHoraSaida = IsDate(rows["DataHoraSaida"].ToString()),
                                Usuario = new UsuarioMin
                                {
                                    NomeUsuario = rows["NomeUsuario"].ToString(),
                                },
                                Mercadoria = new MercadoriaMin
                                {
                                    CodigoMercadoria = IsInt(rows["RegistroMercadoria"].ToString()),
                                    NomeMercadoria = rows["NomeMercadoria"].ToString()
                                },
                                ValorTotal = IsDecimal(rows["Total"].ToString()),
                                QuantidadeItens = IsDecimal(rows["QuantidadeItens"].ToString()),
                                Observacao2 = rows["NomeUsuario"].ToString(),
                            };
                        }

                        listServicos.Add(saida);
                    }
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }
            return listServicos;
        }

        /// <summary>
        /// Lists every cash movement of a saida with its payment form. Because of the LEFT JOIN, a
        /// missing payment form leaves the name empty instead of dropping the movement. Deletion is
        /// not filtered.
        /// </summary>
        public static List<Movimentacao> ListarMovimentacoesPorSaida(int registroSaida)
        {
            var lista = new List<Movimentacao>();
            try
            {
                var dt = (DataTable)Connection.ExecutarComando($@"SELECT m.CodigoCaixaMovimentacao, m.RegistroSaida, m.Valor, 
                                    m.RegistroFormaPagamento, p.NomeFormaPagamento 
                                    FROM caixasmovimentacoes as m
                                    LEFT JOIN formaspagamento as p ON m.RegistroFormaPagamento = p.CodigoFormaPagamento
                                    WHERE m.RegistroSaida = {registroSaida};");

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow rows in dt.Rows)
                    {
                        Movimentacao movimentacao = new Movimentacao()
                        {
                            CodigoCaixaMovimentacao = IsInt(rows["CodigoCaixaMovimentacao"].ToString()),
                            Valor = IsDecimal(rows["Valor"].ToString()),
                            FormaPagamento = new FormaPagamentoMin
                            {
                                CodigoFormaPagamento = IsInt(rows["RegistroFormaPagamento"].ToString()),
                                NomeFormaPagamento = rows["NomeFormaPagamento"].ToString()
                            },
                            Saida = new Saida
                            {
                                CodigoSaida = IsInt(rows["RegistroSaida"].ToString()),
                            }
                        };

                        lista.Add(movimentacao);
                    }
                }
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, true);
            }
            return lista;
        }

        #endregion

        #region Métodos Internos

        /// <summary>
        /// Returns the period filter shared by the reports. It always starts with AND, so callers
        /// must place it after an existing WHERE condition, and the column alias must be s.
        /// </summary>
        private static string DefinirPeriodoSaida(DateTime inicio, DateTime fim)
        {
            // Equal dates are treated as a single day: the end is pushed forward by 23:59:59. Two
            // midnight values for the same day therefore cover 00:00:00 through 23:59:59. If fim
            // already carries a time, those hours are added on top of it.
            if (inicio == fim)
            {
                var compararPara = fim.AddHours(23).AddMinutes(59).AddSeconds(59);

                return $@"AND {Connection.DataParaSQL("s.DataHoraSaida")} >= {Connection.Adth(inicio)} 
                            AND {Connection.DataParaSQL("s.DataHoraSaida")} <= {Connection.Adth(compararPara)}";
            }
            else
            {
                // Different dates are used as given, so an end date at midnight covers only the
                // first instant of that day.
                return $@"AND {Connection.DataParaSQL("s.DataHoraSaida")} >= {Connection.Adth(inicio)} 
                                AND {Connection.DataParaSQL("s.DataHoraSaida")} <= {Connection.Adth(fim)}";
            }
        }

        #endregion
    }
}
