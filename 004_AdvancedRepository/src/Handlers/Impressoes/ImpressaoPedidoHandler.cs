/*
 * Prints order tickets for a whole sales order or for a single order item. Items are loaded from
 * either the delivery table or the comanda table, grouped by the printer each item is assigned to,
 * and sent in three passes. Plain printers get one ticket holding their items. Printers that group
 * by category get one ticket per category. Printers that print by quantity get one ticket per
 * unit. Each pass stores its ticket in the static impressaoPedido before calling the base
 * Imprimir, and the overrides read that value back, so a ticket must be prepared before every
 * Imprimir call.
 */
using System.Drawing;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Impressoes;
using Advanced.Domain.Entities.Impressoes.Itens;
using static Advanced.Domain.Entities.Parametros;
using Parametros = Advanced.Domain.Entities.Parametros;
using Advanced.Repository.Cadastros;
using Advanced.Repository.PrinterService.Pedido;

namespace Advanced.Repository.Handlers.Impressoes
{
    public class ImpressaoPedidoHandler : ImpressaoHandler
    {
        private readonly int _codigoPedido = default;
        private readonly int _codigoItem = default;
        private readonly bool _isDelivery = default;
        private readonly bool _isExclusao = default;
        /// <summary>
        /// Static, so it is shared by every instance of the handler. It is set by the constructor
        /// when an order code is given, or by ImprimirPedido on the single-item path.
        /// PrepararPedidoImpressao dereferences it with !, so it must be loaded before any ticket
        /// is prepared.
        /// </summary>
        private static Domain.Entities.Vendas.Pedido? _pedido = default;
        /// <summary>
        /// Holds the rows loaded by ListarItensPorCodigoPedido or ListarItensPorId. All three
        /// printing passes filter this same set.
        /// </summary>
        private IEnumerable<Domain.Entities.Vendas.Pedido.Item> _itens
            = [];

        /// <summary>
        /// The ticket currently being printed. It is overwritten before each Imprimir call and read
        /// by GerarImpressao, IsImpressaoInvalida and IncluirDetalheImpressaoPedido.
        /// </summary>
        private static ImpressaoPedido? impressaoPedido { get; set; }

        public ImpressaoPedidoHandler(int codigoPedido, int codigoItem, int tipo, bool isExclusao = false) : base()
        {
            // A tipo of 2 selects the delivery table. Any other value selects the comanda table,
            // and this choice is repeated in every DAO call below.
            _isDelivery = tipo == 2;
            _isExclusao = isExclusao;
            _codigoPedido = codigoPedido;
            _codigoItem = codigoItem;

            // With a code of 0 (single-item printing), the order is only known after the item is
            // loaded, so it is fetched in ImprimirPedido instead.
            if (codigoPedido > 0)
            {
                _pedido = Repository
                    .Vendas.PedidosDAO.Recuperar
                    (
                        _isDelivery
                        ? Repository.Vendas.PedidosDAO.NomeTabelaDeliverys
                        : Repository.Vendas.PedidosDAO.NomeTabelaComandas,
                        codigoPedido
                    );
            }
        }

        public void ImprimirPedido()
        {
            // At least one of the two codes is needed; with both zero nothing is loaded or
            // printed.
            if (_codigoPedido == 0 && _codigoItem == 0)
            {
                return;
            }

            // Se o código do pedido for maior que 0 imprimir o pedido por aqui
            if (_codigoPedido > 0)
            {
                ListarItensPorCodigoPedido(_codigoPedido);
            }
            else
            {
                // The order is looked up from the first loaded item's RegistroPedido. First throws
                // InvalidOperationException if the item query returns no rows.
                ListarItensPorId(_codigoItem);
                _pedido = Repository
                    .Vendas.PedidosDAO.Recuperar
                    (
                        _isDelivery
                        ? Repository.Vendas.PedidosDAO.NomeTabelaDeliverys
                        : Repository.Vendas.PedidosDAO.NomeTabelaComandas,
                        _itens.First().RegistroPedido
                    );
            }

            // Buscar pelas configurações de todas as impressoras.
            var impressoras = _itens.GroupBy(obj => obj.Impressora.CodigoImpressora)
                .Select(grp => ObterImpressora(grp.Key));

            // The impressoras query is deferred, so each of these three passes enumerates it again
            // and calls ObterImpressora and the DAO again for every group.
            AdicionarPedido(impressoras);

            AdicionarPedidosPorCategoria(impressoras);

            AdicionarPedidosPorQuantidade(impressoras);
        }

