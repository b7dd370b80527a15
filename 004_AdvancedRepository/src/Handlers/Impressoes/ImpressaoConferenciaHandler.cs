/*
 * Builds and prints an order-checking receipt ("conferência") for delivery, comanda/table or
 * point-of-sale sales. The constructor runs in a fixed order: it loads the order and its items
 * according to the parameter type, derives the label from that order, then resolves the printer.
 * ImprimirConferencia turns that state into a ConferenciaDelivery or ConferenciaComanda model,
 * stores it in ImpressaoConfencia and passes the printer to the inherited Imprimir. The overrides
 * GerarImpressao and IsImpressaoInvalida read the stored model to pick a renderer or reject the
 * print.
 */
using ParametrosImpressaoConferencia = Advanced.Domain.Entities.ParametrosImpressaoConferencia;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Impressoes;
using Advanced.Domain.Entities.Impressoes.Conferencia;
using Advanced.Domain.Entities.Impressoes.Itens;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Advanced.Repository.Handlers.Impressoes
{
    public class ImpressaoConferenciaHandler : ImpressaoHandler
    {
        /// <summary>
        /// Request parameters; DefinirComanda may overwrite its Tipo, which DefinirLabel reads
        /// later.
        /// </summary>
        private readonly ParametrosImpressaoConferencia _param;
        /// <summary>
        /// True when Tipo contains "DELIVERY" in any letter case, whereas DefinirPedido compares
        /// Tipo exactly, so both checks decide which path runs.
        /// </summary>
        private readonly bool _isDelivery;
        private readonly bool _printDeleted;
        private readonly Impressora _impressora;
        /// <summary>
        /// Stays null when DefinirPedido takes neither the comanda nor the delivery branch, which
        /// DefinirLabel and ListarAbatimentos treat as a point-of-sale sale.
        /// </summary>
        private Pedido? _pedido;
        private string LabelConferencia { get; set; }
        /// <summary>
        /// Holds a ConferenciaDelivery or a ConferenciaComanda, assigned by ImprimirConferencia
        /// before printing; it is typed object so one property serves both models.
        /// </summary>
        public object ImpressaoConfencia { get; private set; }
        /// <summary>
        /// Starts empty so the grouping in ListarItens has a sequence even when no branch of
        /// DefinirPedido assigns one.
        /// </summary>
        private IEnumerable<Pedido.Item> _itens = Array.Empty<Pedido.Item>();

        public ImpressaoConferenciaHandler(ParametrosImpressaoConferencia param, bool printDeleted = false)
        {
            _param = param;
            _isDelivery = param.Tipo.Contains("DELIVERY", StringComparison.InvariantCultureIgnoreCase);
            _printDeleted = printDeleted;
            // Must run before DefinirLabel, which reads _pedido and a Tipo that DefinirComanda may
            // have changed to "MESA".
            DefinirPedido();
            DefinirLabel();
            // Resolved last because ObterImpressora needs _isDelivery and _param; the model
            // builders read _impressora.NomeImpressora.
            _impressora = ObterImpressora();
        }

        public void ImprimirConferencia()
        {
            // The model must be stored before Imprimir runs, since GerarImpressao and
            // IsImpressaoInvalida only read ImpressaoConfencia.
            ImpressaoConfencia = _isDelivery ? PrintConferenciaDelivery() : PrintConferenciaComanda();
            Imprimir(_impressora);
        }

        /// <summary>
        /// Picks a renderer from the stored model: delivery first, then comandas flagged IsPDV,
        /// otherwise the standard comanda layout. Each renderer is disposed by its using
        /// declaration right after it draws. The PDV renderer is the only one not given the
        /// printer.
        /// </summary>
        protected override void GerarImpressao(Graphics graphics, float pageWidth, Impressora impressora)
        {
            if (_isDelivery && ImpressaoConfencia is ConferenciaDelivery conferenciaDelivery)
            {
                using var conferencia = new PrinterService.Conferencia.ConferenciaDeliveryPadrao(conferenciaDelivery, pageWidth, impressora);
                conferencia.ImprimirConferencia(graphics);
            }
            else if (ImpressaoConfencia is ConferenciaComanda conferenciaComanda)
            {
                if (conferenciaComanda.IsPDV)
                {
                    using var conferencia = new PrinterService.Conferencia.ConferenciaPDVPadrao(conferenciaComanda, pageWidth);
                    conferencia.ImprimirConferencia(graphics);
                }
                else
                {
                    using var conferencia = new PrinterService.Conferencia.ConferenciaComandaPadrao(conferenciaComanda, pageWidth, impressora);
                    conferencia.ImprimirConferencia(graphics);
                }
            }
        }

        protected override bool IsImpressaoInvalida(Impressora impressora)
        {
            // Only models of type ImpressaoConferencia expose the three item lists checked here. A
            // print with no printer port, or with Itens, ItensBebidas and ItensProdutos all empty,
            // counts as invalid.
            if (ImpressaoConfencia is ImpressaoConferencia impressaoConferencia)
            {
                bool todosItensVazios = !impressaoConferencia.Itens.Any()
                    && !impressaoConferencia.ItensBebidas.Any()
                    && !impressaoConferencia.ItensProdutos.Any();

                return string.IsNullOrWhiteSpace(impressora.PortaImpressora) || ImpressaoConfencia is null || todosItensVazios;
            }

            return string.IsNullOrWhiteSpace(impressora.PortaImpressora) || ImpressaoConfencia is null;
        }

        protected override void IncluirDetalheImpressaoPedido()
        {

        }

        #region Métodos Auxiliares

        /// <summary>
        /// Builds the comanda/table or PDV model from the loaded items, pending abatements,
        /// parameter payments, couvert and service percentage. It then optionally merges items and
        /// computes subtotal, service fee and total, in that order.
        /// </summary>
        private ConferenciaComanda PrintConferenciaComanda()
        {
            ConferenciaComanda conferencia = new()
            {
                Label = LabelConferencia,
                NomeUsuario = _param.NomeUsuario,
                Itens = ListarItens(),
                NomeImpressora = "Impressora: " + _impressora.NomeImpressora,
                AgruparProduto = Configuracao.isImpressaoAgrupada,
                IsPDV = _param.Tipo.Equals("pdv", StringComparison.InvariantCultureIgnoreCase),
                IsTaxaOpcional = Configuracao.isTaxaServicoOpcional,
                Abatimentos = ListarAbatimentos(),
                Pagamentos = ListarPagamentos(),
                CouvertArtistico = _param.ValorCouvertArtistico,
                PercentualServico = _param.TaxaGarcom
            };

            // PDV sales have no order, so the customer name is only copied when one was loaded.
            if (_pedido is not null)
                conferencia.NomeCliente = _pedido.NomeCliente;

            // When Saida is null the lifted comparison is false, so the current time is used; a
            // recorded exit time later than DateTime.MinValue is printed instead.
            if (_param.Saida?.DataHoraSaida > DateTime.MinValue)
            {
                conferencia.DataHoraImpressao = _param.Saida.DataHoraSaida;
            }
            else
            {
                conferencia.DataHoraImpressao = DateTime.Now;
            }

            // Without surcharge descriptions, items differing only in complements or notes are
            // merged on description plus size. For example, two "X" lines of size 2 with
            // quantities 1 and 3 become one line with quantity 4, whose complements and notes are
            // the concatenation of both lines.
            if (!Configuracao.isImprimirDescricaoAcrescimoConferencia)
            {
                var itensAgrupados = conferencia.Itens
                    .GroupBy(g => new { g.Descricao, g.TamanhoItem })
                    .Select(i =>
                    {
                        // Every member of the group shares its key, so this returns the group's
                        // first item; its unit price and drink flag stand for the whole merged
                        // line.
                        var itemBase = i.First(x => x.Descricao == i.Key.Descricao && x.TamanhoItem == i.Key.TamanhoItem);

                        var novoItem = new ImpressaoItem
                        {
                            Descricao = itemBase.Descricao,
                            TamanhoItem = itemBase.TamanhoItem,
                            PrecoUnitario = itemBase.PrecoUnitario,
                            Quantidade = i.Sum(x => x.Quantidade),
                            TiposComplementos = i.SelectMany(x => x.TiposComplementos ?? Enumerable.Empty<ItemTipoComplemento>()),
                            Observacoes = i.SelectMany(x => x.Observacoes ?? Enumerable.Empty<ItemObservacao>()),
                            IsBebida = itemBase.IsBebida
                        };

                        // Surcharge, subtotal and total are recomputed for the merged line, in
                        // this order, because its quantity and complement lists differ from those
                        // of any single source item.
                        novoItem.DefinirAcrescimo();
                        novoItem.DefinirSubtotal();
                        novoItem.DefinirTotal();

                        return novoItem;
                    });

                conferencia.Itens = itensAgrupados;
            }

            if (conferencia.AgruparProduto)
                conferencia.DefinirAgrupamento();

            // The comanda path adds the service-fee step between subtotal and total; the delivery
            // path has none.
            conferencia.CalcularSubtotal();
            conferencia.CalcularTaxaGarcom();
            conferencia.CalcularTotal();

            return conferencia;
        }

        /// <summary>
        /// Builds the delivery model from the loaded order, its address, delivery fee and parameter
        /// discount. This assumes DefinirDelivery set _pedido, since the customer line dereferences
        /// it directly. The merge and total steps follow the comanda path, without service fee.
        /// </summary>
        private ConferenciaDelivery PrintConferenciaDelivery()
        {
            ConferenciaDelivery conferencia = new()
            {
                Label = LabelConferencia,
                NomeUsuario = _param.NomeUsuario,
                NomeCliente = $"{_pedido.Entidade.NomeEntidade} [{_pedido.Entidade.CodigoEntidade}]",
                Bairro = _pedido.Endereco?.Bairro,
                Complemento = _pedido.Endereco?.Complemento,
                Celular = _pedido.Entidade?.Celular,
                DataHoraEntrega = _pedido.DataHoraEntrega,
                TaxaEntrega = _pedido.TaxaEntrega,
                Desconto = _param.ValorDesconto,
                Itens = ListarItens(),
                NomeImpressora = "Impressora: " + _impressora.NomeImpressora,
                AgruparProduto = Configuracao.isImpressaoAgrupada,
                IsRetiradaEstabelecimento = _pedido.isRetiradaEstabelecimento
            };

            // The street line is only set when a street name exists; a null number prints as
            // "S/N", so "Rua A " with no number becomes "Rua A, S/N".
            if (!string.IsNullOrEmpty(_pedido.Endereco?.NomeEndereco))
                conferencia.Logradouro = _pedido.Endereco.NomeEndereco.Trim() + ", " + (_pedido.Endereco?.Numero ?? "S/N");

            if (_param.Saida?.DataHoraSaida > DateTime.MinValue)
            {
                conferencia.DataHoraImpressao = _param.Saida.DataHoraSaida;
            }
            else
            {
                conferencia.DataHoraImpressao = DateTime.Now;
            }

            if (!Configuracao.isImprimirDescricaoAcrescimoConferencia)
            {
                var itensAgrupados = conferencia.Itens
                    .GroupBy(g => new { g.Descricao, g.TamanhoItem })
                    .Select(i =>
                    {
                        var itemBase = i.First(x => x.Descricao == i.Key.Descricao && x.TamanhoItem == i.Key.TamanhoItem);

                        var novoItem = new ImpressaoItem
                        {
                            Descricao = itemBase.Descricao,
                            TamanhoItem = itemBase.TamanhoItem,
                            PrecoUnitario = itemBase.PrecoUnitario,
                            Quantidade = i.Sum(x => x.Quantidade),
                            TiposComplementos = i.SelectMany(x => x.TiposComplementos ?? Enumerable.Empty<ItemTipoComplemento>()),
                            Observacoes = i.SelectMany(x => x.Observacoes ?? Enumerable.Empty<ItemObservacao>()),
                            IsBebida = itemBase.IsBebida
                        };

                        novoItem.DefinirAcrescimo();
                        novoItem.DefinirSubtotal();
                        novoItem.DefinirTotal();

                        return novoItem;
                    });

                conferencia.Itens = itensAgrupados;
            }

            if (conferencia.AgruparProduto)
                conferencia.DefinirAgrupamento();

            conferencia.CalcularSubtotal();
            conferencia.CalcularTotal();

            return conferencia;
        }

        /// <summary>
        /// With no order the label is "VENDA PDV". A pickup order, when delivery abatements are
        /// enabled, prints "RETIRADA" plus its code. A VellaVik delivery prints its
        /// RegistroPedidoZTR. Anything else prints the upper-cased type and code, e.g. Tipo "mesa"
        /// with order 42 gives "MESA 42".
        /// </summary>
        private void DefinirLabel()
        {
            if (_pedido is null)
                LabelConferencia = "VENDA PDV";
            else if (_pedido.isRetiradaEstabelecimento && Configuracao.isUtilizarAbatimentoDelivery)
                LabelConferencia = $"RETIRADA {_pedido.CodigoPedido}";
            else
                LabelConferencia = _isDelivery && _pedido.IsVellaVik ? $"PEDIDO VELLAVIK {_pedido.RegistroPedidoZTR}" : $"{_param.Tipo.ToUpper()} {_pedido.CodigoPedido}";
        }

        private void DefinirPedido()
        {
            // Case-sensitive match. Any other type, such as a PDV sale, keeps the items passed in
            // ListaItens and leaves _pedido null.
            if (_param.Tipo == "COMANDA" || _param.Tipo == "MESA")
                DefinirComanda();
            else if (_param.Tipo == "DELIVERY")
                DefinirDelivery();
            else
                _itens = _param.ListaItens;
        }

        /// <summary>
        /// A zero CodigoSaida means the order is read from the database; otherwise an order is
        /// assembled from the Saida data, and the entity's main address is looked up.
        /// </summary>
        private void DefinirDelivery()
        {
            if (_param.Saida.CodigoSaida == 0)
            {
                // When delivery abatements are on and this is an exit print, the order is looked
                // up by exit using CodigoPedido, and all of its items are listed. Otherwise the
                // deliveries table is read, filtered by the requested _param.Itens.
                if (Configuracao.isUtilizarAbatimentoDelivery && _param.IsImpressaoSaida)
                {
                    _pedido = PedidosDAO.RecuperarPorSaida(_param.CodigoPedido);
                    _itens = PedidosDAO.ListarItensConferencia(_pedido.CodigoPedido);
                }
                else
                {
                    _pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaDeliverys, _param.CodigoPedido);
                    _itens = PedidosDAO.ListarItensConferencia(PedidosDAO.NomeTabelaDeliverys, _pedido.CodigoPedido, _param.Itens);
                }
            }
            else
            {
                _pedido = new Pedido()
                {
                    CodigoPedido = _param.CodigoPedido,
                    NomeCliente = _param.Saida.Entidade.NomeEntidade,
                    Entidade = new Entidade() { CodigoEntidade = _param.Saida.Entidade.CodigoEntidade, NomeEntidade = _param.Saida.Entidade.NomeEntidade },
                    Endereco = EnderecosDAO.RecuperarPrincipalPorEntidade(_param.Saida.Entidade.CodigoEntidade),
                    TaxaEntrega = _param.Saida.TaxaEntrega,
                    IsVellaVik = _param.Saida.isAlimentare,
                    RegistroPedidoZTR = _param.Saida.RegistroPedidoZTR
                };

                _itens = _param.ListaItens;
            }
        }

        /// <summary>
        /// Loads a comanda or table. With isUtilizarNomeMesa the type is forced to "MESA", which
        /// the label then shows.
        /// </summary>
        private void DefinirComanda()
        {
            if (Configuracao.isUtilizarNomeMesa)
                _param.Tipo = "MESA";

            if (_param.Saida.CodigoSaida == 0) //Impressão conferência
            {
                _pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, _param.CodigoPedido);
                // Loaded before the filter below, which drops couvert items because the couvert
                // travels separately in ValorCouvertArtistico.
                _pedido.TaxaGarcom = _param.TaxaGarcom; // Em caso da conferencia ser aberta, é inserido um valor novo de taxa do garcom
                _itens = PedidosDAO.ListarItensConferencia(PedidosDAO.NomeTabelaComandas, _pedido.CodigoPedido, _param.Itens).Where(x => !x.IsItemCouvert());

                // If filtering left nothing, the requested code is written back so the label still
                // shows the code the user asked for.
                if (!_itens.Any())
                    _pedido.CodigoPedido = _param.CodigoPedido;
            }
            else //Impressão saída
            {
                // For an exit print the order is rebuilt from the Saida values, and the items come
                // from the parameters instead of the database.
                _pedido = new Pedido()
                {
                    CodigoPedido = _param.CodigoPedido,
                    NomeCliente = _param.Saida.Entidade.NomeEntidade,
                    ValorTaxaGarcom = _param.Saida.ValorTaxaGarcom,
                    IsVellaVik = _param.Saida.isAlimentare,
                    RegistroPedidoZTR = _param.Saida.RegistroPedidoZTR
                };

                _itens = _param.ListaItens;

                // Server-side prints take the service fee from configuration rather than from the
                // request.
                if (_param.IsImpressaoServidor)
                    _pedido.TaxaGarcom = Configuracao.TaxaGarcom;
            }
        }

        /// <summary>
        /// Merges identical lines and sorts them by grouping name. With semAcrescimo the complement
        /// string and observation text are ignored, so lines differing only there merge. Otherwise
        /// both are part of the key. In either case quantities and surcharges are summed and
        /// observation lists concatenated. ListarItens calls it with false.
        /// </summary>
        private IEnumerable<Pedido.Item> AgruparItens(IEnumerable<Pedido.Item> itens, bool semAcrescimo = false)
        {
            if (semAcrescimo)
            {
                var agrupamento = itens.GroupBy(row => new
                {
                    row.NomeMercadoriaAgrupamento,
                    row.Preco,
                    row.IsBebida,
                    row.RegistroCategoria,
                })
                 .Select(g => new Pedido.Item
                 {
                     NomeMercadoriaAgrupamento = g.Key.NomeMercadoriaAgrupamento,
                     Preco = g.Key.Preco,
                     Quantidade = g.Sum(x => x.Quantidade),
                     Acrescimo = g.Sum(x => x.Acrescimo),
                     Observacoes = g.SelectMany(x => x.Observacoes).ToList(),
                     IsBebida = g.Key.IsBebida,
                     RegistroCategoria = g.Key.RegistroCategoria
                 }).OrderBy(x => x.NomeMercadoriaAgrupamento);

                return agrupamento;
            }
            else
            {
                var agrupamento = itens.GroupBy(row => new
                {
                    row.NomeMercadoriaAgrupamento,
                    row.Preco,
                    row.StrComplementos,
                    row.Observacao,
                    row.IsBebida,
                    row.RegistroCategoria,
                })
            .Select(g => new Pedido.Item
            {
                NomeMercadoriaAgrupamento = g.Key.NomeMercadoriaAgrupamento,
                StrComplementos = g.Key.StrComplementos,
                Preco = g.Key.Preco,
                Quantidade = g.Sum(x => x.Quantidade),
                Acrescimo = g.Sum(x => x.Acrescimo),
                Observacoes = g.SelectMany(x => x.Observacoes).ToList(),
                IsBebida = g.Key.IsBebida,
                RegistroCategoria = g.Key.RegistroCategoria,
                Observacao = g.Key.Observacao
            })
            .OrderBy(x => x.NomeMercadoriaAgrupamento);

                return agrupamento;
            }
        }

        /// <summary>
        /// Converts the merged order lines into printable items, expanding serialized complements
        /// and notes, and computes surcharge, subtotal and total for each line.
        /// </summary>
        private IEnumerable<ImpressaoItem> ListarItens()
            => AgruparItens(_itens, false).Select(i =>
            {
                var item = new ImpressaoItem()
                {
                    Descricao = i.NomeMercadoriaAgrupamento,
                    TamanhoItem = i.Mercadoria.TamanhoPadrao.CodigoTamanho,
                    PrecoUnitario = i.Preco,
                    Quantidade = i.Quantidade,
                    TiposComplementos = ListarTiposComplementos(i),
                    Observacoes = ListarObservacoes(i),
                    IsBebida = i.IsBebida
                };

                // The free-text observation only reaches the print when surcharge descriptions are
                // enabled, the same setting that skips the later merge in the model builders.
                item.InformacaoAdicional = Configuracao.isImprimirDescricaoAcrescimoConferencia
                    ? i?.Observacao
                    : null;

                item.DefinirAcrescimo();
                item.DefinirSubtotal();
                item.DefinirTotal();

                return item;
            });

        /// <summary>
        /// A positive code is fetched directly. Otherwise VellaVik delivery prints use the VellaVik
        /// delivery printer and every other print uses the conference printer. When the chosen
        /// configured code is zero an InvalidOperationException stops construction.
        /// </summary>
        private Impressora ObterImpressora(int codigo = 0)
        {
            if (codigo > 0)
                return ImpressorasDAO.Recuperar(codigo);

            if (_isDelivery && _param.IsImpressaoVellaVik)
            {
                codigo = Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora;
                if (codigo == 0)
                    throw new InvalidOperationException("A impressora de deliverys VellaVik não foi configurada.");
            }
            else
            {
                if (Configuracao.ImpressoraConferencia.CodigoImpressora == 0)
                    throw new InvalidOperationException("A impressora de conferência não foi configurada.");

                codigo = Configuracao.ImpressoraConferencia.CodigoImpressora;
                if (codigo == 0)
                    throw new InvalidOperationException("A impressora de conferência não foi configurada.");
            }

            return ImpressorasDAO.Recuperar(codigo);
        }

        /// <summary>
        /// Payments come only from the request; a null or empty list yields an empty sequence.
        /// </summary>
        private IEnumerable<ImpressaoPagamento> ListarPagamentos()
        {
            if (_param.Pagamentos?.Count > 0)
            {
                return _param.Pagamentos.Select(p => new ImpressaoPagamento()
                {
                    FormaPagamento = p.NomeFormaPagamentoAntigo,
                    Valor = p.Valor
                });
            }

            return Enumerable.Empty<ImpressaoPagamento>();
        }

        /// <summary>
        /// Lists the order's abatements that are not yet concluded, with payer, payment method,
        /// amount and time. A PDV sale with no order gets an empty array.
        /// </summary>
        private IEnumerable<ImpressaoAbatimento> ListarAbatimentos()
        {
            if (_pedido is null)
                return Array.Empty<ImpressaoAbatimento>();

            var abatimentos = AbatimentosDAO.ListaAbatimentos(_pedido.CodigoPedido)
                .Where(x => !x.isConcluido)
                .Select(a => new ImpressaoAbatimento()
                {
                    FormaPagamento = a.FormaPagamento.NomeFormaPagamento,
                    NomePagador = a.NomeCliente,
                    Valor = a.ValorAbatido,
                    DataHoraAbatimento = a.DataHoraAbatimento,
                });

            return abatimentos ?? Enumerable.Empty<ImpressaoAbatimento>();
        }

        /// <summary>
        /// Deserializes the item's complement string and groups the complements by their type's
        /// code, name, maximum count and post-maximum surcharge. Each distinct type becomes one
        /// entry holding its complements' names, prices and quantities. For example, two sauces and
        /// one bread produce two entries. A null deserialization result yields an empty list.
        /// </summary>
        private static List<ItemTipoComplemento> ListarTiposComplementos(Pedido.Item item)
        {
            var complementos = item.StrComplementos.Deserializar<IEnumerable<Complemento>>();
            var tipos = complementos?
                .Select(c => c.TipoComplemento)
                .GroupBy(t => new
                {
                    t.CodigoTipoComplemento,
                    t.NomeTipoComplemento,
                    t.QuantidadeMaximaComplementos,
                    t.AcrescimoAposQuantidadeMaximaComplementos
                })
                .Select(tipo => new TipoComplemento
                {
                    CodigoTipoComplemento = tipo.Key.CodigoTipoComplemento,
                    NomeTipoComplemento = tipo.Key.NomeTipoComplemento,
                    QuantidadeMaximaComplementos = tipo.Key.QuantidadeMaximaComplementos,
                    AcrescimoAposQuantidadeMaximaComplementos = tipo.Key.AcrescimoAposQuantidadeMaximaComplementos
                }) ?? Enumerable.Empty<TipoComplemento>();

            var lista = new List<ItemTipoComplemento>();

            foreach (var tipo in tipos)
            {
                var tipoComplemento = new ItemTipoComplemento()
                {
                    NomeTipoComplemento = tipo.NomeTipoComplemento,
                    Complementos = complementos
                    .Where(t => t.TipoComplemento.CodigoTipoComplemento == tipo.CodigoTipoComplemento)
                    .Select(c => new ItemComplemento()
                    {
                        NomeComplemento = c.NomeComplemento,
                        PrecoUnitario = c.ValorComplemento,
                        Quantidade = c.Quantidade
                    })
                };

                lista.Add(tipoComplemento);
            }

            return lista;
        }

        /// <summary>
        /// Copies each observation's name into a printable note, one note per observation on the
        /// merged line.
        /// </summary>
        private static IEnumerable<ItemObservacao> ListarObservacoes(Pedido.Item item)
        {
            return item.Observacoes.Select(o => new ItemObservacao() { Observacao = o.NomeObservacao });
        }

        #endregion
    }
}
