/*
 * Models a sales order and its line items. Pedido holds the header: customer, payment, delivery,
 * service and couvert values, status and totals. The nested Item holds one line with its
 * merchandise, complements and observations. An Item can be built from a PedidoItemVellaVik, which
 * takes that item's formatted name and chooses the promotional price when it applies. Subtotal is
 * computed from quantity, price and extra charge each time it is read. CalcularSubTotalParcial
 * divides the stored previous values among people. RecuperarExtrasPorItem builds one display
 * string from complements and observations.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.VellaVik;

namespace Advanced.Domain.Entities.Vendas
{
    public class Pedido
    {
        public int CodigoPedido { get; set; }
        public bool IsVellaVik { get; set; }
        /// <summary>
        /// Dates default to DateTime.MinValue and most reference members to new empty instances. On
        /// a fresh order, HoraEntrega is the only reference-type member left null, and
        /// DataHoraEntrega is a nullable date that starts null.
        /// </summary>
        public DateTime DataHoraPedido { get; set; } = DateTime.MinValue;
        public UsuarioMin Usuario { get; set; } = new UsuarioMin();
        public Saida Saida { get; set; } = new Saida();
        public string NomeCliente { get; set; } = string.Empty;
        public string Exibicao { get; set; } = string.Empty;
        public decimal ValorDesconto { get; set; }
        public decimal TaxaCredenciadora { get; set; }
        public decimal ValorCredenciadora { get; set; }
        public bool isUtilizado { get; set; }
        public bool isSoneca { get; set; }
        public bool isBloqueado { get; set; }
        public decimal TaxaGarcom { get; set; }
        public decimal ValorTaxaGarcom { get; set; }
        public DateTime DataHoraImpressaoConferencia { get; set; }  = DateTime.MinValue;
        public UsuarioMin UsuarioImpressaoConferencia { get; set; } = new UsuarioMin();
        public decimal ValorCouvertArtistico { get; set; }
        public int QuantidadePessoasMesa { get; set; }
        public bool isRetiradaEstabelecimento { get; set; }
        public int RegistroPedidoZTR { get; set; }
        public FormaPagamentoMin FormaPagamento { get; set; } = new FormaPagamentoMin();
        public OperadoraMin Operadora { get; set; } = new OperadoraMin();
        public decimal Troco { get; set; }
        public decimal ValorTroco { get; set; }
        public Entidade Entidade { get; set; } = new Entidade();
        public Endereco Endereco { get; set; } = new Endereco();
        public DateTime? DataHoraEntrega { get; set; }
        public string HoraEntrega { get; set; }
        public decimal TaxaEntrega { get; set; }
        public StatusPedido StatusOnline { get; set; }
        public string NomeStatusOnline { get; set; } = string.Empty;
        public EntidadeMin Entregador { get; set; } = new EntidadeMin();
        public decimal ValorTotal { get; set; }
        public decimal ValorPago { get; set; }
        public int RegistroNotaFiscal { get; set; }
        public bool IsAguardando { get; set; }
        public bool IsUltrapassouPrevisaoEntrega { get; set; }
        public string Observacao { get; set; } = string.Empty;
        public string CPFCNPJCliente { get; set; } = string.Empty;
        public int Mesa { get; set; }

        /// <summary>
        /// Describes one order line. Its quantities and extra charge feed Subtotal, and its
        /// previous values are the source for splitting the line among people.
        /// </summary>
        public class Item
        {
            public bool EmPromocao { get; set; }
            public bool IsBebida { get; set; }
            public int CodigoItem { get; set; }
            public Mercadoria Mercadoria { get; set; } = new Mercadoria();
            public decimal Quantidade { get; set; }
            public decimal QuantidadeAnterior { get; set; }
            public decimal Preco { get; set; }
            public decimal PrecoCusto { get; set; }
            public DateTime DataHoraItem { get; set; } = DateTime.MinValue;
            public UsuarioMin Usuario { get; set; } = new UsuarioMin();
            public string NomeCliente { get; set; } = string.Empty;
            public bool IsMarcado { get; set; }
            public string Observacao { get; set; } = string.Empty;
            public string NomeMercadoriaAgrupamento { get; set; } = string.Empty;
            /// <summary>
            /// Each Item allocates its own empty Pedido here. Pedido creates no Items, so building
            /// one does not recurse.
            /// </summary>
            public Pedido ComandaTransferencia { get; set; } = new Pedido();
            public UsuarioMin UsuarioTransferencia { get; set; } = new UsuarioMin();
            public DateTime DataHoraTransferencia { get; set; } = DateTime.MinValue;
            public bool IsExcluido { get; set; }
            public DateTime DataHoraImpressao { get; set; } = DateTime.MinValue;
            public Impressora Impressora { get; set; } = new Impressora();
            public DateTime DataHoraImpressaoExclusao { get; set; } = DateTime.MinValue;
            public int RegistroPedido { get; set; }
            public decimal Acrescimo { get; set; }
            public decimal AcrescimoAnterior { get; set; }
            public string ComplementosObservacoes { get; set; } = string.Empty;
            public List<Mercadoria> Mercadorias { get; set; } = new List<Mercadoria>();
            public List<Complemento> Complementos { get; set; } = new List<Complemento>();
            public List<Observacao> Observacoes { get; set; } = new List<Observacao>();
            public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
            public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
            public int RegistroCategoria { get; set; }
            public bool isExpanded { get; set; }
            public int RegistroItemNotaFiscal { get; set; }
            public bool Online { get; set; }
            public decimal SubTotalFinalizacao { get; set; }
            public Guid? IdComandaGarcom { get; set; }
            public int? IsMaisUm { get; set; }
            public string StrComplementos { get; set; } = string.Empty;
           
            /// <summary>
            /// The default of 1 leaves CalcularSubTotalParcial copying the previous values
            /// unchanged until a caller sets a head count.
            /// </summary>
            public decimal QuantidadePessoas { get; set; } = 1;

            public decimal Subtotal
            {
                // Computed on every read and rounded to two places with midpoint away from zero,
                // regardless of the private field. For example, quantity 1 and price 2.345 give
                // 2.35, where banker's rounding would give 2.34.
                get => Math.Round((Quantidade * Preco) + Acrescimo, 2, MidpointRounding.AwayFromZero);
                private set => subtotal = value;
            }
            private decimal subtotal;

            /// <summary>
            /// Derives this person's share from QuantidadeAnterior and AcrescimoAnterior, so those
            /// must already hold the full values; repeated calls give the same result. For example,
            /// previous quantity 3 and 2 people give Quantidade 1.5. A QuantidadePessoas of zero
            /// throws DivideByZeroException.
            /// </summary>
            public void CalcularSubTotalParcial()
            {
                Quantidade = QuantidadeAnterior / QuantidadePessoas;
                Acrescimo = AcrescimoAnterior / QuantidadePessoas;
            }

            /// <summary>
            /// Appends to ComplementosObservacoes and does not reset it. Each call adds to whatever
            /// text is already there and adds another entry built from Observacao.
            /// </summary>
            public void RecuperarExtrasPorItem()
            {
                // When the lists are not null, these variables refer to the item's own lists. The
                // Add below therefore changes Observacoes itself.
                var complementos = Complementos ?? new List<Complemento>();
                var observacaoItem = Observacoes ?? new List<Observacao>();
                observacaoItem.Add(new Observacao()
                {
                    NomeObservacao = Observacao
                });

                // Complements come first, each prefixed by "+ " and its quantity when above 1, and
                // blank names are skipped. For example, Bacon x2, Queijo x1 and observation "sem
                // cebola" on empty text give "+ 2 Bacon; + Queijo; sem cebola".
                foreach (var itemAcrescimo in complementos)
                {
                    if (!string.IsNullOrWhiteSpace(itemAcrescimo.NomeComplemento))
                    {
                        if (!string.IsNullOrWhiteSpace(ComplementosObservacoes)) ComplementosObservacoes += "; ";
                        ComplementosObservacoes += "+ ";
                        if (itemAcrescimo.Quantidade > 1) ComplementosObservacoes += $"{itemAcrescimo.Quantidade} ";
                        ComplementosObservacoes += itemAcrescimo.NomeComplemento;
                    }
                }

                // Observations follow the complements, separated by "; ". The item's own
                // Observacao comes last because it was appended to the list above.
                foreach (var itemAcrescimo in observacaoItem)
                {
                    if (!string.IsNullOrWhiteSpace(itemAcrescimo.NomeObservacao))
                    {
                        if (!string.IsNullOrWhiteSpace(ComplementosObservacoes)) ComplementosObservacoes += "; ";
                        ComplementosObservacoes += itemAcrescimo.NomeObservacao;
                    }
                }
            }

            public Item()
            {
            }

            /// <summary>
            /// Converts a VellaVik line into the internal form. The formatted name goes to
            /// NomeMercadoriaAgrupamento, and the size code is kept as the merchandise's default
            /// size.
            /// </summary>
            public Item(PedidoItemVellaVik i)
            {
                CodigoItem = i.CodigoItem;
                NomeMercadoriaAgrupamento = i.FormatarNomeMercadoriaPedido();
                Quantidade = i.Quantidade;
                Mercadoria = new Mercadoria()
                {
                    CodigoMercadoria = i.Mercadoria.CodigoMercadoria,
                    NomeMercadoria = i.Mercadoria.NomeMercadoria,
                    TamanhoPadrao = new Mercadoria.Tamanho()
                    {
                        CodigoTamanho = i.RegistroTamanho
                    }
                };
                DataHoraItem = i.DataHoraItem;
                // The promotional price replaces the normal price only when QuantidadePromocao is
                // exactly 1.
                Preco = i.QuantidadePromocao == 1 ? i.PrecoPromocao : i.Preco;
                Observacao = i.Observacao;
                Acrescimo = i.Acrescimo;
                // Each complement's subtotal is its quantity times its value, and the value is
                // copied twice so the original survives later edits. An isCobrado of 1 displays as
                // "SIM", and anything else as "NÃO".
                Complementos = i.Complementos.Select(c => new Complemento()
                {
                    CodigoComplemento = c.RegistroComplemento,
                    Quantidade = c.Quantidade,
                    isCobrado = c.isCobrado.ToBool(),
                    IsCobradoStr = c.isCobrado == 1 ? "SIM" : "NÃO",
                    ValorComplemento = c.ValorComplemento,
                    ValorComplementoOriginal = c.ValorComplemento,
                    Subtotal = (decimal)c.Quantidade * c.ValorComplemento,
                    NomeComplemento = c.NomeComplemento
                }).ToList();
                Observacoes = i.Observacoes.Select(c => new Observacao()
                {
                    CodigoObservacao = c.RegistroObservacao,
                    NomeObservacao = c.NomeObservacao
                }).ToList();
                Mercadorias = i.Mercadorias.Select(c => new Mercadoria()
                {
                    CodigoMercadoria = c.CodigoMercadoria,
                    NomeMercadoria = c.NomeMercadoria
                }).ToList();
                // The user comes from the shared Parametros.Usuario, so that must be set before
                // any conversion.
                Usuario = new UsuarioMin
                {
                    CodigoUsuario = Parametros.Usuario.CodigoUsuario
                };
                Subtotal = i.Quantidade * (i.QuantidadePromocao == 1 ? i.PrecoPromocao : i.Preco) + i.Acrescimo;
            }

            public Item Clone()
            {
                // MemberwiseClone makes a shallow copy, so the lists, Mercadoria, Usuario and
                // ComandaTransferencia stay shared with the original item.
                return MemberwiseClone() as Item;
            }
        }
    }
}