        protected override void GerarImpressao(Graphics graphics, float pageWidth, Domain.Entities.Cadastros.Impressora impressora)
        {
            // Renders the ticket stored by the most recent pass, so it relies on impressaoPedido
            // having been set just before Imprimir.
            PedidoPadrao pedido = new (impressaoPedido!, pageWidth, _isDelivery, impressora);
            pedido.ImprimirPedido(graphics);
        }

        protected override bool IsImpressaoInvalida(Domain.Entities.Cadastros.Impressora impressora)
        {
            // A ticket is rejected when the printer has no port, no ticket was prepared, or the
            // ticket has no items. The last case covers printers whose items are all handled by
            // the category or quantity passes.
            return string.IsNullOrWhiteSpace(impressora.PortaImpressora) || impressaoPedido == null || !impressaoPedido.Itens.Any();
        }

        protected override void IncluirDetalheImpressaoPedido()
        {
            var nomeReferenciaTabela = _isDelivery ? Repository.Vendas.PedidosDAO.NomeTabelaDeliverys : Repository.Vendas.PedidosDAO.NomeTabelaComandas;

            // Marks each printed item as printed in the same table the items came from, passing
            // along the exclusion flag recorded on the ticket.
            foreach (var item in impressaoPedido!.Itens)
            {
                Repository.Vendas.PedidosDAO.ConfirmarImpressaoItem(
                    nomeReferenciaTabela,
                    item,
                    impressaoPedido.IsExclusao);
            }
        }

        private Domain.Entities.Cadastros.Impressora ObterImpressora(int codigo = 0)
        {
            int idImpressao = codigo;
            // A positive code is the printer stored on the item. A code of 0 falls back to a
            // configured printer: the delivery printer for deliveries, or the conferência printer
            // otherwise. An unset fallback throws.
            if (idImpressao > 0)
            {
                return ImpressorasDAO.Recuperar(idImpressao);
            }

            if (_isDelivery)
            {
                idImpressao = Parametros.Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora;

                if (idImpressao == 0)
                    throw new InvalidOperationException("A impressora de deliverys VellaVik não foi configurada.");

                return ImpressorasDAO.Recuperar(idImpressao);
            }

            if (Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora == 0)
            {
                throw new InvalidOperationException("A impressora de conferência não foi configurada.");
            }

            idImpressao = Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora;

            if (idImpressao == 0)
                throw new InvalidOperationException("A impressora de conferência não foi configurada.");

            return ImpressorasDAO.Recuperar(idImpressao);
        }

        private void ListarItensPorCodigoPedido(int pedido)
        {
            var nomeBaseDados = _isDelivery ? Repository.Vendas.PedidosDAO.NomeTabelaDeliverys : Repository.Vendas.PedidosDAO.NomeTabelaComandas;
            // A pedido code with item code 0 asks for every printable item of the order.
            _itens = Repository
                .Vendas.PedidosDAO.ListarItensImpressao(nomeBaseDados, pedido, 0, _isExclusao);
        }

