/*
 * Stores order items for table tabs (comandas) and deliveries, and turns an incoming delivery into
 * stored records. For a delivery it upserts the customer and address, writes the delivery header,
 * then the items and their complements, observations and goods, and may trigger printing; for a
 * table number it adds the items to that tab instead. Item writers share one pattern: insert the
 * item row, take its code, then write the child rows keyed by order code and item code. Two read
 * helpers return cover-charge and discount totals, falling back to zero on errors.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository.Cadastros;
using MySqlConnector;
using System.Data;
using System.IO;
using System.Linq;
using static Advanced.Domain.Entities.Vendas.Pedido;
using System.Collections.Generic;
using System;

namespace Advanced.Repository.Vendas
{
    public partial class PedidosDAO
    {
        /// <summary>
        /// Combined with "Itens" this also names the comanda item table written by
        /// GravarComandaItem.
        /// </summary>
        public static string NomeTabelaComandas { get; } = "Comandas";

        public static string NomeTabelaDeliverys { get; } = "Deliverys";

        /// <summary>
        /// Column list plus FROM and joins with no leading SELECT, so callers prepend it. The INNER
        /// JOIN drops tabs whose RegistroUsuario matches no user; the second user join is LEFT and
        /// aliased because the conference-print user may be empty.
        /// </summary>
        private static string CamposComandas { get; } = $@"{NomeTabelaComandas}.*,
                {UsuariosDAO.NomeTabela}.NomeUsuario, UsuarioImpressaoConferencia.NomeUsuario NomeUsuarioImpressaoConferencia
                FROM {NomeTabelaComandas}
                INNER JOIN {UsuariosDAO.NomeTabela} ON {UsuariosDAO.NomeTabela}.CodigoUsuario = {NomeTabelaComandas}.RegistroUsuario
                LEFT JOIN {UsuariosDAO.NomeTabela} UsuarioImpressaoConferencia ON  UsuarioImpressaoConferencia.CodigoUsuario = {NomeTabelaComandas}.RegistroUsuarioImpressaoConferencia";

        /// <summary>
        /// Same kind of fragment for deliveries: customer and user are required (INNER JOIN), while
        /// payment form, operator and courier are optional, the courier being a second alias of
        /// Entidades.
        /// </summary>
        private static string CamposDeliverys { get; } = @" Deliverys.*, 
                                                                Usuarios.NomeUsuario, 
                                                                Entidades.NomeEntidade,
                                                                FormasPagamento.NomeFormaPagamento,
                                                                Operadoras.NomeOperadora,
                                                                Entregador.NomeEntidade NomeEntregador
                                                            FROM Deliverys
                                                            INNER JOIN Usuarios ON Deliverys.RegistroUsuario = Usuarios.CodigoUsuario
                                                            INNER JOIN Entidades ON Deliverys.RegistroEntidade = Entidades.CodigoEntidade
                                                            LEFT JOIN FormasPagamento ON FormasPagamento.CodigoFormaPagamento = Deliverys.RegistroFormaPagamento
                                                            LEFT JOIN Operadoras ON Operadoras.CodigoOperadora = Deliverys.RegistroOperadora
                                                            LEFT JOIN Entidades Entregador ON Entregador.CodigoEntidade = Deliverys.RegistroEntregador ";

        /// <summary>
        /// Comanda items take their code from the database auto-increment after the insert, unlike
        /// delivery items, which compute it first.
        /// </summary>
        public static void GravarComandaItem(Domain.Entities.Vendas.Pedido.Item itemComanda)
        {
            // Every nested object read here (ComandaTransferencia, UsuarioTransferencia,
            // Mercadoria.TamanhoPadrao, Usuario) must be non-null; an unset DataHoraItem
            // (DateTime.MinValue) is replaced by the current time.
            Dictionary<string, object> parametrosInsert = new Dictionary<string, object>
            {
                { "RegistroComanda", itemComanda.RegistroPedido },
                { "RegistroComandaTransferencia", itemComanda.ComandaTransferencia.CodigoPedido },
                { "RegistroUsuarioTransferencia", itemComanda.UsuarioTransferencia.CodigoUsuario },
                { "Online", itemComanda.Online },
                { "RegistroMercadoria", itemComanda.Mercadoria.CodigoMercadoria },
                { "RegistroTamanho", itemComanda.Mercadoria.TamanhoPadrao.CodigoTamanho },
                { "Quantidade", itemComanda.Quantidade },
                { "Preco", itemComanda.Preco },
                { "DataHoraItem", itemComanda.DataHoraItem.Equals(DateTime.MinValue) ? DateTime.Now : itemComanda.DataHoraItem },
                { "RegistroUsuario", itemComanda.Usuario.CodigoUsuario },
                { "Observacao", itemComanda.Observacao },
                { "DataHoraImpressao", itemComanda.DataHoraImpressao },
                { "Acrescimo", itemComanda.Acrescimo },
                { "NomeCliente", itemComanda.NomeCliente }
            };

            // A transfer tab code of 0 means no transfer, so the transfer timestamp is written
            // only for a real transfer.
            if (itemComanda.ComandaTransferencia.CodigoPedido != 0)
            {
                parametrosInsert.Add("DataHoraTransferencia", DateTime.Now);
            }

            // A failed insert throws with the serialized item, so the child rows below are never
            // written for a missing parent.
            if (!Connection.GravarRegistro(NomeTabelaComandas + "Itens", new Dictionary<string, object>(), parametrosInsert))
            {
                throw new InvalidDataException("Erro ao gravar comanda item: \n " + Auxiliar.Serializar(itemComanda));
            }

            // Read right after the insert so it refers to this item row; the child writers below
            // need this code as their parent key.
            itemComanda.CodigoItem = Connection.RecuperarAutoIncrement();
            // Comanda calls leave out the fourth argument that the delivery calls pass as true.
            GravarItensComplementos(itemComanda.Complementos, itemComanda.RegistroPedido, itemComanda.CodigoItem);
            GravarItensObservacoes(itemComanda.Observacoes, itemComanda.RegistroPedido, itemComanda.CodigoItem);
            GravarItensMercadorias(itemComanda.Mercadorias, itemComanda.RegistroPedido, itemComanda.CodigoItem);
        }

        public static void GravarDeliveryItem(Domain.Entities.Vendas.Pedido.Item itemDelivery)
        {
            // The code is computed before the insert, limited by the WHERE clause to rows of this
            // delivery, and then written explicitly in CodigoItem.
            itemDelivery.CodigoItem = Connection.RecuperarNovoCodigo("DeliverysItens", "CodigoItem", $"WHERE DeliverysItens.RegistroDelivery = {itemDelivery.RegistroPedido}");

            Dictionary<string, object> parametrosInsert = new Dictionary<string, object>
            {
                { "RegistroDelivery", itemDelivery.RegistroPedido },
                { "CodigoItem", itemDelivery.CodigoItem },
                { "RegistroMercadoria", itemDelivery.Mercadoria.CodigoMercadoria },
                { "RegistroTamanho", itemDelivery.Mercadoria.TamanhoPadrao.CodigoTamanho },
                { "Quantidade", itemDelivery.Quantidade },
                { "Preco", itemDelivery.Preco },
                { "DataHoraItem", itemDelivery.DataHoraItem.Equals(DateTime.MinValue) ? DateTime.Now : itemDelivery.DataHoraItem },
                { "RegistroUsuario", itemDelivery.Usuario.CodigoUsuario },
                { "Observacao", itemDelivery.Observacao},
                { "DataHoraImpressao", itemDelivery.DataHoraImpressao},
                { "Acrescimo", itemDelivery.Acrescimo},
                { "NomeCliente", itemDelivery.NomeCliente }
            };

            // Failure throws, as with comanda items, so no child rows are written without their
            // parent.
            if (!Connection.GravarRegistro(NomeTabelaDeliverys + "Itens", new Dictionary<string, object>(), parametrosInsert))
            {
                throw new InvalidDataException("Erro ao gravar delivery item: \n " + Auxiliar.Serializar(itemDelivery));
            }

            GravarItensComplementos(itemDelivery.Complementos, itemDelivery.RegistroPedido, itemDelivery.CodigoItem, true);
            GravarItensObservacoes(itemDelivery.Observacoes, itemDelivery.RegistroPedido, itemDelivery.CodigoItem, true);
            GravarItensMercadorias(itemDelivery.Mercadorias, itemDelivery.RegistroPedido, itemDelivery.CodigoItem, true);
        }

        /// <summary>
        /// Mesa 0 means a real delivery: customer, address, header and items are stored and
        /// printing may follow. Any other Mesa value is treated as a tab code, and the items go
        /// onto that tab instead. The same delivery object is returned, updated only on the
        /// delivery path.
        /// </summary>
        public static Pedido AceitarDeliveryVellaVik(Pedido delivery, List<Pedido.Item> itens, bool isChamouDoMobile)
        {

            if (delivery.Mesa == 0)
            {
                // Customers are matched by the external key RegistroClienteZTR; a CodigoEntidade
                // of 0 means no match.
                Entidade clienteDelivery = EntidadesDAO.RecuperarZTR(delivery.Entidade.RegistroClienteZTR);
                if (clienteDelivery.CodigoEntidade == 0)
                {
                    clienteDelivery = new Entidade()
                    {
                        TipoEntidade = Entidade.Tipo.Cliente,
                        NomeEntidade = delivery.Entidade.NomeEntidade,
                        Celular = delivery.Entidade.Celular,
                        RegistroClienteZTR = delivery.Entidade.RegistroClienteZTR,
                        Email = delivery.Entidade.Email,
                        CpfCnpj = delivery.CPFCNPJCliente
                    };

                    // The new customer's code comes from the auto-increment read right after
                    // saving.
                    EntidadesDAO.Gravar(clienteDelivery, false, true);
                    clienteDelivery.CodigoEntidade = Connection.RecuperarAutoIncrement();
                }
                else
                {
                    // For a known customer only the mobile number is refreshed before saving
                    // again.
                    clienteDelivery.Celular = delivery.Entidade.Celular;
                    EntidadesDAO.Gravar(clienteDelivery, false, true);
                }

                // Address handling is skipped when no street name was sent, leaving the customer's
                // main address as it was.
                if (!string.IsNullOrWhiteSpace(delivery.Endereco.NomeEndereco))
                {
                    var enderecoEntidade = EnderecosDAO.RecuperarZTR(delivery.Endereco.RegistroEnderecoZTR);
                    if (enderecoEntidade.CodigoEndereco == 0)
                    {
                        enderecoEntidade = delivery.Endereco;
                        enderecoEntidade.Entidade.CodigoEntidade = clienteDelivery.CodigoEntidade;
                        EnderecosDAO.Gravar(enderecoEntidade);
                        enderecoEntidade.CodigoEndereco = Connection.RecuperarAutoIncrement();
                    }
                    else
                    {
                        // On an existing address only street, neighborhood, number and complement
                        // are copied; the other stored fields keep their values.
                        enderecoEntidade.Entidade.CodigoEntidade = clienteDelivery.CodigoEntidade;
                        enderecoEntidade.NomeEndereco = delivery.Endereco.NomeEndereco;
                        enderecoEntidade.Bairro = delivery.Endereco.Bairro;
                        enderecoEntidade.Numero = delivery.Endereco.Numero;
                        enderecoEntidade.Complemento = delivery.Endereco.Complemento;
                        EnderecosDAO.Gravar(enderecoEntidade);
                    }

                    // The saved address is made the customer's main address.
                    clienteDelivery.Endereco = enderecoEntidade;
                    EntidadesDAO.DefinirEnderecoPrincipalEntidade(clienteDelivery);
                }

                delivery.Entidade = clienteDelivery;
                // When Troco is 0 and ValorTroco is positive, ValorTroco holds the cash tendered:
                // it moves to Troco and ValorTroco becomes the change. Example: tendered 100, item
                // subtotals 70, delivery fee 5 gives Troco 100 and ValorTroco 100 - (70 + 5) = 25.
                if (delivery.Troco == 0 && delivery.ValorTroco > 0)
                {
                    delivery.Troco = delivery.ValorTroco;
                    delivery.ValorTroco = delivery.Troco - (itens.Sum(i => i.Subtotal) + delivery.TaxaEntrega);
                }

                // Cleared before saving so a new header is written; the loop below relies on
                // Gravar having set CodigoPedido.
                delivery.CodigoPedido = 0;

                PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, delivery);

                foreach (Pedido.Item item in itens)
                {
                    item.RegistroPedido = delivery.CodigoPedido;
                    // Items already stored are skipped, so accepting the same delivery again does
                    // not duplicate them.
                    if (!IsDeliveryItemInserido(item))
                    {
                        PedidosDAO.GravarDeliveryItem(item);
                    }
                }

                // Printing happens when the call came from mobile or automatic conference printing
                // is configured.
                if (isChamouDoMobile || Domain.Entities.Parametros.Configuracao.ImprimirConferenciaDeliveryAutomaticamente)
                {
                    // Delivery veio do mobile ou está configurado para imprimir automaticamente
                    Impressao.RealizarImpressoesPedidos(2, delivery.CodigoPedido);

                    // A printer setting of 0 turns off the extra conference print.
                    if (!Domain.Entities.Parametros.Configuracao.ImpressoraDeliverysVellaVik.Equals(0))
                    {
                        // Only the second value of the tuple is used, as the delivery discount.
                        Tuple<decimal, decimal, decimal> valores = PromocoesDAO.ObterValoresItens(itens);
                        delivery.ValorDesconto = valores.Item2;

                        ParametrosImpressaoConferencia parametrosImpressaoConferencia = new()
                        {
                            Tipo = "DELIVERY",
                            CodigoPedido = delivery.CodigoPedido,
                            ValorDesconto = delivery.ValorDesconto,
                            NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario,
                            IsImpressaoServidor = isChamouDoMobile,
                            IsImpressaoVellaVik = true
                        };
                        // The out result of the print call is discarded.
                        Impressao.GerarImpressaoConferencia(parametrosImpressaoConferencia, out _);
                    }
                }
            }
            else
            {
                // On this path Mesa is used directly as the tab code.
                Pedido delivery2Comanda = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, delivery.Mesa);

                // A missing tab is created with code Mesa, the current user and the customer's
                // name.
                if (delivery2Comanda.CodigoPedido == 0)
                {
                    delivery2Comanda = new Pedido
                    {
                        CodigoPedido = delivery.Mesa,
                        DataHoraPedido = DateTime.Now,
                        Usuario = new UsuarioMin { CodigoUsuario = Domain.Entities.Parametros.Usuario.CodigoUsuario },
                        NomeCliente = delivery.Entidade.NomeEntidade
                    };

                    PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, delivery2Comanda);
                }

                // Every item is flagged Online, labeled with the customer's name and inserted;
                // unlike the delivery path, there is no check for items already stored.
                foreach (Pedido.Item item in itens)
                {
                    item.NomeCliente = delivery.Entidade.NomeEntidade;
                    item.RegistroPedido = delivery2Comanda.CodigoPedido;
                    item.Online = true;
                    PedidosDAO.GravarComandaItem(item);
                }
            }

            // On the tab path the customer and address are not stored, and the delivery comes back
            // as it was passed in.
            return delivery;
        }

        /// <summary>
        /// Reads ValorCouvertArtistico from the tab; returns 0 when the tab is not found or when an
        /// error is passed to Auxiliar.RecuperarErro.
        /// </summary>
        public static decimal ObterTotalCouvertArtistico(int codigoPedido)
        {
            decimal total = new();
            try
            {
                string sql = $"SELECT * FROM {NomeTabelaComandas} where CodigoComanda = {codigoPedido} LIMIT 1";
                DataTable dataTable = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);

                if (dataTable.Rows.Count > 0)
                {
                    // The column is read as a string and converted by Auxiliar.IsDecimal.
                    total = Auxiliar.IsDecimal(dataTable.Rows[0]["ValorCouvertArtistico"].ToString());
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return total;
        }

        /// <summary>
        /// Sums the item discounts of sales linked to the given cash history; rows with a
        /// DataHoraExclusao set at item, sale or movement level are left out. IFNULL yields 0 when
        /// nothing matches, and errors also return 0.
        /// </summary>
        public static decimal ObterTotalDescontos(int codigoHistorico)
        {
            decimal total = new();
            try
            {
                // Because the WHERE tests columns of m, only items whose sale has a movement in
                // that history are counted, despite the LEFT JOINs.
                string sql = $@"SELECT IFNULL(SUM(i.Desconto), 0) AS Descontos 
                                    FROM saidasitens AS i 
                                    LEFT JOIN saidas as s ON i.RegistroSaida = s.CodigoSaida
                                    LEFT JOIN caixasmovimentacoes AS m ON s.CodigoSaida = m.RegistroSaida
                                    WHERE m.RegistroCaixaHistorico = {codigoHistorico}
                                        AND i.DataHoraExclusao IS NULL 
	                                    AND s.DataHoraExclusao IS NULL 
	                                    AND m.DataHoraExclusao IS NULL;";
                DataTable dataTable = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);

                if (dataTable.Rows.Count > 0)
                {
                    total = Auxiliar.IsDecimal(dataTable.Rows[0]["Descontos"].ToString());
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return total;
        }

        /// <summary>
        /// Returns the note it receives without changing it.
        /// </summary>
        private static NotaFiscal GerarNfcePedido(NotaFiscal notaFiscal)
        {
            return notaFiscal;
        }
    }
}
