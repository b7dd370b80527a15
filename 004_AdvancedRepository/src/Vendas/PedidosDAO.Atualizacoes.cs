/*
 * Updates and checks order data for comandas and deliveries in MySQL, building each SQL statement
 * as an interpolated string and running it through Connection.ExecutarComando. GravarItensComanda
 * optionally saves the comanda header. It then asks IsItemInserido whether an identical active row
 * already exists for each item, so resending the same items does not duplicate them, and finally
 * triggers printing for the order. TransferirItem re-records an item under another comanda and
 * then removes it from the original one, temporarily changing the model and restoring it in
 * between. Several methods catch exceptions and hand them to RecuperarErro instead of rethrowing;
 * the transfer, recording and matching methods let exceptions reach the caller.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Domain.Entities.Vendas;
using static Advanced.Domain.Entities.Vendas.Pedido;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository.Cadastros;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using static Advanced.Domain.Entities.Utils.Extensions.DataExtension;
using MercadoriaMin = Advanced.Domain.Entities.Cadastros.MercadoriaMin;
using Parametros = Advanced.Domain.Entities.Parametros;

namespace Advanced.Repository.Vendas
{
    public partial class PedidosDAO
    {
        public static void AtualizarCondicaoPagamento(int codigoPedido, string bandeira, Credenciadora credenciadora, bool isDelivery = false)
        {
            // Only writes when Auxiliar.IsCnpj accepts the acquirer's CNPJ; a null credenciadora
            // passes null to that check, and otherwise nothing is updated and no error is
            // reported.
            if (Auxiliar.IsCnpj(credenciadora?.Cnpj))
            {
                try
                {
                    string cnpjCredenciadora = Auxiliar.RemoverCaracteresEspeciais(credenciadora.Cnpj);
                    // The brand is escaped because it is placed between quotes in the SQL; a null
                    // brand is stored as an empty string rather than NULL.
                    string bandeiraSql = MySqlConnector.MySqlHelper.EscapeString(bandeira ?? string.Empty);

                    // The same codigoPedido is used for both tables: by default it matches
                    // Comandas.CodigoComanda, and isDelivery swaps the statement to Deliverys
                    // keyed by CodigoDelivery.
                    string comandoSql = $"UPDATE Comandas SET Bandeira = '{bandeiraSql}', CnpjCredenciadora = '{cnpjCredenciadora}' WHERE CodigoComanda = {codigoPedido}";

                    if (isDelivery)
                        comandoSql = $"UPDATE Deliverys SET Bandeira = '{bandeiraSql}', CnpjCredenciadora = '{cnpjCredenciadora}' WHERE CodigoDelivery = {codigoPedido}";

                    Connection.ExecutarComando(comandoSql);
                }
                catch (Exception ex)
                {
                    // The error goes to RecuperarErro and is not rethrown, so the caller cannot
                    // tell whether the update happened.
                    ex.RecuperarErro(true);
                }
            }
        }

        /// <summary>
        /// The original CodigoItem is kept in qdCodigoItem and the model is given code 0 while it
        /// is recorded under the new comanda. The origin comanda and current user are stored as
        /// transfer data, and then code and order are restored so ExcluirItem removes the row from
        /// the old comanda. The result is ExcluirItem's result. If GravarComandaItem throws, the
        /// model is left holding the new comanda and code 0.
        /// </summary>
        public static bool TransferirItem(int codigoComandaAtual, Pedido.Item model, int codigoComandaNova)
        {
            int qdCodigoItem = model.CodigoItem;
            model.CodigoItem = 0;
            model.ComandaTransferencia.CodigoPedido = codigoComandaAtual;
            model.UsuarioTransferencia.CodigoUsuario = Parametros.Usuario.CodigoUsuario;
            // The placeholder shown when no client is set is not copied as a real name onto the
            // transferred item.
            if (model.NomeCliente == "* CLIENTE NÃO DEFINIDO *")
            {
                model.NomeCliente = string.Empty;
            }

            model.RegistroPedido = codigoComandaNova;
            GravarComandaItem(model);
            // An item that was already excluded in the old comanda is also marked excluded in the
            // new one, using RegistroPedido and CodigoItem as they stand after GravarComandaItem.
            if (model.IsExcluido)
            {
                ExcluirItemComanda(model);
            }
            model.RegistroPedido = codigoComandaAtual;
            model.CodigoItem = qdCodigoItem;


            return ExcluirItem(NomeTabelaComandas, model, true);
        }

        /// <summary>
        /// Marks the item as deleted by filling DataHoraExclusao and the deleting user, keyed by
        /// RegistroComanda plus CodigoItem; the row stays in ComandasItens, and the matching
        /// queries below skip it because they only consider rows with DataHoraExclusao IS NULL.
        /// </summary>
        public static void ExcluirItemComanda(Pedido.Item model)
        {
            Connection.ExecutarComando(
                    $@"UPDATE ComandasItens SET DataHoraExclusao = {Connection.Adth(model.DataHoraExclusao)},
                                RegistroUsuarioExclusao = {model.UsuarioExclusao.CodigoUsuario} 
                            WHERE RegistroComanda = {model.RegistroPedido} 
                            AND CodigoItem = {model.CodigoItem}");
        }

        /// <summary>
        /// Puts an item back in the print queue by clearing its print timestamps; the item table is
        /// the given table name followed by Itens, so a name of Comandas gives ComandasItens.
        /// </summary>
        public static void DesconfirmarImpressaoItem(string nomeTabela, Pedido.Item model)
        {
            try
            {
                string cmdSql = "UPDATE " + nomeTabela + "Itens SET DataHoraImpressaoExclusao = null ";
                // DateTime.MinValue in DataHoraExclusao means the item is not deleted; only then
                // is DataHoraImpressao cleared too, so a deleted item keeps its original print
                // time and only its deletion print is marked pending.
                if (model.DataHoraExclusao == DateTime.MinValue) cmdSql += ", DataHoraImpressao = null ";
                cmdSql += $"WHERE CodigoItem = {model.CodigoItem} AND ";
                // Only the two known table names add a key column; any other name leaves the WHERE
                // clause ending in AND, and the resulting database error ends in the catch below.
                if (nomeTabela == NomeTabelaComandas) cmdSql += $"RegistroComanda = {model.RegistroPedido}";
                else if (nomeTabela == NomeTabelaDeliverys) cmdSql += $"RegistroDelivery = {model.RegistroPedido}";
                Connection.ExecutarComando(cmdSql);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, saveOnDisk: true);
            }
        }

        /// <summary>
        /// Returns the whole minutes since the newest item of the order, via TIMESTAMPDIFF, which
        /// truncates: an item added 44 minutes 59 seconds ago gives 44. ifnull turns an order with
        /// no items into 0.
        /// </summary>
        private static int RecuperarMinutosUltimoItem(string nomeTabela, int codigoPedido)
        {
            int minutosUltimoItem = 0;
            string cmdSql = string.Empty;
            // For a table name other than the two known ones, cmdSql stays empty, the command
            // fails, the error is logged and 0 is returned.
            if (nomeTabela == NomeTabelaComandas)
                cmdSql = $@"SELECT ifnull(TIMESTAMPDIFF(MINUTE, max(DataHoraItem), now()), 0) Minutos FROM ComandasItens
                                        WHERE RegistroComanda = {codigoPedido}";
            else if (nomeTabela == NomeTabelaDeliverys)
                cmdSql = $@"SELECT ifnull(TIMESTAMPDIFF(MINUTE, max(DataHoraItem), now()), 0) Minutos FROM DeliverysItens
                                        WHERE RegistroDelivery = {codigoPedido}";
            try
            {
                // The aggregate query yields one row, so the loop sets the value at most once.
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(cmdSql, Connection.TipoComando.ExecuteDataTable)).Rows)
                {
                    minutosUltimoItem = dr["Minutos"].ToString().IsInt();
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, saveOnDisk: true);
            }
            return minutosUltimoItem;
        }

        public static void ConfirmarImpressaoInsumos()
        {
            try
            {
                // Stamps every item whose ingredient print time is unset, across all orders in
                // both item tables, with the current server time. The two statements run
                // separately, and a failure in the first skips the second.
                Connection.ExecutarComando("UPDATE ComandasItens SET DataHoraImpressaoInsumos = now() WHERE DataHoraImpressaoInsumos IS NULL");
                Connection.ExecutarComando("UPDATE DeliverysItens SET DataHoraImpressaoInsumos = now() WHERE DataHoraImpressaoInsumos IS NULL");
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, saveOnDisk: true);
            }
        }

        /// <summary>
        /// Lists deliveries paid into a given cash history by a given deliverer, one Pedido per
        /// matching cash movement. An order paid with two movements therefore appears twice, and an
        /// empty result gives an empty list.
        /// </summary>
        public static List<Pedido> ListarDeliveriesFinalizados(int registroHistorico, int registroEntregador)
        {
            List<Pedido> list = new List<Pedido>();

            try
            {
                // The WHERE condition on m.RegistroCaixaHistorico drops saidas rows without a
                // matching movement, so the LEFT JOIN to caixasmovimentacoes acts as an inner
                // join. DataHoraPedido is cut from the last 19 characters of Observacao.
                var cmdSql = Connection.ExecutarComando($@"SELECT s.*, m.RegistroCaixaHistorico, m.Valor, m.RegistroFormaPagamento, fp.NomeFormaPagamento, 
                                    substring(s.Observacao, -19,19) as DataHoraPedido                                    
                                    FROM saidas AS s 
                                    LEFT JOIN caixasmovimentacoes as m
                                        ON s.CodigoSaida = m.RegistroSaida
                                    LEFT JOIN formaspagamento as fp
                                        ON m.RegistroFormaPagamento = fp.CodigoFormaPagamento
                                    WHERE m.RegistroCaixaHistorico = {registroHistorico}
                                        AND s.RegistroEntregador = {registroEntregador}", Connection.TipoComando.ExecuteDataTable);

                // ExecutarComando returns object; ExecuteDataTable makes it a DataTable, which is
                // why this cast is needed.
                var dt = (DataTable)cmdSql;

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow itemDataRow in dt.Rows)
                    {
                        // EntidadesDAO.Recuperar runs once per row. On an exception, the rows
                        // added before it are still returned.
                        list.Add(new Pedido()
                        {
                            CodigoPedido = itemDataRow["RegistroPedido"].ToString().IsInt(),
                            DataHoraPedido = itemDataRow["DataHoraPedido"].ToString().IsDate(),
                            Entidade = EntidadesDAO.Recuperar(itemDataRow["RegistroEntidade"].ToString().IsInt()),
                            FormaPagamento = new Domain.Entities.Financeiro.FormaPagamentoMin()
                            {
                                CodigoFormaPagamento = itemDataRow["RegistroFormaPagamento"].ToString().IsInt(),
                                NomeFormaPagamento = itemDataRow["NomeFormaPagamento"].ToString()
                            },
                            DataHoraEntrega = itemDataRow["DataHoraSaida"].ToString().IsDate(),
                            ValorTotal = itemDataRow["Valor"].ToString().IsDecimal() - itemDataRow["TaxaEntrega"].ToString().IsDecimal(),
                            Observacao = "Entrega Concluída"
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, saveOnDisk: true);
            }

            return list;
        }

        /// <summary>
        /// When isGravarComanda is true, the comanda header is saved first with the current time as
        /// its order time. Its CodigoPedido, as it stands after Gravar, is then used to link the
        /// new items and to print. Nothing here catches exceptions.
        /// </summary>
        public static void GravarItensComanda(Pedido comanda, IEnumerable<Pedido.Item> itens, bool isGravarComanda, int codigoUsuario)
        {
            if (isGravarComanda)
            {
                comanda.DataHoraPedido = DateTime.Now;
                Gravar(NomeTabelaComandas, comanda);
            }

            foreach (Pedido.Item itemQueNaoFoiEncontrado in itens)
            {
                // The duplicate check runs before RegistroPedido and Usuario are overwritten
                // below, so it compares against the order and user the item already carries.
                if (!IsItemInserido(itemQueNaoFoiEncontrado))
                {
                    // DateTime.MinValue is the value this code treats as unset, so both the item
                    // print and the deletion print start as pending.
                    itemQueNaoFoiEncontrado.DataHoraImpressao = itemQueNaoFoiEncontrado.DataHoraImpressaoExclusao = DateTime.MinValue;
                    itemQueNaoFoiEncontrado.RegistroPedido = comanda.CodigoPedido;
                    itemQueNaoFoiEncontrado.Usuario.CodigoUsuario = codigoUsuario;

                    GravarComandaItem(itemQueNaoFoiEncontrado);
                }
            }

            // Printing runs for the whole order even when every item was already present and none
            // was recorded.
            Impressao.RealizarImpressoesPedidos(1, comanda.CodigoPedido);
        }

        /// <summary>
        /// Checks whether an active ComandasItens row equal to the item already exists. SQL first
        /// narrows rows by order, product, size, quantity, price, item time, user, note and
        /// surcharge. Each candidate's add-ons, products and listed notes are then loaded and
        /// compared in memory. Quantity is written with 5 decimals and price and surcharge with 3,
        /// so the values compared are rounded to those places.
        /// </summary>
        private static bool IsItemInserido(Pedido.Item it)
        {
            var itensEncontrados = ((DataTable)Connection.ExecutarComando($@"SELECT RegistroComanda,
                                        CodigoItem,
                                        RegistroMercadoria,
                                        RegistroTamanho,
                                        Quantidade,
                                        Preco,
                                        DataHoraItem,
                                        RegistroUsuario,
                                        Observacao,
                                        Acrescimo
                                    FROM ComandasItens
                                    WHERE DataHoraExclusao IS NULL
                                    AND RegistroComanda = {it.RegistroPedido}
                                    AND RegistroMercadoria = {it.Mercadoria.CodigoMercadoria}
                                    AND RegistroTamanho = '{MySqlConnector.MySqlHelper.EscapeString(it.Mercadoria.TamanhoPadrao.CodigoTamanho ?? string.Empty)}'
                                    AND Quantidade = {Formatacao.FormatarValorNF(it.Quantidade, 5)}
                                    AND Preco = {Formatacao.FormatarValorNF(it.Preco, 3)}
                                    AND DataHoraItem = {Connection.DataParaSQL(Connection.Adth(it.DataHoraItem))}
                                    AND RegistroUsuario = {it.Usuario.CodigoUsuario}
                                    AND Observacao  = '{MySqlConnector.MySqlHelper.EscapeString(it.Observacao ?? string.Empty)}'
                                    AND Acrescimo = {Formatacao.FormatarValorNF(it.Acrescimo, 3)}", Connection.TipoComando.ExecuteDataTable)).Rows.Cast<DataRow>()
                                .Select(dr =>
                                {
                                    // The size comes back as a string because RegistroTamanho is
                                    // compared as a quoted text value in the query above.
                                    var registroTamanho = dr.GetDataRowProperty<string>("RegistroTamanho");

                                    Pedido.Item novoItem = new Pedido.Item()
                                    {
                                        CodigoItem = dr.GetDataRowProperty<int>("CodigoItem"),
                                        Mercadoria = new Domain.Entities.Cadastros.Mercadoria()
                                        {
                                            CodigoMercadoria = dr.GetDataRowProperty<int>("RegistroMercadoria"),
                                            TamanhoPadrao = new Domain.Entities.Cadastros.Mercadoria.Tamanho()
                                            {
                                                CodigoTamanho = registroTamanho
                                            }
                                        },
                                        RegistroPedido = dr.GetDataRowProperty<int>("RegistroComanda"),
                                        Acrescimo = dr.GetDataRowProperty<decimal>("Acrescimo"),
                                        Preco = dr.GetDataRowProperty<decimal>("Preco"),
                                        Quantidade = dr.GetDataRowProperty<decimal>("Quantidade"),
                                        DataHoraItem = dr.GetDataRowProperty<DateTime>("DataHoraItem"),
                                        Usuario = new Domain.Entities.Cadastros.UsuarioMin()
                                        {
                                            CodigoUsuario = dr.GetDataRowProperty<int>("RegistroUsuario")
                                        },
                                        Observacao = dr.GetDataRowProperty<string>("Observacao")
                                    };

                                    // These three lookups run per candidate row, and only as Any
                                    // reaches it, because Select is lazy; the search stops at the
                                    // first full match.
                                    novoItem.Complementos = ListarComplementosPorItem(NomeTabelaComandas, novoItem);
                                    novoItem.Mercadorias = ListarMercadoriasPorItem(NomeTabelaComandas, novoItem);
                                    novoItem.Observacoes = ListarObservacoesPorItem(NomeTabelaComandas, novoItem);

                                    return novoItem;
                                });

            // A candidate matches when each of the three lists has the same count as the item's
            // and each of its entries is found in the item's list. Add-ons must also agree on
            // quantity, so the pairs A×1, B×2 match A×1, B×2 but not A×1, B×1.
            return itensEncontrados?.Any(itemEncontrado =>
            {
                return itemEncontrado.Complementos.Count() == it.Complementos.Count()
                && itemEncontrado.Complementos.All(c => it.Complementos.Any(x => (x.CodigoComplemento == c.CodigoComplemento) && x.Quantidade == c.Quantidade))
                && itemEncontrado.Observacoes.Count() == it.Observacoes.Count()
                && itemEncontrado.Observacoes.All(o => it.Observacoes.Any(x => x.CodigoObservacao == o.CodigoObservacao))
                && itemEncontrado.Mercadorias.Count() == it.Mercadorias.Count()
                && itemEncontrado.Mercadorias.All(m => it.Mercadorias.Any(x => x.CodigoMercadoria == m.CodigoMercadoria));
            }) ?? false;
        }

        /// <summary>
        /// Same check as IsItemInserido but against DeliverysItens, with RegistroDelivery as the
        /// order key and the delivery tables for the add-on, product and note lookups.
        /// </summary>
        public static bool IsDeliveryItemInserido(Pedido.Item it)
        {
            var itensEncontrados = ((DataTable)Connection.ExecutarComando($@"SELECT RegistroDelivery,
                                        CodigoItem,
                                        RegistroMercadoria,
                                        RegistroTamanho,
                                        Quantidade,
                                        Preco,
                                        DataHoraItem,
                                        RegistroUsuario,
                                        Observacao,
                                        Acrescimo
                                    FROM DeliverysItens
                                    WHERE DataHoraExclusao IS NULL
                                    AND RegistroDelivery = {it.RegistroPedido}
                                    AND RegistroMercadoria = {it.Mercadoria.CodigoMercadoria}
                                    AND RegistroTamanho = '{MySqlConnector.MySqlHelper.EscapeString(it.Mercadoria.TamanhoPadrao.CodigoTamanho ?? string.Empty)}'
                                    AND Quantidade = {Formatacao.FormatarValorNF(it.Quantidade, 5)}
                                    AND Preco = {Formatacao.FormatarValorNF(it.Preco, 3)}
                                    AND DataHoraItem = {Connection.DataParaSQL(Connection.Adth(it.DataHoraItem))}
                                    AND RegistroUsuario = {it.Usuario.CodigoUsuario}
                                    AND Observacao  = '{MySqlConnector.MySqlHelper.EscapeString(it.Observacao ?? string.Empty)}'
                                    AND Acrescimo = {Formatacao.FormatarValorNF(it.Acrescimo, 3)}", Connection.TipoComando.ExecuteDataTable)).Rows.Cast<DataRow>()
                                .Select(dr =>
                                {
                                    var registroTamanho = dr.GetDataRowProperty<string>("RegistroTamanho");

                                    Pedido.Item novoItem = new Pedido.Item()
                                    {
                                        CodigoItem = dr.GetDataRowProperty<int>("CodigoItem"),
                                        Mercadoria = new Domain.Entities.Cadastros.Mercadoria()
                                        {
                                            CodigoMercadoria = dr.GetDataRowProperty<int>("RegistroMercadoria"),
                                            TamanhoPadrao = new Domain.Entities.Cadastros.Mercadoria.Tamanho()
                                            {
                                                CodigoTamanho = registroTamanho
                                            }
                                        },
                                        RegistroPedido = dr.GetDataRowProperty<int>("RegistroDelivery"),
                                        Acrescimo = dr.GetDataRowProperty<decimal>("Acrescimo"),
                                        Preco = dr.GetDataRowProperty<decimal>("Preco"),
                                        Quantidade = dr.GetDataRowProperty<decimal>("Quantidade"),
                                        DataHoraItem = dr.GetDataRowProperty<DateTime>("DataHoraItem"),
                                        Usuario = new Domain.Entities.Cadastros.UsuarioMin()
                                        {
                                            CodigoUsuario = dr.GetDataRowProperty<int>("RegistroUsuario")
                                        },
                                        Observacao = dr.GetDataRowProperty<string>("Observacao")
                                    };

                                    novoItem.Complementos = ListarComplementosPorItem(NomeTabelaDeliverys, novoItem);
                                    novoItem.Mercadorias = ListarMercadoriasPorItem(NomeTabelaDeliverys, novoItem);
                                    novoItem.Observacoes = ListarObservacoesPorItem(NomeTabelaDeliverys, novoItem);

                                    return novoItem;
                                });

            return itensEncontrados?.Any(itemEncontrado =>
            {
                return itemEncontrado.Complementos.Count() == it.Complementos.Count()
                && itemEncontrado.Complementos.All(c => it.Complementos.Any(x => (x.CodigoComplemento == c.CodigoComplemento) && x.Quantidade == c.Quantidade))
                && itemEncontrado.Observacoes.Count() == it.Observacoes.Count()
                && itemEncontrado.Observacoes.All(o => it.Observacoes.Any(x => x.CodigoObservacao == o.CodigoObservacao))
                && itemEncontrado.Mercadorias.Count() == it.Mercadorias.Count()
                && itemEncontrado.Mercadorias.All(m => it.Mercadorias.Any(x => x.CodigoMercadoria == m.CodigoMercadoria));
            }) ?? false;
        }

        /// <summary>
        /// Appends a readable add-on and note summary to item.ComplementosObservacoes without
        /// clearing what is already there. Add-ons come first, then the listed notes, then the
        /// item's free-text Observacao. With add-ons Bacon×2 and Cheese×1, note "Sem cebola" and
        /// free text "Bem passado", an empty summary becomes "+ 2 Bacon; + Cheese; Sem cebola; Bem
        /// passado", with the quantity written as its ToString gives it.
        /// </summary>
        public static void RecuperarStringComplementosObservacoesPorItem(Pedido.Item item)
        {
            // Local copies are filled so the free-text note added below does not end up in
            // item.Observacoes.
            var complementos = new List<Domain.Entities.Cadastros.Complemento>();
            var observacoes = new List<Domain.Entities.Cadastros.Observacao>();

            complementos.AddRange(item.Complementos);
            observacoes.AddRange(item.Observacoes);

            observacoes.Add(new Domain.Entities.Cadastros.Observacao() { NomeObservacao = item.Observacao });

            foreach (var c in complementos)
            {
                if (!string.IsNullOrWhiteSpace(c.NomeComplemento))
                {
                    // The separator is added only when text is already present, so the summary
                    // never starts with "; ", and blank names are skipped entirely.
                    if (!string.IsNullOrWhiteSpace(item.ComplementosObservacoes))
                    {
                        item.ComplementosObservacoes += "; ";
                    }

                    item.ComplementosObservacoes += "+ ";

                    // A quantity of 1 or less is left out, so a single add-on shows only its name.
                    if (c.Quantidade > 1)
                    {
                        item.ComplementosObservacoes += $"{c.Quantidade} ";
                    }
                    item.ComplementosObservacoes += c.NomeComplemento;
                }
            }

            foreach (var o in observacoes)
            {
                if (!string.IsNullOrWhiteSpace(o.NomeObservacao))
                {
                    if (!string.IsNullOrWhiteSpace(item.ComplementosObservacoes))
                    {
                        item.ComplementosObservacoes += "; ";
                    }
                    item.ComplementosObservacoes += o.NomeObservacao;
                }
            }
        }

        public static void AtualizarTroco(int codigo, decimal valor)
        {
            try
            {
                // The amount is written with en-US formatting so the decimal separator is a dot on
                // any machine: 12.5 becomes 12.5, where pt-BR would write 12,5, which the SQL
                // would read as two values.
                Connection.ExecutarComando($"UPDATE Deliverys SET ValorTroco = {valor.ToString(CultureInfo.CreateSpecificCulture("en-US"))} WHERE CodigoDelivery = {codigo} ");
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, saveOnDisk: true);
            }
        }

        /// <summary>
        /// Writes both ValorTroco and Troco as two separate statements; if the second fails, the
        /// first stays written and the error is only logged.
        /// </summary>
        public static void AtualizarTroco(int codigo, decimal valor, decimal troco)
        {
            try
            {
                Connection.ExecutarComando($"UPDATE Deliverys SET ValorTroco = {valor.ToString(CultureInfo.CreateSpecificCulture("en-US"))} WHERE CodigoDelivery = {codigo} ");
                Connection.ExecutarComando($"UPDATE Deliverys SET Troco = {troco.ToString(CultureInfo.CreateSpecificCulture("en-US"))} WHERE CodigoDelivery = {codigo} ");
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, saveOnDisk: true);
            }
        }

        /// <summary>
        /// The codigoPedido argument is compared only with CodigoItem and no comanda key is used,
        /// so every ComandasItens row with that CodigoItem gets the new quantity. The method
        /// returns true once the command runs without throwing, even if no row changed, and false
        /// after a logged error.
        /// </summary>
        public static bool AtualizarQuantidadeItemPedido(int codigoPedido, decimal quantidade)
        {
            bool retorno = false;
            try
            {
                Connection.ExecutarComando($"UPDATE ComandasItens SET Quantidade = {quantidade.ToString(CultureInfo.CreateSpecificCulture("en-US"))} where CodigoItem = {codigoPedido}");
                retorno = true;
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }

            return retorno;
        }
    }
}