        private void AdicionarPedido(IEnumerable<Domain.Entities.Cadastros.Impressora> impressoras)
        {
            foreach (var imp in impressoras)
            {
                // Excludes items from printers flagged for category grouping or per-quantity
                // printing. Such a printer therefore gets a ticket with no items here, which
                // IsImpressaoInvalida rejects.
                var itens = _itens.Where(i => i.Impressora.CodigoImpressora == imp.CodigoImpressora && !imp.isAgruparCategorias && !imp.ImprimirPedidoPorQuantidade);
                impressaoPedido = PrepararPedidoImpressao(itens);
                impressaoPedido.NomeImpressora = $"Impressora: {imp.NomeImpressora}";
                Imprimir(imp);
            }
        }

        private void AdicionarPedidosPorCategoria(IEnumerable<Domain.Entities.Cadastros.Impressora> impressoras)
        {
            // Keys printers by code. If two grouping printers share a code, ToDictionary throws.
            var impressorasAgrupadas = impressoras
                .Where(i => i.isAgruparCategorias)
                .ToDictionary(i => i.CodigoImpressora);

            // Groups by printer and category together, so a printer with items in two categories
            // receives two separate tickets.
            var itensAgrupados = _itens
                .Where(it => impressorasAgrupadas.ContainsKey(it.Impressora.CodigoImpressora))
                .GroupBy(it => new { it.Impressora.CodigoImpressora, it.RegistroCategoria });

            foreach (var grupo in itensAgrupados)
            {
                if (impressorasAgrupadas.TryGetValue(grupo.Key.CodigoImpressora, out var imp))
                {
                    impressaoPedido = PrepararPedidoImpressao(grupo);
                    impressaoPedido.NomeImpressora = $"Impressora: {imp.NomeImpressora}";
                    Imprimir(imp);
                }
            }
        }

        private void AdicionarPedidosPorQuantidade(IEnumerable<Domain.Entities.Cadastros.Impressora> impressoras)
        {
            var impressorasPorQuantidade = impressoras
                .Where(imp => imp.ImprimirPedidoPorQuantidade)
                .ToDictionary(imp => imp.CodigoImpressora);

            // Expands each item into single units before sending. Every unit becomes its own
            // ticket below.
            var itensGerados = GerarItensPorQuantidade(impressorasPorQuantidade.Keys);

            foreach (var novoItem in itensGerados)
            {
                if (impressorasPorQuantidade.TryGetValue(novoItem.Impressora.CodigoImpressora, out var imp))
                {
                    // The collection expression wraps the single unit in a one-item sequence, so
                    // the ticket's Subtotal is just that unit's price plus its acréscimo.
                    impressaoPedido = PrepararPedidoImpressao([novoItem]);
                    impressaoPedido.NomeImpressora = $"Impressora: {imp.NomeImpressora}";
                    Imprimir(imp);
                }
            }
        }

        private void ListarItensPorId(int item)
        {
            var nomeBaseDados = _isDelivery ? Repository.Vendas.PedidosDAO.NomeTabelaDeliverys : Repository.Vendas.PedidosDAO.NomeTabelaComandas;
            // An item code with pedido code 0 loads just that one item.
            _itens = Repository.Vendas.PedidosDAO.ListarItensImpressao(nomeBaseDados, 0, item, _isExclusao);
        }

