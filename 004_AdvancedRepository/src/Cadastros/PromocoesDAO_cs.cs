/*
 * Reads and writes promotion records, the weekday time windows attached to them and the
 * goods-and-size pairs they cover, and works out combo discounts for an order's items. Promotion
 * queries prefix the shared Campos fragment with SELECT and extend it with WHERE, ORDER BY or
 * extra joins. Definir turns each row into a Promocao and runs two more queries per row to load
 * its days and goods. Writes and deletes build dictionaries keyed by column name and pass them to
 * Connection. ObterValoresItens merges the order lines, and ObterDescontoItens prices each combo
 * that applies today and now against those lines.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository.Cadastros
{
    public class PromocoesDAO
    {
        #region PROPRIEDADES

        /// <summary>
        /// Table name that other DAOs can also use when they build joins.
        /// </summary>
        public static string NomeTabela { get; } = "Promocoes";
        /// <summary>
        /// Holds everything after SELECT: the column list, FROM and two LEFT JOINs, so callers must
        /// write SELECT before it and may only add clauses that can follow a join. The user table
        /// is aliased UsuarioExclusao and its name column is renamed NomeUsuarioExclusao, which is
        /// the column Definir reads. Promotions with no deleting user or no form of payment still
        /// appear, with null values in the joined columns.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*, 
        {nameof(Promocao.UsuarioExclusao)}.{nameof(UsuarioMin.NomeUsuario)} Nome{nameof(Promocao.UsuarioExclusao)}, fp.NomeFormaPagamento
        FROM {NomeTabela}
        LEFT JOIN {UsuariosDAO.NomeTabela} {nameof(Promocao.UsuarioExclusao)} 
            ON {nameof(Promocao.UsuarioExclusao)}.{nameof(UsuarioMin.CodigoUsuario)} = {NomeTabela}.Registro{nameof(Promocao.UsuarioExclusao)}
        LEFT JOIN {Financeiro.FormasPagamentoDAO.NomeTabela} fp
            ON {NomeTabela}.Registro{nameof(Promocao.FormaPagamento)} = fp.{nameof(Domain.Entities.Financeiro.FormaPagamentoMin.CodigoFormaPagamento)}";

        #endregion

        #region DEFINIR
        /// <summary>
        /// Maps one row from a Campos query to a Promocao, then runs a days query and a goods query
        /// for that promotion, so listing N rows costs 2N extra database round trips.
        /// </summary>
        private static Promocao Definir(DataRow dr)
        {
            var model = new Promocao
            {
                CodigoPromocao = Auxiliar.IsInt(dr["CodigoPromocao"].ToString()),
                Descricao = dr["Descricao"].ToString(),
                Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                Quantidade = Auxiliar.IsDecimal(dr["Quantidade"].ToString()),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString())
            };
            model.FormaPagamento = new Domain.Entities.Financeiro.FormaPagamentoMin
            {
                CodigoFormaPagamento = Auxiliar.IsInt(dr["RegistroFormaPagamento"].ToString()),
                NomeFormaPagamento = dr["NomeFormaPagamento"].ToString()
            };
            model.UsuarioExclusao = new UsuarioMin
            {
                CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
            };
            // A promotion counts as deleted whenever the parsed exclusion date differs from
            // DateTime.MinValue, which is why Liberar writes MinValue back to clear the state.
            model.IsExcluido = model.DataHoraExclusao != DateTime.MinValue;
            model.Dias = ListarDiasPorPromocao(model);
            model.Mercadorias = ListarMercadoriasEmPromocao(model.CodigoPromocao);
            return model;
        }

        #endregion

        #region MERCADORIAS EM PROMOCAO

        /// <summary>
        /// Loads the goods-and-size pairs of one promotion, with each good's name joined in from
        /// the mercadorias table.
        /// </summary>
        public static IEnumerable<PromocaoMercadoria> ListarMercadoriasEmPromocao(int codigoPromocao)
        {
            // The LEFT JOIN keeps pairs whose good no longer exists, and those come back with an
            // empty name.
            var sql = $@"SELECT p.RegistroPromocao, p.RegistroMercadoria, p.RegistroTamanho, m.NomeMercadoria 
                                FROM promocoesmercadorias as p
                                LEFT JOIN mercadorias as m ON p.RegistroMercadoria = m.CodigoMercadoria
                                WHERE RegistroPromocao = {codigoPromocao}";
            try
            {
                var table = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                // The result is a deferred Select over rows that are already loaded, so each
                // enumeration creates new objects and edits made while enumerating once are not
                // seen the next time. The display name adds the size in parentheses, so a good
                // named Pizza with size G shows as Pizza(G).
                return table.Rows.Cast<DataRow>().Select(dr => new PromocaoMercadoria()
                {
                    Mercadoria = new MercadoriaMin()
                    {
                        CodigoMercadoria = Auxiliar.IsInt(dr["RegistroMercadoria"].ToString()),
                        NomeMercadoria = $"{dr["NomeMercadoria"]}({dr["RegistroTamanho"]})"
                    },
                    RegistroTamanho = dr["RegistroTamanho"].ToString()
                });
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                return new List<PromocaoMercadoria>();
            }
        }

        /// <summary>
        /// Writes one PromocoesMercadorias row per item, using the same three columns as both the
        /// values and the lookup key, so each promotion, good and size combination names its own
        /// row.
        /// </summary>
        public static void GravarMercadoriasEmPromocao(int codigoPromocao, IEnumerable<PromocaoMercadoria> lista)
        {
            if (!lista.Any()) return;
            foreach(var item in lista)
            {
                var registros = new Dictionary<string, object>() 
                {
                    { "RegistroPromocao", codigoPromocao },
                    { "RegistroMercadoria", item.Mercadoria.CodigoMercadoria },
                    { "RegistroTamanho", item.RegistroTamanho }
                };
                var chavepesquisa = new Dictionary<string, object>()
                {
                    { "RegistroPromocao", codigoPromocao },
                    { "RegistroMercadoria", item.Mercadoria.CodigoMercadoria },
                    { "RegistroTamanho", item.RegistroTamanho }
                };
                // In this call the values dictionary comes first and the key dictionary second.
                Connection.GravarRegistro("PromocoesMercadorias", registros, chavepesquisa);
            }
        }

        /// <summary>
        /// Saves the promotion header. The key is CodigoPromocao, and it is only added to the
        /// written fields when it is positive, so a new promotion at zero leaves its code to the
        /// database.
        /// </summary>
        public static bool Gravar(Promocao model)
        {
            var chavepesquisa = new Dictionary<string, object>() { { nameof(Promocao.CodigoPromocao), model.CodigoPromocao } };
            var registros = new Dictionary<string, object>();
            // Description, quantity and price are written on every save.
            if (model.CodigoPromocao > 0) registros.Add(nameof(Promocao.CodigoPromocao), model.CodigoPromocao);
            registros.Add(nameof(Promocao.Descricao), model.Descricao);
            registros.Add(nameof(Promocao.Quantidade), model.Quantidade);
            registros.Add(nameof(Promocao.Preco), model.Preco);
            // A missing form of payment, or one with code zero or below, leaves
            // RegistroFormaPagamento out of the written fields.
            if (model.FormaPagamento?.CodigoFormaPagamento > 0) registros.Add($"Registro{nameof(Promocao.FormaPagamento)}", model.FormaPagamento.CodigoFormaPagamento);
            return Connection.GravarRegistro(NomeTabela, chavepesquisa, registros);
        }

        /// <summary>
        /// Each item must carry its Promocao, because the key uses item.Promocao.CodigoPromocao and
        /// not a separate parameter. An empty list returns before any call to Connection.
        /// </summary>
        public static void ExcluirMercadoriasEmPromocao(IEnumerable<PromocaoMercadoria> lista)
        {
            if (!lista.Any()) return;
            foreach(var item in lista)
            {
                var chavepesquisa = new Dictionary<string, object>()
                {
                    { "RegistroPromocao", item.Promocao.CodigoPromocao },
                    { "RegistroMercadoria", item.Mercadoria.CodigoMercadoria },
                    { "RegistroTamanho", item.RegistroTamanho }
                };
                Connection.ExcluirRegistro("PromocoesMercadorias", chavepesquisa, false);
            }
        }

        /// <summary>
        /// Removes a single pair with the same three-part key as the batch version, but passes true
        /// as the final argument to ExcluirRegistro.
        /// </summary>
        public static void ExcluirMercadoriaEmPromocao(PromocaoMercadoria model)
        {
            var chavepesquisa = new Dictionary<string, object>()
            {
                { "RegistroPromocao", model.Promocao.CodigoPromocao },
                { "RegistroMercadoria", model.Mercadoria.CodigoMercadoria },
                { "RegistroTamanho", model.RegistroTamanho }
            };
            Connection.ExcluirRegistro("PromocoesMercadorias", chavepesquisa, true);
        }

        #endregion

        /// <summary>
        /// The in-memory model is updated before the database call, so its exclusion fields change
        /// even if ExcluirRegistro returns false.
        /// </summary>
        public static bool Excluir(Promocao model)//Exclusão Lógica
        {
            var chavepesquisa = new Dictionary<string, object>() { { nameof(Promocao.CodigoPromocao), model.CodigoPromocao } };
            model.DataHoraExclusao = DateTime.Now;
            // Only the deleting user's name is updated here, and UsuarioExclusao must not be null;
            // Definir always creates it.
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;
            return Connection.ExcluirRegistro(NomeTabela, chavepesquisa, false);
        }
        /// <summary>
        /// Undoes Excluir on the model by resetting the date to MinValue and clearing the user
        /// name, then asks Connection to release the row by its code.
        /// </summary>
        public static bool Liberar(Promocao model)
        {
            var chavepesquisa = new Dictionary<string, object>() { { nameof(Promocao.CodigoPromocao), model.CodigoPromocao } };
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;
            return Connection.LiberarRegistro(NomeTabela, chavepesquisa);
        }

        /// <summary>
        /// Returns the first active promotion that covers the given good and size and is valid
        /// today. When nothing matches, the caller gets an empty new Promocao, never null. Errors
        /// are passed to RecuperarErro and also produce the empty model.
        /// </summary>
        public static Promocao Recuperar(int codigoMercadoria, string codigoTamanho)
        {
            var model = new Promocao();
            // The size is passed through Connection.At, while the numeric good code is written
            // straight into the text. LIMIT 1 keeps a single row even when several promotions
            // cover the pair.
            var sql = $@"SELECT {Campos} 
	                            WHERE {NomeTabela}.CodigoPromocao IN 
		                            (
		                            SELECT pm.RegistroPromocao FROM PromocoesMercadorias AS pm
		                            WHERE pm.RegistroMercadoria = {codigoMercadoria} 
		                            AND pm.RegistroTamanho = {Connection.At(codigoTamanho)}
		                            ) 
                                AND {NomeTabela}.DataHoraExclusao is null
                                LIMIT 1";            
            try
            {
                var table = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                // Definir already fills Dias, and the next line loads the days again from the same
                // table.
                if (table.Rows.Count > 0)
                {
                    model = Definir(table.Rows[0]);
                    model.Dias = ListarDiasPorPromocao(model);
                    // A promotion with no day rows is valid on every day. One with day rows is
                    // dropped unless one of them matches RecuperarDiaAtual.
                    if (model.Dias.Any())
                    {
                        var diaSemana = HorariosFuncionamentoDAO.RecuperarDiaAtual();
                        if (!model.Dias.Any(d => d.CodigoDiaSemana == diaSemana))
                        {
                            model = new Promocao();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return model;
        }

        /// <summary>
        /// Lists active single-unit promotions that have a day row for today.
        /// </summary>
        public static List<Promocao> ListarQuantitativoUm()
        {
            var lista = new List<Promocao>();
            // DayOfWeek casts to 0 for Sunday through 6 for Saturday, so this number must match
            // how DiaSemana is stored.
            var hojeDiaSemana = (int)DateTime.Today.DayOfWeek;
            // Because the WHERE tests d.DiaSemana, rows with no matching day row are filtered out,
            // so this LEFT JOIN behaves like an inner join.
            var sql = $@"SELECT {Campos}
                                LEFT JOIN promocoesdias AS d on d.RegistroPromocao = {NomeTabela}.CodigoPromocao
                            WHERE {NomeTabela}.Quantidade = 1 AND {NomeTabela}.DataHoraExclusao is null AND d.DiaSemana = {hojeDiaSemana}";
            try
            {
                var table = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in table.Rows)
                {
                    var model = Definir(dr);
                    //Separar somente promoções do dia da semana
                    var diasPromocao = ListarDiasPorPromocao(model);
                    // This second check compares against
                    // HorariosFuncionamentoDAO.RecuperarDiaAtual, so a row must pass both the SQL
                    // weekday test and this one to be kept.
                    if (diasPromocao.Any())
                    {
                        var diaSemana = HorariosFuncionamentoDAO.RecuperarDiaAtual();
                        var diasBase = diasPromocao.Where(d => d.CodigoDiaSemana == diaSemana).ToList();
                        if (!diasBase.Any())
                        {
                            continue;
                        }
                    }
                    lista.Add(model);
                }

            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        /// <summary>
        /// Only promocao.CodigoPromocao is read, so a Promocao holding just a code is enough. Each
        /// row becomes a DiaSemana already marked as selected, and an error returns whatever rows
        /// were read before it.
        /// </summary>
        public static List<DiaSemana> ListarDiasPorPromocao(Promocao promocao)
        {
            var lista = new List<DiaSemana>();
            var sql = $"SELECT * FROM PromocoesDias WHERE RegistroPromocao = {promocao.CodigoPromocao}";
            try
            {
                var table = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in table.Rows)
                {
                    var model = new DiaSemana
                    {
                        CodigoDiaSemana = Auxiliar.IsInt(dr["DiaSemana"].ToString()),
                        HoraInicioPeriodo1 = dr["HoraInicioPeriodo1"].ToString(),
                        HoraFimPeriodo1 = dr["HoraFimPeriodo1"].ToString(),
                        HoraInicioPeriodo2 = dr["HoraInicioPeriodo2"].ToString(),
                        HoraFimPeriodo2 = dr["HoraFimPeriodo2"].ToString(),
                        IsMarcado = true
                    };
                    lista.Add(model);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        /// <summary>
        /// Returns every promotion, including deleted ones, newest code first, each fully loaded
        /// through Definir.
        /// </summary>
        public static List<Promocao> Listar()
        {
            List<Promocao> lista = new List<Promocao>();
            var sql = $"SELECT {Campos} ORDER BY {NomeTabela}.{nameof(Promocao.CodigoPromocao)} DESC";
            try
            {
                var table = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in table.Rows)
                {                    
                    lista.Add(Definir(dr));
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }
        /// <summary>
        /// Replaces the whole day set of a promotion. Every existing row is deleted before the new
        /// ones are written, so passing an empty list clears the days and returns false.
        /// </summary>
        public static bool GravarDiasSemana(Promocao promocao, List<DiaSemana> diasSemana)
        {
            var chavepesquisa = new Dictionary<string, object>()
            {
                { $"Registro{nameof(Promocao)}", promocao.CodigoPromocao }
            };
            // The deletion is keyed only by RegistroPromocao, so it removes every weekday row of
            // this promotion.
            Connection.ExcluirRegistro("PromocoesDias", chavepesquisa, true);

            var gravou = false;
            foreach(var dia in diasSemana)
            {
                var campos = new Dictionary<string, object>()
                {
                    { $"Registro{nameof(Promocao)}", promocao.CodigoPromocao },
                    { nameof(DiaSemana), dia.CodigoDiaSemana },
                    { nameof(DiaSemana.HoraInicioPeriodo1), dia.HoraInicioPeriodo1 },
                    { nameof(DiaSemana.HoraFimPeriodo1), dia.HoraFimPeriodo1 },
                    { nameof(DiaSemana.HoraInicioPeriodo2), dia.HoraInicioPeriodo2 },
                    { nameof(DiaSemana.HoraFimPeriodo2), dia.HoraFimPeriodo2 }
                };
                // Every column is also used as the lookup key, so two entries for the same day
                // with the same hours target the same row.
                gravou = Connection.GravarRegistro("PromocoesDias", campos, campos, false);
            } 
            // Only the result of the last write is returned; an earlier failed write is hidden if
            // the last one succeeds.
            return gravou;
        }

        /// <summary>
        /// Returns (subtotal, discount, total) for an order, where total = subtotal − discount. If
        /// anything throws, the error is passed to RecuperarErro and all three values stay zero.
        /// </summary>
        public static Tuple<decimal, decimal, decimal> ObterValoresItens(List<Domain.Entities.Vendas.Pedido.Item> itens)
        {
            var valorTotal = new Tuple<decimal, decimal, decimal>(decimal.Zero, decimal.Zero, decimal.Zero); 
            try
            {
                // Drops excluded lines, then merges lines that share good, size, price, sub-goods
                // list and promotion flag. Quantities and surcharges are summed, so two lines of 1
                // unit each become one line of 2. The sub-goods list is a grouping key, so lines
                // holding different list objects stay apart.
                var itens_ = itens.Where(row => row.IsExcluido == false).GroupBy(row => new { row.Mercadoria.CodigoMercadoria, row.Mercadoria.TamanhoPadrao.CodigoTamanho, row.Preco, row.Acrescimo, row.Mercadorias, row.EmPromocao }).Select(g =>
                new Domain.Entities.Vendas.Pedido.Item
                {
                    Mercadoria = new Domain.Entities.Cadastros.Mercadoria
                    {
                        CodigoMercadoria = g.Key.CodigoMercadoria,
                        TamanhoPadrao =  new Domain.Entities.Cadastros.Mercadoria.Tamanho { CodigoTamanho = g.Key.CodigoTamanho }
                    },
                    Quantidade = g.Sum(c => c.Quantidade),
                    Preco = g.Key.Preco,
                    Mercadorias = g.Key.Mercadorias,
                    Acrescimo = g.Sum(c => c.Acrescimo),
                    EmPromocao = g.Key.EmPromocao
                }).ToList();
                // The subtotal comes from each merged item's Subtotal property, and the discount
                // is computed on lines sorted by good code.
                var subTotal = itens_.Sum(x => x.Subtotal);
                var desconto = ObterDescontoItens(itens_.OrderBy(x => x.Mercadoria.CodigoMercadoria).ToList());
                var total = default(decimal);
                 total = subTotal - desconto;
                valorTotal = new Tuple<decimal, decimal, decimal>(subTotal, desconto, total);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return valorTotal;
        }

        #region REGRAS PARA CALCULO DE PROMOCOES

        /// <summary>
        /// REGRA PARA CALCULAR O SUB TOTAL DE PROMOÇÃO
        /// Soma o Total de Todos os Itens que não estão em promoção
        /// Soma o Total de Todos os Itens em Promoção que não atingiram a quantidade do Combo para ser em promoção (MENOR)
        /// Soma o Total de Todos os Itens em Promoção e que Excedem o Quantitativo Do Combo e Calcula o Restante
        /// </summary>
        /// <param name="itens">Itens das Vendas</param>
        /// <returns>Valor do desconto das promoções combo</returns>
        private static decimal ObterDescontoItens(List<Domain.Entities.Vendas.Pedido.Item> itens)
        {
            // For each combo that applies today, the discount is the regular price of its matching
            // lines minus (bundle price × whole bundles + one line's price × leftover units).
            decimal desconto = default;
            //CALCULAR DESCONTO -> Somente Mercadorias em Promoção
            var descontosUnitarios = new List<decimal>(); 
            decimal desconto_ = default;
            // An empty order gets no discount and never queries the promotion tables.
            if (itens.Count == 0) return desconto_;
            // The cover charge good set in the configuration is never counted toward a combo. If
            // no such good is configured, the comparison is against null and no line is removed.
            var itens_ = itens.Where(x => x.Mercadoria.CodigoMercadoria != Parametros.Configuracao.MercadoriaCouvertArtistico?.CodigoMercadoria).ToList(); //Remove Couvert Artistico

            // Only combos (quantity above 1) that match the current weekday and time window are
            // considered.
            var promocoesEmDiasPermitidos = ListarPromocoesComboDeHoje();
            CalcularTotalNaoPromocionais(itens_);

            foreach (var promocao in promocoesEmDiasPermitidos)
            {
                // This count only includes lines flagged EmPromocao, and a promotion with no such
                // lines is skipped.
                var qtdItensPromocionais = SomarQuantidadeItemsPromocionais(itens_, promocao);
                if (qtdItensPromocionais == decimal.Zero) continue;
                #region #6 #8 - Calcular desconto dos Itens Promocionais e Regra 2 - COMBO -> Valida Quantidade Itens em Promoção
                // The combo applies once the flagged quantity reaches the promotion quantity; for
                // example 7 units meets a combo of 3.
                if (IsCombo(promocao, qtdItensPromocionais))
                {
                    //Calcular Valores Promocionais
                    var calcPromocionais = CalcularValoresPromocionais(qtdItensPromocionais, promocao);
                    // The leftover and the regular subtotal use the unvalidated match, so lines
                    // without the EmPromocao flag but with a matching good and size are also
                    // counted here.
                    var restantePromocionais = CalcularItensPromocionaisRestantes(itens_.Where(i => IsItemEmPromocao(i, promocao, false)).ToList(), promocao);
                    var subPromocional = itens_.Where(i => IsItemEmPromocao(i, promocao, false)).Sum(x => x.Preco * x.Quantidade);
                    desconto += subPromocional;
                    // Example: 7 units at 4.00 in a combo of 3 for 10.00 give a regular price of
                    // 28, bundles of 20 and a leftover of 4, so the discount is 28 − 24 = 4.
                    var desc = subPromocional - (calcPromocionais + restantePromocionais);
                    desconto_ += desc;
                    descontosUnitarios.Add(desc);
                }
                #endregion
            }
            return desconto_;
        }
        /// <summary>
        /// Leftover units are those beyond whole bundles, priced at the first line's price. The
        /// list must not be empty unless the leftover is zero. With 7 units in a combo of 3, 1 unit
        /// is charged at itens[0].Preco.
        /// </summary>
        private static decimal CalcularItensPromocionaisRestantes(List<Domain.Entities.Vendas.Pedido.Item> itens, Promocao promocao)
        {
            var restante = itens.Sum(i => i.Quantidade) % promocao.Quantidade;
            if (restante == decimal.Zero) return decimal.Zero;
            return itens[0].Preco * restante;
        }
        /// <summary>
        /// A line matches when both its good code and its size equal one of the promotion's pairs
        /// and its Mercadorias list is empty. With validarPromocao true, the line must also be
        /// flagged EmPromocao.
        /// </summary>
        private static bool IsItemEmPromocao(Domain.Entities.Vendas.Pedido.Item item, Promocao promocao, bool validarPromocao = true)
        {
            if (validarPromocao)
            {
                return item.EmPromocao
                && promocao.Mercadorias.Any(p => p.Mercadoria.CodigoMercadoria == item.Mercadoria.CodigoMercadoria && p.RegistroTamanho == item.Mercadoria.TamanhoPadrao.CodigoTamanho)
                && !item.Mercadorias.Any();
            }
            // Without validation, the EmPromocao flag is ignored and only the good, size and
            // empty-list tests apply.
            return promocao.Mercadorias.Any(p => p.Mercadoria.CodigoMercadoria == item.Mercadoria.CodigoMercadoria && p.RegistroTamanho == item.Mercadoria.TamanhoPadrao.CodigoTamanho)
                && !item.Mercadorias.Any();
        }
        /// <summary>
        /// A quantity of exactly the promotion quantity already counts as a combo.
        /// </summary>
        private static bool IsCombo(Promocao promocao, decimal qtdItensPromocionais) => qtdItensPromocionais >= promocao.Quantidade;
        /// <summary>
        /// Sums quantities over lines that pass the full match, including the EmPromocao flag.
        /// </summary>
        private static decimal SomarQuantidadeItemsPromocionais(List<Domain.Entities.Vendas.Pedido.Item> itens, Promocao promocao)
        {
            return itens.Where(x => IsItemEmPromocao(x, promocao))
                                        .Sum(y => y.Quantidade);
        }

        #region REGITRAR SUB TOTAL PROMOCIONAL E CALCULO DE EXCEDENTES
        //Registrar os totais da mercadorias não promocionais para intensificar o valor da mercadoria promocional e SUBTRAIR O PREÇO EXCEDENTE
        private static decimal CalcularTotalNaoPromocionais(List<Domain.Entities.Vendas.Pedido.Item> itens)
        {
            // Adds the regular price of lines not flagged for promotion, or holding sub-goods, to
            // the leftover value of each combo active today. For example, 7 flagged units at 4.00
            // in a combo of 3 add 4.00. This method runs the combo query again.
            var total = itens.Where(i => i.EmPromocao == false || i.Mercadorias.Any()).Sum(x => x.Preco * x.Quantidade);
            //Itens promocionais que Excedem o Quantitativo
            var subTotalExcedente = default(decimal);
            ListarPromocoesComboDeHoje().ForEach(p =>
            {
                var calc = CalcularItensPromocionaisExcedente(itens.Where(x => IsItemEmPromocao(x, p)).ToList(), p);
                subTotalExcedente += calc;
            });
            return total + subTotalExcedente;
        }
        private static decimal CalcularItensPromocionaisExcedente(List<Domain.Entities.Vendas.Pedido.Item> itensEmPromocao, Promocao promocao)
        {
            // Returns zero for a null or empty list, and also when the quantity splits exactly
            // into bundles, such as 6 units in a combo of 3.
            if (itensEmPromocao == null || !itensEmPromocao.Any() || itensEmPromocao.Sum(x => x.Quantidade) % promocao.Quantidade == decimal.Zero) return decimal.Zero;
            return itensEmPromocao.Sum(x => x.Quantidade) % promocao.Quantidade * itensEmPromocao[0].Preco;
        }
        #endregion

        /// <summary>
        /// Prices only whole bundles: for 7 units in a combo of 3 at 10.00, 7 − (7 % 3) = 6 units
        /// make 2 bundles, which cost 20.00.
        /// </summary>
        private static decimal CalcularValoresPromocionais(decimal quantidade, Promocao promocao)
        {
            var div = quantidade - (quantidade % promocao.Quantidade);
            return (div / promocao.Quantidade) * promocao.Preco;
        }

        #endregion

        #region VELLAVIK
        /// <summary>
        /// Tells whether the current time falls inside either of a day's two time windows.
        /// </summary>
        private static bool VerificarPeriodo(DiaSemana dia)
        {
            // An empty start for either window means the promotion runs all day.
            if (string.IsNullOrEmpty(dia.HoraInicioPeriodo1) || string.IsNullOrEmpty(dia.HoraInicioPeriodo2)) return true;
            // A start of 00:00 in either window also means the promotion runs all day.
            if (dia.HoraInicioPeriodo1.Equals("00:00") || dia.HoraInicioPeriodo2.Equals("00:00")) return true;

            var periodo1IniDia = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo1}");
            // Adding 59 seconds keeps the whole last minute inside the window, so with an end of
            // 14:30, 14:30:40 still matches.
            var periodo1FimDia = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo1}").AddSeconds(59);

            var periodo2IniDia = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo2}");
            var periodo2FimDia = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo2}").AddSeconds(59);
            return (DateTime.Now >= periodo1IniDia && DateTime.Now <= periodo1FimDia) ||
                (DateTime.Now >= periodo2IniDia && DateTime.Now <= periodo2FimDia);
        }

        /// <summary>
        /// Lists active promotions in the PromocaoVellaVik form, stamped with the company code from
        /// the configuration.
        /// </summary>
        public static List<PromocaoVellaVik> ListarAlimentare()
        {
            var lista = new List<PromocaoVellaVik>();
            var sql = $"SELECT * FROM Promocoes WHERE DataHoraExclusao is null";
            try
            {
                var table = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in table.Rows)
                {
                    var model = new PromocaoVellaVik
                    {
                        RegistroEmpresa = Parametros.Configuracao.CodigoEmpresaAlimentare,
                        CodigoPromocao = Auxiliar.IsInt(dr["CodigoPromocao"].ToString()),
                        Descricao = dr["Descricao"].ToString(),
                        Quantidade = Auxiliar.IsDecimal(dr["Quantidade"].ToString()),
                        Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                    };
                    // The goods are wrapped lazily over the deferred list from
                    // ListarMercadoriasEmPromocao.
                    model.Mercadorias = ListarMercadoriasEmPromocao(model.CodigoPromocao).Select(p => new PromocaoMercadoriaVellaVik(p));
                    // A temporary Promocao carrying only the code is enough for
                    // ListarDiasPorPromocao. Only the weekday numbers are kept, and the time
                    // windows are dropped.
                    model.Dias = ListarDiasPorPromocao(new Promocao() { CodigoPromocao = model.CodigoPromocao }).Select(o => o.CodigoDiaSemana).ToList(); 
                    lista.Add(model);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }
        #endregion
        #region WEB

        /// <summary>
        /// Lista somente promoções com mais de 1 em Quantitativo
        /// </summary>
        private static List<Promocao> ListarPromocoesComboDeHoje()
        {
            //Listando apenas promoções tipo combo (quantidade > 1) listar promoções apenas do dia, com horario de promoção
            var lista = new List<Promocao>();
            // Candidate combos: quantity above 1 and not deleted.
            var sql = $@"SELECT {Campos} 
	                            WHERE  {NomeTabela}.Quantidade > 1 
                                AND {NomeTabela}.DataHoraExclusao is null";
            try
            {
                var table = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                if (table.Rows.Count > 0)
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        var model = Definir(dr); 
                        
                        model.Dias = ListarDiasPorPromocao(model);
                        // When day rows exist but none matches RecuperarDiaAtual, the row is
                        // replaced by an empty Promocao.
                        if (model.Dias.Any())
                        {
                            var diaSemana = HorariosFuncionamentoDAO.RecuperarDiaAtual();
                            if(!model.Dias.Any(d => d.CodigoDiaSemana == diaSemana))
                            {
                                model = new Promocao();
                            }
                        }
                        // A promotion is only listed if it has a day row whose number equals
                        // today's DayOfWeek and VerificarPeriodo accepts the current time. A
                        // promotion with no day rows therefore never becomes a combo here, even
                        // though Recuperar treats such a promotion as valid every day.
                        var diaBase = model.Dias.FirstOrDefault(x => x.CodigoDiaSemana == (int)DateTime.Today.DayOfWeek);
                        if (diaBase is not null && VerificarPeriodo(diaBase)) lista.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }
        #endregion
    }
}
