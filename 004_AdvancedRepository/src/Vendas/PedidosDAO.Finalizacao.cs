/*
 * Finalizes an order of any TipoPedido (comanda, delivery, PDV or other) in one static method. It
 * can build, store and send an NFCe, then records a Saida with its items and ficha técnica
 * consumption, trims or deletes the order's own items, and writes a receipt movement or a
 * receivable account for each payment form. The steps must run in this order because later writes
 * are keyed by codes that earlier ones produce: the nota code read after NotasFiscaisDAO.Gravar,
 * and the saída code held in registroPedido. When the pedido already has a RegistroNotaFiscal,
 * emission, the saída and the financial entries are skipped, but item trimming still runs.
 * Abatimentos of the pedido are loaded, linked to the saída and possibly deleted at the end,
 * depending on Texto and their isConcluido flag.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Financeiro;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Financeiro.Caixa;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Advanced.Fiscal;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;

namespace Advanced.Repository.Vendas
{
    public partial class PedidosDAO
    {
        #region Apagar
        /// <summary>
        /// Método para finalizar comandas.
        /// </summary>
        public static async Task<Tuple<int, string, int>> FinalizarPedidoAsync(FinalizacaoPedido param, bool isEnvioOffline, bool isEncomenda = false)
        {
            #region Variáveis
            // Stays (0, empty, 0) unless an NFCe is sent. Then it holds the two values returned by
            // EnvioFiscal.EnviarAsync plus the new nota code.
            Tuple<int, string, int> retorno = new(0, string.Empty, 0);
            int registroPedido, qtdeItensValidos = param.Itens.Where(i => !i.IsExcluido).ToList().Count;
            NotaFiscal notaFiscal = new();
            int registroNotaFiscal = 0;

            // A pedido that already has a nota (non-zero RegistroNotaFiscal) blocks a second
            // emission. The same value also skips the saída, its items and the payment postings
            // further down.
            if (param.Pedido != null)
                registroNotaFiscal = param.Pedido.RegistroNotaFiscal;
            #endregion

            #region Emissão NFCe
            // All four conditions must hold: the caller asked for an NFCe, NFCe use is on in
            // Configuracao, at least one item is not excluded, and the pedido has no nota yet.
            if (param.IsEmitirNFCe && Configuracao.isUtilizarNFCe && qtdeItensValidos > 0 && registroNotaFiscal == 0)
            {
                #region Emitir NF
                notaFiscal.DataHoraCadastro = DateTime.Now;
                // The nota takes the default sale operation from configuration. Its CodigoOperacao
                // is later passed to every ImpostosDAO lookup, so this must be set before any item
                // is built.
                notaFiscal.Operacao = OperacoesDAO.Recuperar(Configuracao.OperacaoPadraoVenda.CodigoOperacao.ToString()); ;
                notaFiscal.Serie = "1";
                notaFiscal.Modelo = 65;
                // The number comes from NotasFiscaisDAO for this series and model, so Serie and
                // Modelo must be assigned before this call.
                notaFiscal.Numero = NotasFiscaisDAO.IncrementarNumeroNfe(notaFiscal.Serie, notaFiscal.Modelo);
                notaFiscal.Ambiente = Configuracao.AmbienteNF;
                notaFiscal.IndicadorPresenca = 1;

                // The customer is attached only when the NFCe entity has a non-blank CpfCnpj.
                // Otherwise the nota is saved without an Entidade from the parameters.
                if (!String.IsNullOrWhiteSpace(param?.EntidadeNFCe?.CpfCnpj))
                    notaFiscal.Entidade = param.EntidadeNFCe;

                //Somente criar os itens emissíveis
                List<Pedido.Item> itensEmissiveis = param.Itens
                    .Where(x => !x.IsExcluido && !x.Mercadoria.isBloquearEmissaoNFCe && !x.IsItemCouvert())
                    .ToList();

                //Gravar a NFCe
                if (NotasFiscaisDAO.Gravar(notaFiscal))
                    notaFiscal.CodigoNotaFiscal = Connection.RecuperarAutoIncrement();

                // Item numbering inside the nota starts at 1 and keeps counting across the regular
                // items and then the delivery and waiter fee items, so every nota item gets a
                // distinct sequential CodigoItem.
                int codigoItem = 1;

                // outro gathers extra charges that have no product of their own. The delivery fee
                // and waiter fee go in only when no mercadoria is configured for them (code 0);
                // when one is configured, they become separate nota items further down.
                decimal outro = 0;
                if (param?.Pedido?.TaxaEntrega > 0 && Configuracao.MercadoriaTaxaEntrega.CodigoMercadoria.Equals(0))
                    outro += param.Pedido.TaxaEntrega;

                if (param?.Pedido?.ValorTaxaGarcom > 0 && Configuracao.MercadoriaTaxaGarcom.CodigoMercadoria.Equals(0))
                    outro += param.Pedido.ValorTaxaGarcom;

                // The couvert value is added when a fixed couvert is configured, or when a couvert
                // mercadoria exists and the table is the comandas one. A null pedido adds 0.
                if (Configuracao.CouvertArtistico > 0 || (Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria != 0 && param.NomeTabela == PedidosDAO.NomeTabelaComandas))
                    outro += param?.Pedido?.ValorCouvertArtistico ?? 0;

                // These running totals let the last emissible item absorb the rounding remainder,
                // so the shares always add up exactly to the discount and to outro.
                decimal distribuiuDesconto = 0;
                decimal distribuiuOutro = 0;

                // This is the divisor for both proportional splits. A discount or an outro value
                // can only be spread when the emissible subtotals sum to more than zero, because
                // decimal division by zero throws.
                decimal totalValorItens = itensEmissiveis.Sum(x => (x.Subtotal));

                //Gravar cada item na NotaFiscal
                foreach (Pedido.Item item in itensEmissiveis)
                {
                    int codigoMercadoria = item.Mercadoria.CodigoMercadoria;
                    // The mercadoria is read again from the database. Its GrupoFiscal is needed
                    // for the tax lookup, which the pedido item's Mercadoria is not relied on to
                    // carry.
                    Mercadoria mercadoria = MercadoriasDAO.Recuperar(codigoMercadoria.ToString());

                    // SubtotalBruto is quantity times price, with no surcharge. Outro starts from
                    // the item's own Acrescimo, and any share of the order-level outro is added to
                    // it below.
                    NotaFiscal.Item itemNotaFiscal = new()
                    {
                        CodigoItem = codigoItem,
                        Mercadoria = mercadoria,
                        RegistroNotaFiscal = notaFiscal.CodigoNotaFiscal,
                        NomeMercadoriaAgrupamento = item.NomeMercadoriaAgrupamento,
                        Quantidade = item.Quantidade,
                        Preco = item.Preco,
                        Subtotal = item.Subtotal,
                        SubtotalBruto = item.Quantidade * item.Preco,
                        Imp = ImpostosDAO.RecuperarPorParametros(codigoMercadoria: mercadoria.GrupoFiscal.CodigoGrupoFiscal,
                                                                 indicadorNaturezaOperacao: 1,
                                                                 estado: Configuracao.CidadePadrao.Estado,
                                                                 codigoOperacao: notaFiscal.Operacao.CodigoOperacao),
                        Outro = item.Acrescimo,
                        RegistroTamanho = item.Mercadoria.TamanhoPadrao.CodigoTamanho,
                    };

                    // The CFOP comes from the tax rule picked by fiscal group, state and
                    // operation, not from the mercadoria.
                    itemNotaFiscal.CFOP = itemNotaFiscal.Imp.CFOP;                    

                    if (param.ValorDesconto > decimal.Zero)
                    {
                        // Every item except the last gets a share proportional to its subtotal;
                        // the last gets whatever is left. For example, a discount of 10 over
                        // subtotals 30, 30 and 40 (total 100) gives 3.00, 3.00 and then 10 − 6 =
                        // 4.00.
                        if (itensEmissiveis.IndexOf(item) != itensEmissiveis.Count() - 1)
                            itemNotaFiscal.Desconto = Math.Round(param.ValorDesconto / totalValorItens * itemNotaFiscal.Subtotal, 2);
                        else
                            itemNotaFiscal.Desconto = Math.Round(param.ValorDesconto - distribuiuDesconto, 2);

                        distribuiuDesconto += itemNotaFiscal.Desconto;
                    }

                    // The order-level outro is spread the same way. For example, outro 5 over
                    // subtotals 60 and 40 gives 3.00 to the first item and 5 − 3 = 2.00 to the
                    // last. Each share is added on top of the item's Acrescimo.
                    if (outro > decimal.Zero)
                    {
                        decimal valorOutro = decimal.Zero;
                        if (itensEmissiveis.IndexOf(item) != itensEmissiveis.Count() - 1)
                            valorOutro = Math.Round(outro / totalValorItens * itemNotaFiscal.Subtotal, 2);
                        else
                            valorOutro = Math.Round(outro - distribuiuOutro, 2);

                        itemNotaFiscal.Outro += valorOutro;
                        distribuiuOutro += valorOutro;
                    }

                    // Acrescimo is removed before Outro is added back, because Outro already
                    // includes it. Example: subtotal 33 with Acrescimo 3, outro share 2 (so Outro
                    // 5) and discount 3 gives 33 − 3 + 5 − 3 = 32.
                    itemNotaFiscal.Subtotal = ((itemNotaFiscal.Subtotal - item.Acrescimo) + itemNotaFiscal.Outro) - itemNotaFiscal.Desconto;

                    //Simples Nacional
                    if (Configuracao.CRT.Equals(3) || itemNotaFiscal.Imp.ICMSCST.CodigoCST == "900")
                    {
                        decimal subtotalCofins = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.COFINSAliquota / 100, 2);
                        decimal baseBalculoCofins = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.COFINSBaseCalculo / 100, 2);

                        decimal baseCalculoIcms = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.ICMSBaseCalculo / 100, 2);
                        decimal subtotalIcms = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.ICMSAliquota / 100, 2);

                        decimal subtotalPis = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.PISAliquota / 100, 2);
                        decimal baseBalculoPis = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.PISBaseCalculo / 100, 2);

                        itemNotaFiscal.Imp.COFINSBaseValor = baseBalculoCofins;
                        itemNotaFiscal.Imp.COFINSValor = subtotalCofins;

                        itemNotaFiscal.Imp.ICMSBaseValor = baseCalculoIcms;
                        itemNotaFiscal.Imp.ICMSValor = subtotalIcms;

                        itemNotaFiscal.Imp.PISBaseValor = baseBalculoPis;
                        itemNotaFiscal.Imp.PISValor = subtotalPis;
                    }

                    // The item is written with its final subtotal and tax values. Its CodigoItem
                    // is copied back to the pedido item so that the saída item can point to this
                    // nota line later.
                    NotasFiscaisDAO.GravarItem(itemNotaFiscal);
                    item.RegistroItemNotaFiscal = itemNotaFiscal.CodigoItem;
                    codigoItem++;

                    // The nota header totals are built up here from each written item.
                    // ValorMercadorias uses the gross value, while ValorTotal uses the subtotal
                    // after discount and extras.
                    notaFiscal.ValorICMS += itemNotaFiscal.Imp.ICMSValor;
                    notaFiscal.ValorICMSSubstituicao += itemNotaFiscal.Imp.ICMSSTValor;
                    notaFiscal.ValorCOFINS += itemNotaFiscal.Imp.COFINSValor;
                    notaFiscal.ValorPIS += itemNotaFiscal.Imp.PISValor;
                    notaFiscal.ValorIPI += itemNotaFiscal.Imp.IPIValor;
                    notaFiscal.ValorICMSBaseCalculo += itemNotaFiscal.Imp.ICMSBaseValor;
                    notaFiscal.ValorICMSSubstituicaoBaseCalculo += itemNotaFiscal.Imp.ICMSSTBaseValor;
                    notaFiscal.ValorDesconto += itemNotaFiscal.Desconto;
                    notaFiscal.ValorOutros += itemNotaFiscal.Outro;
                    notaFiscal.ValorMercadorias += itemNotaFiscal.SubtotalBruto;
                    notaFiscal.ValorTotal += itemNotaFiscal.Subtotal;
                }

                #region TaxaEntrega
                // The fee items below are added only when there is a pedido. They get no share of
                // the discount or of outro, and their subtotal equals the fee itself.
                if (param?.Pedido != null)
                {
                    // The delivery fee becomes its own nota line only when a mercadoria is
                    // configured for it. Otherwise it was already spread into the items through
                    // outro.
                    if (param.Pedido.TaxaEntrega > decimal.Zero && Configuracao.MercadoriaTaxaEntrega.CodigoMercadoria > 0)
                    {
                        NotaFiscal.Item itemNotaFiscal = new()
                        {
                            CodigoItem = codigoItem,
                            Mercadoria = MercadoriasDAO.Recuperar(Configuracao.MercadoriaTaxaEntrega.CodigoMercadoria.ToString()),
                            RegistroNotaFiscal = notaFiscal.CodigoNotaFiscal,
                            Quantidade = 1,
                            Preco = param.Pedido.TaxaEntrega,
                            Subtotal = param.Pedido.TaxaEntrega,
                            SubtotalBruto = param.Pedido.TaxaEntrega,
                            Imp = ImpostosDAO.RecuperarPorParametros(codigoMercadoria: MercadoriasDAO.Recuperar(Configuracao.MercadoriaTaxaEntrega.CodigoMercadoria.ToString()).GrupoFiscal.CodigoGrupoFiscal,
                                                                     indicadorNaturezaOperacao: 1,
                                                                     estado: Configuracao.CidadePadrao.Estado,
                                                                     codigoOperacao: notaFiscal.Operacao.CodigoOperacao),
                        };

                        itemNotaFiscal.CFOP = itemNotaFiscal.Imp.CFOP;
                        // The description comes from the configured mercadoria's name, because
                        // this line has no pedido item to take NomeMercadoriaAgrupamento from.
                        itemNotaFiscal.NomeMercadoriaAgrupamento = itemNotaFiscal.Mercadoria.NomeMercadoria;

                        //Simples Nacional
                        if (Configuracao.CRT.Equals(3) || itemNotaFiscal.Imp.ICMSCST.CodigoCST == "900")
                        {
                            decimal subtotalCofins = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.COFINSAliquota / 100, 2);
                            decimal baseBalculoCofins = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.COFINSBaseCalculo / 100, 2);

                            decimal baseCalculoIcms = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.ICMSBaseCalculo / 100, 2);
                            decimal subtotalIcms = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.ICMSAliquota / 100, 2);

                            decimal subtotalPis = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.PISAliquota / 100, 2);
                            decimal baseBalculoPis = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.PISBaseCalculo / 100, 2);

                            itemNotaFiscal.Imp.COFINSBaseValor = baseBalculoCofins;
                            itemNotaFiscal.Imp.COFINSValor = subtotalCofins;

                            itemNotaFiscal.Imp.ICMSBaseValor = baseCalculoIcms;
                            itemNotaFiscal.Imp.ICMSValor = subtotalIcms;

                            itemNotaFiscal.Imp.PISBaseValor = baseBalculoPis;
                            itemNotaFiscal.Imp.PISValor = subtotalPis;
                        }

                        // Unlike regular items, this line adds nothing to ValorDesconto or
                        // ValorOutros, since both stay zero for fee lines.
                        NotasFiscaisDAO.GravarItem(itemNotaFiscal);

                        notaFiscal.ValorICMS += itemNotaFiscal.Imp.ICMSValor;
                        notaFiscal.ValorICMSSubstituicao += itemNotaFiscal.Imp.ICMSSTValor;
                        notaFiscal.ValorCOFINS += itemNotaFiscal.Imp.COFINSValor;
                        notaFiscal.ValorPIS += itemNotaFiscal.Imp.PISValor;
                        notaFiscal.ValorIPI += itemNotaFiscal.Imp.IPIValor;
                        notaFiscal.ValorICMSBaseCalculo += itemNotaFiscal.Imp.ICMSBaseValor;
                        notaFiscal.ValorICMSSubstituicaoBaseCalculo += itemNotaFiscal.Imp.ICMSSTBaseValor;
                        notaFiscal.ValorMercadorias += itemNotaFiscal.SubtotalBruto;
                        notaFiscal.ValorTotal += itemNotaFiscal.Subtotal;
                        codigoItem++;
                    }

                    #region TaxaGarcom
                    // The waiter fee follows the same rule as the delivery fee: it is a separate
                    // line only when a mercadoria is configured for it.
                    if (param.Pedido.ValorTaxaGarcom > decimal.Zero && Configuracao.MercadoriaTaxaGarcom.CodigoMercadoria > 0)
                    {
                        NotaFiscal.Item itemNotaFiscal = new()
                        {
                            CodigoItem = codigoItem,
                            Mercadoria = MercadoriasDAO.Recuperar(Configuracao.MercadoriaTaxaGarcom.CodigoMercadoria.ToString()),
                            RegistroNotaFiscal = notaFiscal.CodigoNotaFiscal,
                            Quantidade = 1,
                            Preco = param.Pedido.ValorTaxaGarcom,
                            Subtotal = param.Pedido.ValorTaxaGarcom,
                            SubtotalBruto = param.Pedido.ValorTaxaGarcom,
                            Imp = ImpostosDAO.RecuperarPorParametros(codigoMercadoria: MercadoriasDAO.Recuperar(Configuracao.MercadoriaTaxaGarcom.CodigoMercadoria.ToString()).GrupoFiscal.CodigoGrupoFiscal,
                                                                     indicadorNaturezaOperacao: 1,
                                                                     estado: Configuracao.CidadePadrao.Estado,
                                                                     codigoOperacao: notaFiscal.Operacao.CodigoOperacao),
                        };

                        // Here the name and CFOP are set in the reverse order from the delivery
                        // fee block; neither assignment depends on the other.
                        itemNotaFiscal.NomeMercadoriaAgrupamento = itemNotaFiscal.Mercadoria.NomeMercadoria;
                        itemNotaFiscal.CFOP = itemNotaFiscal.Imp.CFOP;

                        //Simples Nacional
                        if (Configuracao.CRT.Equals(3) || itemNotaFiscal.Imp.ICMSCST.CodigoCST == "900")
                        {
                            decimal subtotalCofins = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.COFINSAliquota / 100, 2);
                            decimal baseBalculoCofins = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.COFINSBaseCalculo / 100, 2);

                            decimal baseCalculoIcms = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.ICMSBaseCalculo / 100, 2);
                            decimal subtotalIcms = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.ICMSAliquota / 100, 2);

                            decimal subtotalPis = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.PISAliquota / 100, 2);
                            decimal baseBalculoPis = Math.Round(itemNotaFiscal.Subtotal * itemNotaFiscal.Imp.PISBaseCalculo / 100, 2);

                            itemNotaFiscal.Imp.COFINSBaseValor = baseBalculoCofins;
                            itemNotaFiscal.Imp.COFINSValor = subtotalCofins;

                            itemNotaFiscal.Imp.ICMSBaseValor = baseCalculoIcms;
                            itemNotaFiscal.Imp.ICMSValor = subtotalIcms;

                            itemNotaFiscal.Imp.PISBaseValor = baseBalculoPis;
                            itemNotaFiscal.Imp.PISValor = subtotalPis;
                        }

                        NotasFiscaisDAO.GravarItem(itemNotaFiscal);

                        notaFiscal.ValorICMS += itemNotaFiscal.Imp.ICMSValor;
                        notaFiscal.ValorICMSSubstituicao += itemNotaFiscal.Imp.ICMSSTValor;
                        notaFiscal.ValorCOFINS += itemNotaFiscal.Imp.COFINSValor;
                        notaFiscal.ValorPIS += itemNotaFiscal.Imp.PISValor;
                        notaFiscal.ValorIPI += itemNotaFiscal.Imp.IPIValor;
                        notaFiscal.ValorICMSBaseCalculo += itemNotaFiscal.Imp.ICMSBaseValor;
                        notaFiscal.ValorICMSSubstituicaoBaseCalculo += itemNotaFiscal.Imp.ICMSSTBaseValor;
                        notaFiscal.ValorMercadorias += itemNotaFiscal.SubtotalBruto;
                        notaFiscal.ValorTotal += itemNotaFiscal.Subtotal;
                        codigoItem++;
                    }
                    #endregion
                }
                #endregion

                // The nota is saved again, now that all item totals have been added to its header.
                NotasFiscaisDAO.Gravar(notaFiscal);

                // These are items that are not excluded and are barred from NFCe emission. Their
                // value (quantity × price + surcharge) is later taken out of the nota's payments,
                // so the payments match the smaller total of the nota.
                decimal totalItensNaoEmissiveisNfce = param.Itens.Where(x => !x.IsExcluido && x.Mercadoria.isBloquearEmissaoNFCe).Sum(x => x.Quantidade * x.Preco + x.Acrescimo);

                decimal valorDistribuidoTrocoPagamentos = 0;

                // The sum of all payment forms is the divisor for splitting that deduction. It
                // must be non-zero when some item is barred from emission.
                decimal valorTotalPagamentos = param.FormasPagamento.Sum(x => x.Valor);
                //Gravar cada forma de pagamento na NotaFiscal
                for (int i = 0; i < param.FormasPagamento.Count; i++)
                {
                    FormaPagamento formaPagamento = param.FormasPagamento[i];
                    NotaFiscal.Pagamento pagamento;

                    // The abatimento path applies only for an encomenda with exactly one payment
                    // form that is still not fully paid, when abatimento use is on. In that case
                    // the nota also gets an extra payment line for the abatimento matching this
                    // pedido, form and value.
                    if (Configuracao.isUtilizarAbatimentoDelivery && param.FormasPagamento.Count == 1 && isEncomenda && param.Pedido.ValorPago < param.Pedido.ValorTotal)
                    {
                        pagamento = new()
                        {
                            RegistroNotaFiscal = notaFiscal.CodigoNotaFiscal,
                            FormaPagamento = new() { CodigoFormaPagamento = formaPagamento.CodigoFormaPagamento },
                            Valor = formaPagamento.Valor,
                            BandeiraNF = formaPagamento.BandeiraNF ?? string.Empty,
                            CnpjCredenciadora = formaPagamento.CnpjCredenciadora ?? string.Empty
                        };

                        Abatimento abatimento = AbatimentosDAO.ObterAbatimento(param.Pedido.CodigoPedido, formaPagamento.CodigoFormaPagamento, formaPagamento.Valor);

                        // The extra line uses the abatimento's own payment form and ValorAbatido,
                        // but the card brand and acquirer CNPJ of the current form. It is written
                        // at once, ahead of the main payment.
                        if (abatimento is not null && abatimento.CodigoAbatimento > 0)
                        {
                            NotasFiscaisDAO.GravarPagamento(new NotaFiscal.Pagamento
                            {
                                RegistroNotaFiscal = notaFiscal.CodigoNotaFiscal,
                                FormaPagamento = new() { CodigoFormaPagamento = abatimento.FormaPagamento.CodigoFormaPagamento },
                                Valor = abatimento.ValorAbatido,
                                BandeiraNF = formaPagamento.BandeiraNF ?? string.Empty,
                                CnpjCredenciadora = formaPagamento.CnpjCredenciadora ?? string.Empty
                            });
                        }
                    }
                    else
                    {
                        pagamento = new()
                        {
                            RegistroNotaFiscal = notaFiscal.CodigoNotaFiscal,
                            FormaPagamento = new() { CodigoFormaPagamento = formaPagamento.CodigoFormaPagamento },
                            Valor = formaPagamento.Valor,
                            BandeiraNF = formaPagamento.BandeiraNF ?? string.Empty,
                            CnpjCredenciadora = formaPagamento.CnpjCredenciadora ?? string.Empty,
                        };
                    }

                    // Change is taken only from a form whose name starts with "dinheiro" (any
                    // case). For example, cash 50 with troco 5 is recorded as Valor 45 with
                    // ValorTroco 5.
                    if (formaPagamento.NomeFormaPagamento.ToLower().StartsWith("dinheiro") && param.ValorTroco > decimal.Zero)
                    {
                        pagamento.Valor = pagamento.Valor - param.ValorTroco;
                        pagamento.ValorTroco = param.ValorTroco;
                    }

                    // Each payment except the last loses its proportional share of the barred
                    // items; the last loses what is left. With barred items worth 20 and payments
                    // 60 and 40, the first becomes 60 − 12 = 48.00 and the last 40 − (20 − 12) =
                    // 32.00.
                    if (totalItensNaoEmissiveisNfce > decimal.Zero)
                    {
                        decimal pagamentoValor = pagamento.Valor;

                        if (param.FormasPagamento.IndexOf(formaPagamento) != param.FormasPagamento.Count - 1)
                            pagamento.Valor = Math.Round(pagamentoValor - totalItensNaoEmissiveisNfce / valorTotalPagamentos * pagamentoValor, 2);
                        else
                            pagamento.Valor = Math.Round(pagamentoValor - (totalItensNaoEmissiveisNfce - valorDistribuidoTrocoPagamentos), 2);

                        // The share added here is not rounded, so the last payment's remainder is
                        // based on the exact shares taken before it.
                        valorDistribuidoTrocoPagamentos += totalItensNaoEmissiveisNfce / valorTotalPagamentos * pagamentoValor;
                    }

                    NotasFiscaisDAO.GravarPagamento(pagamento);
                }

                #region Atualizar RegistroNotaFiscal no Pedido
                //Atualizar RegistroNotaFiscal no Pedido
                if (param.TipoPedido == TipoPedido.Deliverys)
                {
                    // Only deliveries get the nota code written back to the pedido here. Other
                    // types do not have RegistroNotaFiscal saved on the pedido in this block.
                    param.Pedido.RegistroNotaFiscal = notaFiscal.CodigoNotaFiscal;
                    PedidosDAO.Gravar(param.NomeTabela, param.Pedido, false);
                }
                #endregion
                #endregion

                // The contingency reason and offline emission type are set in memory before
                // sending. The stored nota row is not written again after this point.
                if (isEnvioOffline)
                {
                    notaFiscal.MotivoContingencia = "Sem Conexao com a Internet";
                    notaFiscal.TipoEmissao = TipoEmissao.OffLine;
                }

                // The items and the grouped payments are read back from the database by nota code,
                // so the sender gets exactly what was stored, including the extra abatimento
                // payment lines.
                Tuple<int, string> tuple = await EnvioFiscal.EnviarAsync(new Domain.Entities.ParametrosEnvioNotaFiscal
                {
                    NotaFiscal = notaFiscal,
                    Itens = NotasFiscaisDAO.ListarItensPorNotaFiscal(notaFiscal.CodigoNotaFiscal),
                    Pagamentos = NotasFiscaisDAO.ListarPagamentosAgrupado(notaFiscal.CodigoNotaFiscal),
                    IsImprimirDanfeNFCe = param.IsImprimirDanfeNFCe,
                    IsChamouDoMobile = param.IsChamouDoMobile,
                    IsFinalizarLoading = param.IsFinalizarLoadingNFCe
                });

                retorno = new(tuple.Item1, tuple.Item2, notaFiscal.CodigoNotaFiscal);

            }
            #endregion

            #region Geração Saída Produto
            // registroPedido is reset here and from now on holds the saída code. It is either
            // reused from the pedido or taken from the auto-increment after the saída is saved.
            registroPedido = 0;
            Saida saida = new();
            List<Saida.Item> itensSaida = new();
            Abatimento ultimoAbatimento = new();
            List<Abatimento> abatimentos = new();

            // Abatimentos are loaded for any pedido, using the delivery or comanda finalization
            // type. The list is used both when linking the saída and in the final clean-up, even
            // when no saída is generated.
            if (param.Pedido is not null)
                abatimentos = AbatimentosDAO.ListaAbatimentos(param.Pedido.CodigoPedido, param.TipoPedido == TipoPedido.Deliverys ? TipoFinalizacao.Delivery : TipoFinalizacao.Comanda);

            // The saída is built only when there are valid items and the pedido had no nota before
            // this call. A nota emitted earlier in this same call does not block it, because
            // registroNotaFiscal was read before emission.
            if (qtdeItensValidos > 0 && registroNotaFiscal is 0)
            {
                saida.DataHoraSaida = DateTime.Now;
                saida.Observacao = param.Texto;

                // This is true when abatimento use is on and the amount paid differs from the
                // total. It forces a new saída even if the pedido already points to one. With a
                // null pedido both sides are null, so it is false.
                bool pedidoConcluido = Configuracao.isUtilizarAbatimentoDelivery && param.Pedido?.ValorPago != param.Pedido?.ValorTotal;

                #region Carregar dados da Saída
                if (param.TipoPedido == TipoPedido.Comandas || param.TipoPedido == TipoPedido.Deliverys)
                {
                    // A comanda or delivery that already has a saída reuses its code, unless
                    // pedidoConcluido is true. Only a new saída copies the header fields from the
                    // pedido.
                    if (param.Pedido.Saida.CodigoSaida is 0 || pedidoConcluido)
                    {
                        saida.RegistroPedido = param.Pedido.CodigoPedido;
                        saida.isAlimentare = param.Pedido.IsVellaVik;
                        saida.Entidade.CodigoEntidade = param.Pedido.Entidade.CodigoEntidade;
                        saida.isRetiradaEstabelecimento = param.Pedido.isRetiradaEstabelecimento;
                        saida.Entregador = param.Pedido.Entregador;
                        saida.RegistroPedidoZTR = param.Pedido.RegistroPedidoZTR;
                        saida.Troco = param.ValorTroco;

                        // The delivery time is copied only when it is set and not
                        // DateTime.MinValue, so an unset date does not replace the saída's own
                        // default.
                        if (param.Pedido.DataHoraEntrega != null && param.Pedido.DataHoraEntrega != DateTime.MinValue)
                            saida.DataHoraEntrega = (DateTime)param.Pedido.DataHoraEntrega;

                        if (param.NomeTabela == NomeTabelaComandas)
                        {
                            saida.TipoSaida = TipoSaida.Comanda;
                            saida.ValorTaxaGarcom = param.Pedido.ValorTaxaGarcom;
                            saida.CouvertArtistico = param.Pedido.ValorCouvertArtistico;
                        }
                        else if (param.NomeTabela == NomeTabelaDeliverys)
                        {
                            saida.TipoSaida = TipoSaida.Delivery;
                            saida.TaxaEntrega = param.Pedido.TaxaEntrega;
                        }
                    }
                    else
                    {
                        registroPedido = param.Pedido.Saida.CodigoSaida;
                    }
                }
                else if (param.NomeTabela == "PDV")
                {
                    saida.Entidade.CodigoEntidade = param.RegistroEntidadeConvenioPDV;
                    saida.TipoSaida = TipoSaida.PDV;
                }
                else
                    saida.TipoSaida = TipoSaida.Outros;
                #endregion

                // A new saída is saved only when no existing code was reused. Its auto-increment
                // code is read right away, because every saída item, insumo, conta and movement
                // below refers to it.
                if (registroPedido is 0)
                {
                    SaidasDAO.Gravar(saida, false);
                    saida.CodigoSaida = Connection.RecuperarAutoIncrement();
                    registroPedido = saida.CodigoSaida;
                }

                #region Atualizar Saida no Pedido
                if (param.TipoPedido == TipoPedido.Comandas || param.TipoPedido == TipoPedido.Deliverys)
                {
                    // The pedido is saved with the saída code, so a later finalization of the same
                    // pedido can find and reuse it.
                    param.Pedido.Saida.CodigoSaida = registroPedido;
                    PedidosDAO.Gravar(param.NomeTabela, param.Pedido, false);

                    if (Configuracao.isUtilizarAbatimentoDelivery && abatimentos.Count > 0)
                    {
                        decimal valoresTotais = abatimentos.Sum(x => x.ValorAbatido);
                        ultimoAbatimento = abatimentos.Last();

                        // When the abatimentos add up to exactly the pedido total and Texto
                        // mentions delivery or encomenda, the observation is rewritten as a final
                        // receipt using the last abatimento's value, formatted as currency in the
                        // current culture. Because param.Texto is also overwritten, later contas
                        // and movements carry this new text.
                        if (valoresTotais == param.Pedido.ValorTotal && (param.Texto.ToLower().Contains("delivery") || (param.Texto.ToLower().Contains("encomenda"))))
                        {
                            string modalidade = param.Texto.StartsWith("Delivery") ? "Delivery" : "Encomenda";
                            saida.Observacao = param.Texto = $"{modalidade} #{param.Pedido.CodigoPedido} Recebimento final ({ultimoAbatimento.ValorAbatido:C2}) na Data {DateTime.Now:dd/MM/yyyy HH:mm:ss}";
                        }
                        else
                            saida.Observacao = param.Texto;

                        // The last abatimento is linked to this saída only if it has no saída yet,
                        // so a second finalization does not move it.
                        if (ultimoAbatimento.Saida.CodigoSaida.Equals(0))
                            AbatimentosDAO.IncluirSaida(ultimoAbatimento.CodigoAbatimento, registroPedido);

                        SaidasDAO.AtualizarObservacaoSaida(registroPedido, saida.Observacao);
                    }

                    // When Texto mentions "comanda", any comanda abatimentos of the pedido are
                    // deleted once the saída is linked.
                    if (param.Texto.ToLower().Contains("comanda") && AbatimentosDAO.ListaAbatimentos(param.Pedido.CodigoPedido, TipoFinalizacao.Comanda).Count > 0)
                        AbatimentosDAO.Excluir(param.Pedido.CodigoPedido, (int)TipoFinalizacao.Comanda);
                }
                #endregion
            }

            // The saída discount split uses its own running total. Its divisor is the sum of
            // subtotals of all non-couvert items, including excluded ones, so it can differ from
            // the nota split above.
            decimal valorDistribuido = 0;
            decimal valorTotalValidos = param.Itens
                    .Where(x => !x.IsItemCouvert())
                    .Sum(x => x.Subtotal);

            bool isItensGraveSaida = false, isPedidoClienteMesaPay = false;

            // For deliveries, if the saída already has items they are not written again. When
            // there is more than one delivery abatimento, each new item's quantity is forced to
            // zero.
            if (param.TipoPedido == TipoPedido.Deliverys)
            {
                isItensGraveSaida = SaidasDAO.VerificarExistenciaSaidaItens(registroPedido);
                isPedidoClienteMesaPay = AbatimentosDAO.ListaAbatimentos(param.Pedido.CodigoPedido, TipoFinalizacao.Delivery).Count > 1;
            }

            foreach (Pedido.Item itemPedido in param.Itens)
            {
                // Items already linked to a nota, and excluded items, create no saída rows.
                // Excluded items still go through the pedido-item trimming further down.
                if (!itemPedido.IsExcluido && registroNotaFiscal is 0)
                {
                    Saida.Item item = new();

                    // Items whose name contains "recarga" get a recharge note. All others get the
                    // time they were sent plus the item's own observation.
                    var obsItem = itemPedido.Mercadoria.NomeMercadoria.ToLower().Contains("recarga")
                    ? $"Recarga efetuada em {itemPedido.DataHoraItem}"
                                    : $"Item enviado em {itemPedido.DataHoraItem} {itemPedido.Observacao}";

                    #region Carregar dados do Item
                    item.Saida.CodigoSaida = registroPedido;
                    item.Mercadoria.CodigoMercadoria = itemPedido.Mercadoria.CodigoMercadoria;
                    item.RegistroTamanho = itemPedido.Mercadoria.TamanhoPadrao.CodigoTamanho;
                    item.Preco = itemPedido.Preco;
                    item.PrecoCusto = itemPedido.PrecoCusto;
                    item.Quantidade = itemPedido.Quantidade;
                    item.Acrescimo = itemPedido.Acrescimo;
                    item.Usuario = itemPedido.Usuario;
                    item.Observacao = obsItem;
                    item.Acrescimo = itemPedido.Acrescimo;
                    // The saída subtotal is recomputed from quantity, price and surcharge, not
                    // copied from the pedido item.
                    item.Subtotal = item.Quantidade * item.Preco + item.Acrescimo;
                    item.Online = itemPedido.Online;

                    if (param.ValorDesconto > decimal.Zero)
                    {
                        // The last valid item is found by its position among non-excluded items,
                        // and it takes the remainder so the shares add up to the whole discount.
                        // For example, a discount of 9 over subtotals 50 and 40 gives 5.00 and
                        // then 4.00.
                        if (param.Itens.Where(i => !i.IsExcluido).ToList().IndexOf(itemPedido) != (qtdeItensValidos - 1))
                            item.Desconto = Math.Round(param.ValorDesconto / valorTotalValidos * item.Subtotal, 2);
                        else
                            item.Desconto = Math.Round(param.ValorDesconto - valorDistribuido, 2);

                        valorDistribuido += item.Desconto;
                    }

                    /* Caso esteja finalizando mas ele pediu os itens do pai de novo e por isso veio com a mesma quantidade por isso agora zerar a quantidade que já está gravada na saida anterior */
                    if (isPedidoClienteMesaPay)
                        item.Quantidade = decimal.Zero;
                    #endregion

                    #region Gravar dados na NotaFiscal
                    // When NFCe emission is on for this call, the saída item gets the nota code
                    // and the nota line number that was stored on the pedido item during emission.
                    if (param.IsEmitirNFCe && Configuracao.isUtilizarNFCe)
                    {
                        item.RegistroNotaFiscal = notaFiscal.CodigoNotaFiscal;
                        item.RegistroItemNotaFiscal = itemPedido.RegistroItemNotaFiscal;
                    }
                    #endregion

                    if (!isItensGraveSaida)
                    {
                        // The complement, observation and component rows are keyed by the saída
                        // code and item.CodigoItem, so they are written only after the item
                        // itself.
                        SaidasDAO.GravarItem(item, false);
                        SaidasDAO.GravarItensComplementos(itemPedido.Complementos, item.Saida.CodigoSaida, item.CodigoItem, itemPedido.Mercadoria.CodigoMercadoria);
                        SaidasDAO.GravarItensObservacoes(itemPedido.Observacoes, item.Saida.CodigoSaida, item.CodigoItem, itemPedido.Mercadoria.CodigoMercadoria);
                        SaidasDAO.GravarItensMercadorias(itemPedido.Mercadorias, item.Saida.CodigoSaida, item.CodigoItem);
                    }

                    #region Insumos
                    // Consumption comes from the ficha técnica of the mercadoria and of each
                    // component mercadoria, all at the item's size. Each insumo becomes its own
                    // saída row that points to the parent item.
                    List<Mercadoria> insumos = MercadoriasDAO.ListarFichaTecnicaPorMercadoria(item.Mercadoria.CodigoMercadoria, item.RegistroTamanho);

                    if (itemPedido.Mercadorias.Count > 0)
                    {
                        foreach (Mercadoria mercadoria in itemPedido.Mercadorias)
                            insumos.AddRange(MercadoriasDAO.ListarFichaTecnicaPorMercadoria(mercadoria.CodigoMercadoria, item.RegistroTamanho));
                    }

                    foreach (Domain.Entities.Cadastros.Mercadoria insumo in insumos)
                    {
                        Saida.Item itemInsumo = new()
                        {
                            Saida = { CodigoSaida = registroPedido },
                            Mercadoria = { CodigoMercadoria = insumo.CodigoMercadoria },
                            RegistroTamanho = insumo.RegistroTamanhoInsumo,
                            Usuario = itemPedido.Usuario,
                            RegistroItem = item.CodigoItem,
                            Observacao = "Insumo da mercadoria " + itemPedido.NomeMercadoriaAgrupamento,
                            Quantidade = Math.Round(insumo.Quantidade * itemPedido.Quantidade / (itemPedido.Mercadorias.Count + 1), 5),
                        };

                        SaidasDAO.GravarItem(itemInsumo, false);
                    }
                    #endregion
                    #region Geração Itens Saída
                    // Pedido items that have no RegistroPedido take the saída item code and the
                    // saída code, and these values form the key used when trimming the item below.
                    if (itemPedido.RegistroPedido is 0)
                    {
                        itemPedido.CodigoItem = item.CodigoItem;
                        itemPedido.RegistroPedido = registroPedido;
                    }

                    itensSaida.Add(item);
                    #endregion
                }

                #region Geração Itens Pedido
                if (param.TipoPedido == TipoPedido.Comandas || param.TipoPedido == TipoPedido.Deliverys)
                {
                    // Item trimming runs whenever the caller asks for it, even for excluded items
                    // and for pedidos that already had a nota.
                    if (param.IsExcluirItensPedido)
                    {
                        itemPedido.IsMarcado = false;
                        Dictionary<string, object> chaveExterna = new();

                        if (param.NomeTabela.Equals(PedidosDAO.NomeTabelaComandas))
                            chaveExterna.Add("RegistroComanda", itemPedido.RegistroPedido);
                        else if (param.NomeTabela.Equals(PedidosDAO.NomeTabelaDeliverys))
                            chaveExterna.Add("RegistroDelivery", itemPedido.RegistroPedido);

                        chaveExterna.Add("CodigoItem", itemPedido.CodigoItem);

                        // If only part of the earlier quantity was finalized, the stored item is
                        // rewritten with what is left. For example, QuantidadeAnterior 5 and
                        // Quantidade 3 leave 2, and the surcharge is reduced the same way.
                        // Otherwise the item row is deleted.
                        if (itemPedido.QuantidadeAnterior > itemPedido.Quantidade)
                        {
                            Dictionary<string, object> parametros = new()
                            {
                                { "Quantidade", itemPedido.QuantidadeAnterior - itemPedido.Quantidade },
                                { "Acrescimo", itemPedido.AcrescimoAnterior - itemPedido.Acrescimo }
                            };

                            Connection.GravarRegistro(param.NomeTabela + "Itens", chaveExterna, parametros);
                        }
                        else
                            ExcluirItem(param.NomeTabela, itemPedido);
                    }
                }
                #endregion
            }

            #region Geração Formas de Pagamento e gravar saída
            // Financial entries are skipped for pedidos that already had a nota, so a repeated
            // finalization does not post the same receipts twice.
            if (registroNotaFiscal is 0)
            {
                foreach (FormaPagamento formaPagamento in param.FormasPagamento)
                {
                    // A convênio payment becomes a receivable account instead of a cash movement.
                    // The continue skips the movement for this form.
                    if (formaPagamento.isConvenio)
                    {
                        // With no caixa history given, the convênio account uses the history of
                        // the open caixa for the user's default caixa.
                        if (param.RegistroCaixaHistoricoPadrao.Equals(0))
                            param.RegistroCaixaHistoricoPadrao = CaixasDAO.RecuperarHistoricoCaixaAberto(Domain.Entities.Parametros.Usuario.CaixaPadrao.CodigoCaixa).CodigoCaixaHistorico;

                        Conta contaConvenio = new()
                        {
                            TipoConta = ContaMin.Tipo.Receber,
                            Valor = formaPagamento.Valor,
                            DataConta = DateTime.Now,
                            DataVencimento = DateTime.Now,
                            Observacao = param.Texto,
                            isPodeEditar = false,
                            Saida = new() { CodigoSaida = registroPedido },
                            RegistroCaixaHistorico = param.RegistroCaixaHistoricoPadrao
                        };

                        // The PDV convênio entity is applied first, but a pedido's own entity
                        // replaces it when a pedido is present.
                        if (param.RegistroEntidadeConvenioPDV != 0)
                            contaConvenio.Entidade.CodigoEntidade = param.RegistroEntidadeConvenioPDV;

                        if (param.Pedido is not null)
                            contaConvenio.Entidade.CodigoEntidade = param.Pedido.Entidade.CodigoEntidade;

                        // The plan is found by name "venda convênio", ignoring case; when it is
                        // missing or has code 0, PlanosContasDAO creates one.
                        PlanoConta? planoConvenio = PlanosContasDAO.Listar().FirstOrDefault(p => p.NomePlanoConta.Equals("venda convênio", StringComparison.InvariantCultureIgnoreCase));
                        if (planoConvenio is null || planoConvenio.CodigoPlanoConta is 0)
                            planoConvenio = PlanosContasDAO.CriarPlanoConvenio();

                        contaConvenio.PlanoConta = planoConvenio;
                        ContasDAO.Gravar(contaConvenio);
                        continue;
                    }

                    // Non-convênio receipts fall back to the user's default caixa history, and
                    // that value stays in param for the remaining forms.
                    if (param.RegistroCaixaHistoricoPadrao.Equals(0))
                        param.RegistroCaixaHistoricoPadrao = Domain.Entities.Parametros.Usuario.CaixaHistoricoPadrao.CodigoCaixaHistorico;

                    #region Gravar Lucro
                    decimal lucroLiquido = decimal.Zero;
                    List<Domain.Entities.Vendas.Pedido.Item> listaItensComPreco = param.Itens
                        .Where(x => !x.IsItemCouvert() && x.PrecoCusto > decimal.Zero && x.PrecoCusto != x.Preco)
                        .ToList();

                    // Profits are read per item of the saída object built in this call. They are
                    // summed only when some non-couvert item has a cost price above zero that
                    // differs from its sale price. The same total goes on every movement.
                    List<decimal> listaLucrosCalculados = SaidasDAO.ListarLucrosItem(saida.CodigoSaida);

                    // Verifica se a soma dos Preco dos itens é maior que zero
                    if (listaItensComPreco.Sum(x => x.PrecoCusto) > decimal.Zero && listaLucrosCalculados.Count > 0)
                    {
                        // Soma todos os itens da lista
                        lucroLiquido = listaLucrosCalculados.Sum();
                    }
                    #endregion

                    //Verificar se o pagamento usa maquininha, a mesma foi cadastrada em Operadoras e esta associada com a forma de pagamento
                    OperadorasDAO.Listar();
                    // The acquirer is looked up by the payment form's CNPJ; when none is found,
                    // the movement gets 0.
                    int regCredenciadora = CredenciadorasDAO.Recuperar(formaPagamento.CnpjCredenciadora)?.CodigoCredenciadora ?? 0;

                    /* Criando receitas para formas de pagamento */
                    Movimentacao movimentacao = new()
                    {
                        FormaPagamento = new() { CodigoFormaPagamento = formaPagamento.CodigoFormaPagamento },
                        CaixaHistorico = new() { CodigoCaixaHistorico = param.RegistroCaixaHistoricoPadrao },
                        TipoMovimentacao = (int)Movimentacao.Tipo.Receita,
                        Observacao = param.Texto,
                        Valor = formaPagamento.Valor,
                        LucroLiquido = lucroLiquido,
                        Saida = new() { CodigoSaida = registroPedido },
                        TaxaCredenciadora = param.Pedido?.TaxaCredenciadora ?? 0,
                        RegistroCredenciadora = regCredenciadora
                    };

                    // Change is subtracted only from a "dinheiro" form and only when it does not
                    // exceed the payment. Cash 100 with troco 15 is posted as 85; troco 120 leaves
                    // it at 100.
                    if (formaPagamento.NomeFormaPagamento.ToLower().StartsWith("dinheiro") && param.ValorTroco <= movimentacao.Valor)
                        movimentacao.Valor -= param.ValorTroco;

                    CaixasDAO.GravarMovimentacao(movimentacao, false);
                }
            }
            #endregion
            //Excluir venda convenio do abatimento depois de finalizado
            if ((ultimoAbatimento?.CodigoAbatimento > 0 && param.Texto.ToLower().Contains("comanda")) || abatimentos.Any(x => x.isConcluido))
                AbatimentosDAO.Excluir(param.Pedido.CodigoPedido, (int)(param.TipoPedido == TipoPedido.Deliverys ? TipoFinalizacao.Delivery : TipoFinalizacao.Comanda));
            #endregion
            // The tuple is (0, empty, 0) when no NFCe was sent in this call, even though the saída
            // and movements may have been written.
            return retorno;
        }
        #endregion
    }
}