        private ImpressaoPedido PrepararPedidoImpressao(IEnumerable<Domain.Entities.Vendas.Pedido.Item> itens)
        {
            // The label starts as MESA or COMANDA depending on configuration. Delivery overrides
            // it to DELIVERY, and with abatimento enabled a pickup order becomes RETIRADA, e.g.
            // "RETIRADA 15".
            string label = Configuracao.isUtilizarNomeMesa ? "MESA" : "COMANDA";

            // The number comes from the first RegistroPedido in _itens, the full loaded set,
            // rather than from the itens passed to this method.
            int codigoPedido = AgruparCodigosItensPorPedido(_itens);

            if (_isDelivery)
            {
                label = "DELIVERY";
            }

            if (_isDelivery && Configuracao.isUtilizarAbatimentoDelivery)
            {
                if (_pedido?.isRetiradaEstabelecimento ?? false)
                {
                    label = "RETIRADA";
                }
            }

            var labelWithCodigo = $"{label} {codigoPedido}";

            var nomeUsuario = _pedido!.Usuario.NomeUsuario;

            // When printing a single item, the ticket shows the user who launched that item. If
            // the item is not found in itens, it falls back to the order's user.
            if (_codigoItem > 0)
            {
                nomeUsuario = itens
                    .FirstOrDefault(x => x.CodigoItem == _codigoItem)?
                    .Usuario.NomeUsuario
                    ?? _pedido.Usuario.NomeUsuario;
            }

            var impPedido = new ImpressaoPedido
            {
                Label = labelWithCodigo,
                NomeUsuario = nomeUsuario,
                DataHoraImpressao = DateTime.Now,
                NomeCliente = _pedido.NomeCliente,
                Itens = ListarItensPedido(itens),
                ShowSubtotal = Parametros.Configuracao.isExibirSubTotalPedido,
                Subtotal = itens.Sum(i => i.Preco * i.Quantidade + i.Acrescimo),
                IsExclusao = _isExclusao,
            };

            // A linked entity replaces the customer name with its name and code, e.g. "Nome [7]".
            if (_pedido.Entidade?.CodigoEntidade > 0)
            {
                impPedido.NomeCliente = $"{_pedido.Entidade.NomeEntidade} [{_pedido.Entidade.CodigoEntidade}]";
            }

            return impPedido;
        }

        private IEnumerable<ImpressaoItem> ListarItensPedido(IEnumerable<Domain.Entities.Vendas.Pedido.Item> itens)
        {
            // The Select is lazy, so the category lookups run each time the ticket's Itens are
            // enumerated.
            return itens.Select(i =>
            {
                var categoria = CategoriasDAO.Recuperar(i.RegistroCategoria);
                var item = new ImpressaoItem
                {
                    NomeCliente = i.NomeCliente,
                    CodigoItem = i.CodigoItem,
                    RegistroPedido = i.RegistroPedido,
                    TamanhoItem = i.Mercadoria.TamanhoPadrao.CodigoTamanho,
                    Descricao = DefinirNomeItem(i),
                    PrecoUnitario = i.Preco,
                    Quantidade = i.Quantidade,
                    TiposComplementos = ListarTiposComplementos(i),
                    Observacoes = ListarObservacoes(i),
                    InformacaoAdicional = i.Observacao,
                    ImprimirInsumos = i.Mercadoria.Categoria.isImprimirInsumos
                };
                // The size label is used only when the category enables it and its name contains
                // "pizza" in any letter case.
                item.IsUsaLabelTamanho = categoria.UtilizarTamanhoNaImpressao
                    && categoria.NomeCategoria.Contains("pizza", StringComparison.InvariantCultureIgnoreCase);
                // Acréscimo is computed first, then subtotal, then total, keeping this call order
                // for each item.
                item.DefinirAcrescimo();
                item.DefinirSubtotal();
                item.DefinirTotal();
                return item;
            });
        }

        private IEnumerable<ItemTipoComplemento> ListarTiposComplementos(Domain.Entities.Vendas.Pedido.Item item)
        {
            // Collapses the complements' types into distinct types by code, name, maximum count
            // and acréscimo. If Complementos is null, the result is an empty list.
            var tipos = item.Complementos?
                .Select(c => c.TipoComplemento)
                .GroupBy(t => new
                {
                    t.CodigoTipoComplemento,
                    t.NomeTipoComplemento,
                    t.QuantidadeMaximaComplementos,
                    t.AcrescimoAposQuantidadeMaximaComplementos
                })
                .Select(tipo => new Domain.Entities.Cadastros.TipoComplemento
                {
                    CodigoTipoComplemento = tipo.Key.CodigoTipoComplemento,
                    NomeTipoComplemento = tipo.Key.NomeTipoComplemento,
                    QuantidadeMaximaComplementos = tipo.Key.QuantidadeMaximaComplementos,
                    AcrescimoAposQuantidadeMaximaComplementos = tipo.Key.AcrescimoAposQuantidadeMaximaComplementos
                })
                ?? Array.Empty<Domain.Entities.Cadastros.TipoComplemento>();

            var items = new List<ItemTipoComplemento>();
            foreach (var tipo in tipos)
            {
                var imp = new ItemTipoComplemento
                {
                    NomeTipoComplemento = tipo.NomeTipoComplemento,
                    Complementos = item.Complementos
                        .Where(t => t.TipoComplemento.CodigoTipoComplemento == tipo.CodigoTipoComplemento)
                        .Select(c => new ItemComplemento
                        {
                            NomeComplemento = c.NomeComplemento,
                            PrecoUnitario = c.ValorComplemento,
                            Quantidade = c.Quantidade
                        }
                    )
                };

                items.Add(imp);
            }

            return items;
        }

        private IEnumerable<ItemObservacao> ListarObservacoes(Domain.Entities.Vendas.Pedido.Item item)
        {
            return item.Observacoes.Select(o => new ItemObservacao
            {
                Observacao = o.NomeObservacao,
            });
        }

        private List<Domain.Entities.Vendas.Pedido.Item> GerarItensPorQuantidade(IEnumerable<int> impressoras)
        {
            return _itens
                .Where(it => impressoras.Contains(it.Impressora.CodigoImpressora))
                .SelectMany(item => item.Quantidade <= 1 ? new[] { item } : GerarNovosItens(item))
                .ToList();
        }

        private static IEnumerable<Domain.Entities.Vendas.Pedido.Item> GerarNovosItens(Domain.Entities.Vendas.Pedido.Item item)
        {
            // Clones the item once per unit and sets each clone's Quantidade to 1. For example, a
            // quantity of 3 yields three single-unit clones.
            for (int i = 0; i < item.Quantidade; i++)
            {
                var novoItem = item.Clone();
                novoItem.Quantidade = 1;
                yield return novoItem;
            }
        }

        private static int AgruparCodigosItensPorPedido(IEnumerable<Domain.Entities.Vendas.Pedido.Item> itens)
        {
            // Only the first distinct order code is used. With no items, First throws
            // InvalidOperationException.
            var codigosPedido = itens
                .GroupBy(i => i.RegistroPedido)
                .Select(g => g.Key);

            return codigosPedido.First();
        }

        private static string DefinirNomeItem(Domain.Entities.Vendas.Pedido.Item it)
        {
            var categoria = Repository.Cadastros.CategoriasDAO.ObterCategoria(it.RegistroCategoria);

            // Categories flagged for code-only printing show the product's search code followed by
            // each grouped product's code, e.g. "12/34/56".
            if (categoria?.isImprimirSomenteCodigoPesquisa == true)
            {
                var retorno = it.Mercadoria.CodigoPesquisa;
                if (it.Mercadorias.Count > 0)
                {
                    foreach (var item in it.Mercadorias)
                    {
                        retorno = $"{retorno}/{item.CodigoPesquisa}";
                    }
                }
                return retorno;
            }

            if (categoria?.NomeCategoria.Contains("pizza", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                var retorno = string.Empty;
                string tamanho = it.Mercadoria.TamanhoPadrao.CodigoTamanho;

                // Pizza names are split on "1/" into one piece per flavour. With several flavours,
                // each piece loses its last tamanho.Length + 3 characters (4 for a one-character
                // size code) and is re-prefixed with "1/". A single flavour is returned as it is.
                string[] sabores = it.NomeMercadoriaAgrupamento.Split(["1/"], StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < sabores.Length; i++)
                {
                    if (sabores.Length > 1)
                    {
                        var sabor = sabores[i];
                        retorno += "1/" + sabor[..^(tamanho.Length + 3)];
                    }
                    else
                    {
                        retorno = sabores[i];
                    }
                }

                return retorno;
            }

            // Any other category prints the grouped product name unchanged.
            return it.NomeMercadoriaAgrupamento;
        }
    }
}
