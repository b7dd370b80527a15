/*
 * Builds plain-text documents for sales and cash-register work and sends them to system printers
 * through System.Drawing.Printing: cash reconciliations, comanda slips, tickets, order
 * conferences, NFC-e DANFE copies, authentication QR codes and printer tests. The printing methods
 * read data from the Repository DAOs and Parametros.Configuracao. They lay out lines in a
 * StringBuilder through the two FormatarTexto overloads and the Alinhar helpers, then pass the
 * text to ImprimirImpressora. ImprimirImpressora orders jobs through the static
 * FilaImpressao/IsImprimindo pair, stores the text in the static DadosImpressao and calls Print.
 * The PrintPage handler draws that text and any tagged QR code. ImprimirConferencia and
 * PercorrerItensImpressao share the static ValorTotal, so it must be reset before items are
 * walked.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Vendas;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Item = Advanced.Domain.Entities.Vendas.Pedido.Item;

namespace Advanced.Functions.Impressao
{
    /// <summary>
    /// Static-only printing class: all state lives in static members, so every caller in the
    /// process shares the print queue, the pending print text and the conference total.
    /// </summary>
    public class Impressao
    {
        /// <summary>
        /// Running conference total. ImprimirConferencia resets it to 0, PercorrerItensImpressao
        /// adds each merged item's Subtotal, and ImprimirConferencia then adjusts and overwrites it
        /// before printing TOTAL A PAGAR. Being static, its value carries over between calls until
        /// it is reset.
        /// </summary>
        static decimal ValorTotal = 0;
        /// <summary>
        /// True while a queued job in ImprimirImpressora is printing; waiting jobs loop until it
        /// turns false, and the finally block of ImprimirImpressora clears it.
        /// </summary>
        public static bool IsImprimindo { get; set; } = false;
        /// <summary>
        /// Numbers of the queued jobs waiting in ImprimirImpressora. Each job draws a random number
        /// not already present, and the job holding the smallest number goes next, so order follows
        /// the drawn numbers rather than arrival. The list is also the lock object guarding itself
        /// and IsImprimindo.
        /// </summary>
        public static List<int> FilaImpressao { get; set; } = new List<int>();
        /// <summary>
        /// Hand-off from ImprimirImpressora to PrintDocument_PrintPage: Item1 is the text to draw
        /// (uppercased when requested), Item2 the font name and Item3 the font size.
        /// PrintDocument_PrintPage resets it to empty values in its finally block after drawing.
        /// </summary>
        private static Tuple<string, string, int> DadosImpressao { get; set; } = new Tuple<string, string, int>(string.Empty, string.Empty, 0);
        /// <summary>
        /// Error message of the last RealizarImpressoesPedidos call; cleared at the start of each
        /// call and returned at its end.
        /// </summary>
        private static string StrErros { get; set; } = string.Empty;

        #region "Geral"

        /// <summary>
        /// Imprimir conferencia de caixa por periodo
        /// </summary>
        /// <param name="dataInicial"></param>
        /// <param name="dataFinal"></param>
        /// <param name="codigoImpressora"></param>
        /// <returns></returns>
        public static string ImprimirConferenciaPeriodoCaixas(DateTime dataInicial, DateTime dataFinal, int codigoImpressora) 
        {
            // Stays empty on success; on any exception it receives the exception message, which is
            // what the method returns.
            string erros = string.Empty;
            try
            {
                // Sum of SaldoFinal − SaldoInicial over every history printed in the period,
                // across all caixas; e.g. two histories with profits 300 and −50 give 250.
                decimal valorLucroPeriodoTotal = 0;
                StringBuilder stringBuilder = new StringBuilder();

                // The column count of this printer drives every separator, centring and wrap width
                // below.
                Domain.Entities.Cadastros.Impressora impressora = Repository.ImpressorasDAO.Recuperar(codigoImpressora);

                // Calls without the printer argument add no markers; the overload that takes the
                // printer adds the model-specific bold and expanded markers around the text.
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                FormatarTexto(impressora, ref stringBuilder, "CONFERÊNCIA POR PERÍODO DOS CAIXAS", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                FormatarTexto(ref stringBuilder, $"{dataInicial.ToShortDateString()} à {dataFinal.ToShortDateString()}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, $"IMPRESSO EM {DateTime.Now}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));

                // The histories of each caixa are queried separately; a caixa with no history in
                // the date range is skipped entirely, so no title is printed for it.
                foreach (CaixaMin caixa in Repository.Financeiro.CaixasDAO.ListarMin())
                {
                    List<Domain.Entities.Financeiro.Caixa.Historico> historicos = Repository.Financeiro.CaixasDAO.ListarHistoricosPeriodoPorCaixa(dataInicial, dataFinal, caixa.CodigoCaixa);
                    if (historicos.Count > 0)
                    {
                        // Each caixa with history gets a bold, expanded title; on Rongta-style
                        // printers the expanded marker also halves the wrap width.
                        FormatarTexto(impressora, ref stringBuilder, caixa.NomeCaixa, impressora.QuantidadeColunas, TipoFormatacao.Center, true, true);
                        FormatarTexto(ref stringBuilder, new string(' ', impressora.QuantidadeColunas));
                        
                        foreach (Domain.Entities.Financeiro.Caixa.Historico historico in historicos)
                        {
                            // Profit of one opening/closing cycle, e.g. SaldoInicial 200 and
                            // SaldoFinal 500 give 300; a negative result is printed as it is.
                            decimal valorLucroPeriodoCaixa = historico.SaldoFinal - historico.SaldoInicial;
                            valorLucroPeriodoTotal += valorLucroPeriodoCaixa;

                            // Each history becomes one block: period in bold, opening and closing
                            // balances, its profit in bold, then a blank line.
                            FormatarTexto(impressora, ref stringBuilder, $"{historico.DataHoraAbertura} - {historico.DataHoraFechamento}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                            FormatarTexto(ref stringBuilder, "SALDO INICIAL CAIXA: " + historico.SaldoInicial.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                            FormatarTexto(ref stringBuilder, "SALDO FINAL CAIXA: " + historico.SaldoFinal.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                            FormatarTexto(impressora, ref stringBuilder, "LUCRO: " + valorLucroPeriodoCaixa.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                            FormatarTexto(ref stringBuilder, new string(' ', impressora.QuantidadeColunas));
                        }
                    }
                }

                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                // Grand total of all printed histories, placed after the last block between two
                // separators.
                FormatarTexto(impressora, ref stringBuilder, "LUCRO TOTAL DO PERÍODO: " + valorLucroPeriodoTotal.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));

                // Uppercases the whole text, accents included, and goes through the print queue
                // because isVerificarImprimindo keeps its default true.
                ImprimirImpressora(impressora, stringBuilder, guilhotina: 1, isImprimirSemSplit: false, isImprimirMaiusculo: true);
            }
            catch (Exception ex)
            {
                erros = ex.Message;
                // The exception is handed to Auxiliar.RecuperarErro, and its message is still
                // returned to the caller instead of being rethrown.
                Auxiliar.RecuperarErro(ex);
            }

            return erros;
        }

        /// <summary>
        /// Imprimir conferencia de caixa
        /// </summary>
        /// <param name="historico"></param>
        /// <param name="tipo"></param>
        /// <param name="codigoImpressora"></param>
        /// <returns></returns>
        public static string ImprimirConferenciaCaixa(Domain.Entities.Financeiro.Caixa.Historico historico, int tipo, int codigoImpressora)
        {
            string erros = string.Empty;
            try
            {
                Domain.Entities.Cadastros.Impressora impressora = Repository.ImpressorasDAO.Recuperar(codigoImpressora);
                StringBuilder stringBuilder = new StringBuilder();

                // Movements of direction 1 (entries) grouped by payment form for this cash
                // history; the entry total and the total for payment-form code 1 are summed from
                // this list.
                List<Domain.Entities.Financeiro.Caixa.Movimentacao> listaMovimentacoesEntrada = Repository.Financeiro.CaixasDAO.ListarFormasPagamentoPorCaixaHistorico(historico.CodigoCaixaHistorico, 1);
                decimal valorTotalEntradas = listaMovimentacoesEntrada.Sum(e => e.Valor);
                // Only movements whose payment form has code 1 go into the ...Dinheiro totals used
                // for the SALDO FINAL DINHEIRO line.
                decimal valorTotalEntradasDinheiro = listaMovimentacoesEntrada.Where(e => e.FormaPagamento.CodigoFormaPagamento == 1).Sum(e => e.Valor);

                // Total discount on the orders linked to this cash history; it is printed only
                // when above zero.
                decimal valorTotalDesconto = Repository.Vendas.PedidosDAO.ObterTotalDescontos(historico.CodigoCaixaHistorico);

                List<Domain.Entities.Financeiro.Caixa.Movimentacao> listaMovimentacoesSaida = Repository.Financeiro.CaixasDAO.ListarFormasPagamentoPorCaixaHistorico(historico.CodigoCaixaHistorico,2);
                // Stock exits of this cash history, used only at the end to sum couvert and
                // waiter-fee values.
                List<Domain.Entities.Estoque.Saida> list = Repository.Estoque.SaidasDAO.ListarServicosSaida(historico.CodigoCaixaHistorico);
                decimal valorTotalSaidas = listaMovimentacoesSaida.Sum(e => e.Valor);
                decimal valorTotalSaidasDinheiro = listaMovimentacoesSaida.Where(e => e.FormaPagamento.CodigoFormaPagamento == 1).Sum(e => e.Valor);
                // Overwrites SaldoFinal on the historico object passed in, so the caller sees the
                // recomputed balance after the call. Example: SaldoInicial 100, entries 250 and
                // exits 30 give 320.
                historico.SaldoFinal = (historico.SaldoInicial + valorTotalEntradas) - valorTotalSaidas;
                // Same formula restricted to payment-form code 1: with 80 of the entries and 10 of
                // the exits in code 1, 100 + 80 − 10 = 170.
                decimal valorSaldoFinalDinheiro = (historico.SaldoInicial + valorTotalEntradasDinheiro) - valorTotalSaidasDinheiro;

                // An unclosed history has DataHoraFechamento equal to DateTime.MinValue and prints
                // N/A instead of that date.
                string data = historico.DataHoraFechamento == DateTime.MinValue ? "N/A" : $"{historico.DataHoraFechamento}";

                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                FormatarTexto(impressora, ref stringBuilder, "CONFERÊNCIA DE CAIXA", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                // Two half-width columns: the caixa name padded right in the left half and the
                // current time padded left in the right half; with 48 columns each half is 24
                // characters. No column count is passed, so the line is appended without wrapping.
                FormatarTexto(ref stringBuilder, $"{AlinharEsquerda(historico.Caixa.NomeCaixa, impressora.QuantidadeColunas / 2)}{AlinharDireita($"{DateTime.Now}", impressora.QuantidadeColunas / 2)}");
                // The attendant is the logged-in user from Parametros, not a value stored on the
                // history.
                FormatarTexto(ref stringBuilder, $"ATENDENTE: {Parametros.Usuario.NomeUsuario}", impressora.QuantidadeColunas);
                FormatarTexto(ref stringBuilder, $"ABERTURA: {historico.DataHoraAbertura}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, $"FECHAMENTO: {data}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, "SALDO INICIAL CAIXA: " + historico.SaldoInicial.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, "SALDO FINAL CAIXA: " + historico.SaldoFinal.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, "SALDO FINAL DINHEIRO: " + valorSaldoFinalDinheiro.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                if (valorTotalDesconto > 0)
                {
                    FormatarTexto(ref stringBuilder, "TOTAL DESCONTOS: " + valorTotalDesconto.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                }
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));

                // tipo selects the detail section: Consumo prints totals per payment form plus the
                // convênio totals, Conferencia prints every movement with its note. Any other
                // value prints neither and goes straight to the per-channel totals.
                if (tipo == (int)TipoConferencia.Consumo)
                {
                    decimal totalVendasConvenio = Repository.Financeiro.ContasDAO.ObterTotalVendasConvenios(historico.CodigoCaixaHistorico);
                    decimal totalRecebimentosConvenio = Repository.Financeiro.ContasDAO.ObterTotalRecebimentosConvenios(historico.CodigoCaixaHistorico);

                    // Imprimir as formas de pagamento para Entradas
                    listaMovimentacoesEntrada = Repository.Financeiro.CaixasDAO.ListarFormasPagamentoPorCaixaHistoricoEntradas(historico.CodigoCaixaHistorico, 1);
                    // listaMovimentacoesEntrada was just reloaded by
                    // ListarFormasPagamentoPorCaixaHistoricoEntradas; the TOTAL line below still
                    // prints valorTotalEntradas, which was summed from the list loaded at the
                    // start.
                    if (listaMovimentacoesEntrada.Count > 0)
                    {
                        FormatarTexto(impressora, ref stringBuilder, "ENTRADAS", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                        foreach (Domain.Entities.Financeiro.Caixa.Movimentacao movimento in listaMovimentacoesEntrada)
                        {
                            // Each line reads payment-form name, sign and pt-BR currency value,
                            // centred and wrapped to the column count.
                            FormatarTexto(ref stringBuilder, movimento.FormaPagamento.NomeFormaPagamento + " +" + movimento.Valor.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                        }
                        FormatarTexto(impressora, ref stringBuilder, "TOTAL +" + valorTotalEntradas.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                        FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                    }

                    // Imprimir Saídas - Formas de Pagamento
                    if (listaMovimentacoesSaida.Count > 0)
                    {
                        // Exits reuse the list loaded at the start, so this section is skipped
                        // when that list is empty.
                        FormatarTexto(impressora, ref stringBuilder, "SAÍDAS", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                        foreach (Domain.Entities.Financeiro.Caixa.Movimentacao movimento in listaMovimentacoesSaida)
                        {
                            FormatarTexto(ref stringBuilder, movimento.FormaPagamento.NomeFormaPagamento + " -" + movimento.Valor.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                        }
                        FormatarTexto(impressora, ref stringBuilder, "TOTAL -" + valorTotalSaidas.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                        FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                    }

                    // The convênio totals are printed even when zero, unlike the discount line
                    // above.
                    FormatarTexto(ref stringBuilder, "TOTAL VENDAS CONVÊNIO: " + totalVendasConvenio.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                    FormatarTexto(ref stringBuilder, "TOTAL RECEBIMENTOS CONVÊNIO: " + totalRecebimentosConvenio.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);

                    FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                }
                else if (tipo == (int)TipoConferencia.Conferencia)
                {
                    // Imprimir as formas de recebimento completas
                    List<Domain.Entities.Financeiro.Caixa.Movimentacao> listaMovimentacoes = Repository.Financeiro.CaixasDAO.ListarMovimentacoesPorCaixaHistorico(historico.CodigoCaixaHistorico);
                    // Direction code 1 marks entries and 2 exits in the full movement list;
                    // movements with any other code are not printed in this branch.
                    listaMovimentacoesEntrada = listaMovimentacoes.Where(m => m.TipoMovimentacao == 1).ToList();
                    listaMovimentacoesSaida = listaMovimentacoes.Where(m => m.TipoMovimentacao == 2).ToList();

                    if (listaMovimentacoesEntrada.Count > 0)
                    {
                        FormatarTexto(impressora, ref stringBuilder, "ENTRADAS", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                        foreach (Domain.Entities.Financeiro.Caixa.Movimentacao movimento in listaMovimentacoesEntrada)
                        {
                            // Each movement takes two centred lines: its note with the
                            // payment-form name in parentheses, then the signed amount.
                            FormatarTexto(ref stringBuilder, $"{movimento.Observacao} ({movimento.FormaPagamento.NomeFormaPagamento})"
                                , impressora.QuantidadeColunas, TipoFormatacao.Center);
                            FormatarTexto(ref stringBuilder, "+" + movimento.Valor.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                        }
                        FormatarTexto(impressora, ref stringBuilder, "TOTAL +" + valorTotalEntradas.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                        FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                    }

                    // Imprimir Saídas - Formas de Pagamento
                    if (listaMovimentacoesSaida.Count > 0)
                    {
                        FormatarTexto(impressora, ref stringBuilder, "SAÍDAS", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                        foreach (Domain.Entities.Financeiro.Caixa.Movimentacao movimento in listaMovimentacoesSaida)
                        {
                            FormatarTexto(ref stringBuilder, $"{movimento.Observacao} ({movimento.FormaPagamento.NomeFormaPagamento})", impressora.QuantidadeColunas, TipoFormatacao.Center);
                            FormatarTexto(ref stringBuilder, "-" + movimento.Valor.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                        }
                        FormatarTexto(impressora, ref stringBuilder, "TOTAL -" + valorTotalSaidas.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);
                        FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                    }
                }

                // Imprimir os valores de tipos de pagamento dos recebimentos
                var listaValoresPorCaixaHistorico = Repository.Financeiro.CaixasDAO.ListarValoresPorCaixaHistorico(historico.CodigoCaixaHistorico);
                // The four tuple items are printed in order as comandas, deliveries, tickets and
                // others; all four lines appear even when zero.
                FormatarTexto(ref stringBuilder, "COMANDAS: " + listaValoresPorCaixaHistorico.Item1.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, "DELIVERYS: " + listaValoresPorCaixaHistorico.Item2.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, "TICKETS: " + listaValoresPorCaixaHistorico.Item3.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, "OUTROS: " + listaValoresPorCaixaHistorico.Item4.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")), impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));

                // The SERVIÇOS section appears only when the couvert total or the waiter-fee total
                // is positive, and each of its two lines only when its own total is positive.
                if (list.Sum(x => x.CouvertArtistico) > 0 || list.Sum(x => x.ValorTaxaGarcom) > 0)
                {
                    FormatarTexto(impressora, ref stringBuilder, "SERVIÇOS", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);

                    var valorCouvert = list.Sum(x => x.CouvertArtistico);
                    var valorTaxaServico = list.Sum(x => x.ValorTaxaGarcom);

                    if (valorCouvert > 0) FormatarTexto(ref stringBuilder, $"COUVERT ARTÍSTICO: {valorCouvert.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                    if (valorTaxaServico > 0) FormatarTexto(ref stringBuilder, $"TAXA SERVIÇOS: {valorTaxaServico.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                }

                // Printed uppercase through the queue, like the period report.
                ImprimirImpressora(impressora, stringBuilder, guilhotina: 1, isImprimirSemSplit: false,  isImprimirMaiusculo: true);
            }
            catch (Exception ex)
            {
                erros = ex.Message;
                Auxiliar.RecuperarErro(ex);
            }

            return erros;
        }

        /// <summary>
        /// Prints one paper ticket per unit of each item. With an empty sequence it falls back to
        /// the stock-exit tickets not yet printed and returns an empty string when there are none.
        /// An ESC/POS printer sends every item to ImpressaoTicketPadrao at once; any other model
        /// builds one text ticket per unit and prints and confirms it through ImprimirItensPedido.
        /// </summary>
        public static string ImprimirTickets(IEnumerable<Item> itens)
        {
            string erros = string.Empty;

            // Starts as the caller's items and is replaced by the pending ones only when the
            // caller passed none.
            IEnumerable<Item> itensTickets = itens;
            try
            {
                if (!itens.Any())
                {
                    List<Item> itensTicketsNaoImpressos = Repository.Estoque.SaidasDAO.ListarItensTicketsNaoImpressos();
                    if (!itensTicketsNaoImpressos.Any())
                    {
                        return erros;
                    }

                    itensTickets = itensTicketsNaoImpressos;
                }

                // Obtendo o código da impressora para ticket do usuário com base no primeiro item disponível
                var codigoImpressoraTicket = Repository.Cadastros.UsuariosDAO.Recuperar(itensTickets.First().Usuario.CodigoUsuario).ImpressoraTicket.CodigoImpressora;
                // The printer of the first item's user decides the ESC/POS branch; First() cannot
                // fail here because both paths above leave at least one item.
                Domain.Entities.Cadastros.Impressora impressoraObtida = Repository.ImpressorasDAO.Recuperar(codigoImpressoraTicket);

                // Se o modelo da impressora for ESC/POS, apenas uma impressão será feita
                if (impressoraObtida.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.ESCPOS)
                {
                    ImpressaoTicketPadrao(3, itensTickets, impressoraObtida);
                }
                else
                {
                    foreach (Item item in itensTickets)
                    {
                        // Items without a user (code 0) have no ticket printer to look up and are
                        // skipped.
                        if (item.Usuario.CodigoUsuario == 0) continue;

                        var codigoImpressoraTicketUsuario = Repository.Cadastros.UsuariosDAO.Recuperar(item.Usuario.CodigoUsuario).ImpressoraTicket.CodigoImpressora;
                        impressoraObtida = Repository.ImpressorasDAO.Recuperar(codigoImpressoraTicketUsuario);

                        // The int counter is compared with a decimal quantity: 3 prints three
                        // tickets, 2.5 prints two (1 and 2 pass, 3 does not), and 0 or less prints
                        // none.
                        for (int quantidadeTicketImpressao = 1; quantidadeTicketImpressao <= item.Quantidade; quantidadeTicketImpressao++)
                        {
                            // A fresh builder per ticket, so each physical ticket is a separate
                            // print job.
                            StringBuilder stringBuilder = new StringBuilder();

                            // The configured ticket password, when set, heads the ticket in bold
                            // expanded text.
                            if (!string.IsNullOrWhiteSpace(Parametros.Configuracao.SenhaTickets))
                            {
                                FormatarTexto(impressoraObtida, ref stringBuilder, Parametros.Configuracao.SenhaTickets ?? "", impressoraObtida.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);
                            }

                            FormatarTexto(impressoraObtida, ref stringBuilder, Parametros.Configuracao.NomeCliente, impressoraObtida.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);

                            // A 14-character CpfCnpjCliente is labelled CNPJ and any other length
                            // CPF; the value itself is printed as stored, without a mask.
                            FormatarTexto(impressoraObtida, ref stringBuilder, (Parametros.Configuracao.CpfCnpjCliente.Length == 14 ? "CNPJ" : "CPF") + $": " +
                                $"{Parametros.Configuracao.CpfCnpjCliente}", impressoraObtida.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);

                            FormatarTexto(ref stringBuilder, $"IMPRESSO EM {DateTime.Now}", impressoraObtida.QuantidadeColunas, TipoFormatacao.Center);
                            FormatarTexto(ref stringBuilder, "SOMENTE VÁLIDO PARA ESSE DIA", impressoraObtida.QuantidadeColunas, TipoFormatacao.Center);
                            FormatarTexto(ref stringBuilder, string.Empty, impressoraObtida.QuantidadeColunas);

                            FormatarTexto(impressoraObtida, ref stringBuilder, item.NomeMercadoriaAgrupamento, impressoraObtida.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);

                            // tipo 3 makes ImprimirItensPedido print this text and, on success,
                            // mark just this item as printed in the stock exits, once per ticket
                            // copy.
                            ImprimirItensPedido(impressoraObtida, stringBuilder, 3, new List<Item> { item }, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                erros = ex.Message;
                Auxiliar.RecuperarErro(ex);
            }

            return erros;
        }

        private static void ImpressaoTicketPadrao(int tipo, IEnumerable<Item> itens, Domain.Entities.Cadastros.Impressora imp)
        {
        }

        #endregion

        #region Imprimir Autenticação do Fiscal

        /// <summary>
        /// Imprimir autenticação do cupom fiscal
        /// </summary>
        /// <param name="imp"></param>
        /// <param name="autenticacao"></param>
        /// <returns></returns>
        public static string ImprimirAutenticacaoImpressora(Domain.Entities.Cadastros.Impressora imp, string autenticacao)
        {
            string erros = string.Empty;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                // PrintDocument_PrintPage searches for these <ce><qrcode> tags and draws the text
                // between them as a QR image instead of as text.
                stringBuilder.AppendLine($"<ce><qrcode>{autenticacao}</qrcode></ce>");

                // isImprimirMaiusculo is false so the QR content keeps its case; uppercasing would
                // change the encoded data.
                ImprimirImpressora(imp, stringBuilder, guilhotina: 1, autenticaoQRCode: autenticacao, isImprimirMaiusculo: false);
            }
            catch (Exception ex)
            {
                erros = ex.Message;
                Auxiliar.RecuperarErro(ex);
            }

            return erros;
        }

        /// <summary>
        /// Testar impressora
        /// </summary>
        /// <param name="imp"></param>
        /// <returns></returns>
        public static string TestarImpressora(Domain.Entities.Cadastros.Impressora imp, bool isConfigurarSinalSonoro = false)
        {
            string erros = string.Empty;

            Random r = new Random();
            // Random test number printed on the page so a printout can be matched to the attempt;
            // Random.Next excludes MAX_RANDOM_IMPRESSAO.
            int randomImpressao = r.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);

            try
            {
                StringBuilder stringBuilder = new StringBuilder();

                FormatarTexto(ref stringBuilder, new string('-', imp.QuantidadeColunas));
                FormatarTexto(ref stringBuilder, "TESTE DE IMPRESSÃO", imp.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, $"Impressora: {imp.NomeImpressora}", imp.QuantidadeColunas);
                FormatarTexto(ref stringBuilder, $"Porta: {imp.PortaImpressora}", imp.QuantidadeColunas);
                FormatarTexto(ref stringBuilder, $"Número do teste: {randomImpressao}", imp.QuantidadeColunas);
                FormatarTexto(ref stringBuilder, new string('-', imp.QuantidadeColunas));

                // isImprimirMaiusculo keeps its default true, so the printer name and port print
                // uppercased.
                ImprimirImpressora(imp, stringBuilder, guilhotina: 1);
            }
            catch (Exception ex)
            {
                erros = ex.Message;
                Auxiliar.RecuperarErro(ex);
            }

            return erros;
        }

        #endregion

        #region Imprimir Comandas

        /// <summary>
        /// Imprimir comanda
        /// </summary>
        /// <param name="codigoComanda"></param>
        /// <param name="data"></param>
        /// <param name="codigoImpressora"></param>
        /// <param name="peso"></param>
        /// <param name="preco"></param>
        /// <returns></returns>
        public static string ImprimirComanda(int codigoComanda, DateTime data, int codigoImpressora, decimal peso = 0, decimal preco = 0)
        {
            string erros = string.Empty;

            try
            {
                // Realiza-se uma validação verificando se o CodigoImpressora foi passado como parâmetro
                // Caso for 0, irá usar a impressora que estará nos parâmetros para imprimir
                if (codigoImpressora == 0)
                {
                    codigoImpressora = Parametros.Configuracao.ImpressoraComandas.CodigoImpressora;
                }

                // Caso a impressora de comandas não tenha sido configurada, não manda imprimir
                if (codigoImpressora == 0)
                {
                    // With no printer at all the method returns an empty string, the same value a
                    // successful print returns.
                    return string.Empty;
                }

                Domain.Entities.Cadastros.Impressora impressoraComanda = Repository.ImpressorasDAO.Recuperar(codigoImpressora);

                StringBuilder stringBuilder = new StringBuilder();

                FormatarTexto(ref stringBuilder, new string('-', impressoraComanda.QuantidadeColunas));

                FormatarTexto(impressoraComanda, ref stringBuilder, $"{Parametros.Configuracao.NomeCliente}", impressoraComanda.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);

                FormatarTexto(ref stringBuilder, new string('-', impressoraComanda.QuantidadeColunas));

                FormatarTexto(impressoraComanda, ref stringBuilder, $"COMANDA {codigoComanda}", impressoraComanda.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);

                FormatarTexto(ref stringBuilder, $"{data}", impressoraComanda.QuantidadeColunas, TipoFormatacao.Center);

                // The self-service block needs both values positive; a weight with no price, or a
                // price with no weight, prints only the plain comanda header.
                if (peso > 0 && preco > 0)
                {
                    FormatarTexto(ref stringBuilder, new string('-', impressoraComanda.QuantidadeColunas));
                    FormatarTexto(ref stringBuilder, new string(' ', impressoraComanda.QuantidadeColunas));

                    // The product name and the per-kilo price come from the configured
                    // self-service product and the default price table, not from the preco
                    // argument.
                    var mercadoria = Repository.Cadastros.MercadoriasDAO.RecuperarMin(Parametros.Configuracao.MercadoriaSelfService.CodigoMercadoria);
                    FormatarTexto(impressoraComanda, ref stringBuilder, mercadoria.NomeMercadoria, impressoraComanda.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);

                    FormatarTexto(ref stringBuilder, new string(' ', impressoraComanda.QuantidadeColunas));

                    var precoMercadoria = Repository.Financeiro.TabelasPrecoDAO.RecuperarMercadoria(
                        Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco,
                        Parametros.Configuracao.MercadoriaSelfService.CodigoMercadoria,
                        Parametros.Configuracao.MercadoriaSelfService.TamanhoPadrao.CodigoTamanho).Preco;
                    FormatarTexto(impressoraComanda, ref stringBuilder, $"PREÇO POR KG: {precoMercadoria.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))}", impressoraComanda.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);

                    FormatarTexto(ref stringBuilder, new string(' ', impressoraComanda.QuantidadeColunas));

                    // The charged amount is preco × peso, e.g. 0.450 kg at 50.00 gives 22.50; the
                    // per-kg line above shows the table price, which can differ from preco.
                    decimal precoCalcularComanda = preco * peso;
                    // peso.ToString() follows the current culture; replacing dots with commas
                    // makes the weight read with a comma either way, e.g. 0.450 becomes 0,450.
                    var txtVlrTotal = AlinharEsquerda($"PESO: {peso.ToString().Replace(".", ",")} KG", impressoraComanda.QuantidadeColunas / 2) + AlinharDireita($"PREÇO: {precoCalcularComanda.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))}", impressoraComanda.QuantidadeColunas / 2);

                    FormatarTexto(impressoraComanda, ref stringBuilder, txtVlrTotal, impressoraComanda.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);
                    FormatarTexto(ref stringBuilder, new string(' ', impressoraComanda.QuantidadeColunas));
                }

                FormatarTexto(ref stringBuilder, new string('-', impressoraComanda.QuantidadeColunas));

                // The last two lines before the closing separator are the fixed print footer
                // constants from Parametros.
                FormatarTexto(ref stringBuilder, $"{Parametros.EMPRESA_IMPRESSAO}", impressoraComanda.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, $"{Parametros.CONTATO_IMPRESSAO}", impressoraComanda.QuantidadeColunas, TipoFormatacao.Center);

                FormatarTexto(ref stringBuilder, new string('-', impressoraComanda.QuantidadeColunas));

                // Goes through the print queue; isImprimirMaiusculo keeps its default true.
                ImprimirImpressora(impressoraComanda, stringBuilder, guilhotina: 1, isImprimirSemSplit: true);
            }
            catch (Exception ex)
            {
                erros = ex.Message;
                Auxiliar.RecuperarErro(ex);
            }

            return erros;
        }

        #endregion

        #region Imprimir Conferência

        /// <summary>
        /// Formatar CNPJ
        /// </summary>
        /// <param name="cnpj"></param>
        /// <returns></returns>
        public static string FormatarCnpj(string cnpj)
        {
            // Parses the digits as a 64-bit integer and reapplies the mask, which also restores
            // leading zeros: 01234567000189 becomes 1234567000189 and then 01.234.567/0001-89. Any
            // non-digit character, an already masked value included, makes Convert.ToInt64 throw a
            // FormatException.
            return Convert.ToInt64(cnpj).ToString(@"00\.000\.000\/0000\-00");
        }

        /// <summary>
        /// Imprimir conferência
        /// </summary>
        /// <returns></returns>
        public static string ImprimirConferencia(ParametrosImpressaoConferencia param)
        {
            // Builds a non-fiscal bill for a comanda or mesa, a delivery or a PDV sale. It
            // resolves the printer, loads the order and items according to param.Tipo, then prints
            // the header, customer data, grouped items, deductions and totals. It returns an error
            // message, or an empty string on success.
            string erros = string.Empty;

            try
            {
                // Later comparisons use upper-case literals such as COMANDA, DELIVERY and PDV, so
                // the type is normalised first.
                param.Tipo = param.Tipo.ToUpper();

                // Must be cleared before PercorrerItensImpressao runs, because that method adds to
                // this static field and the previous conference's value would otherwise carry
                // over.
                ValorTotal = 0;

                Domain.Entities.Cadastros.Impressora impressora = new Domain.Entities.Cadastros.Impressora();
                int codigoImpressora = 0;

                // VellaVik delivery prints use their own configured printer, and every other call
                // uses the conference printer; a missing printer returns a readable message
                // instead of printing.
                if (param.IsImpressaoVellaVik)
                {
                    if (codigoImpressora == 0) codigoImpressora = Parametros.Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora;
                    if (codigoImpressora == 0)
                    {
                        erros = "A impressora de deliverys VellaVik não foi configurada.";
                        return erros;
                    }
                }
                else
                {
                    if (codigoImpressora == 0) codigoImpressora = Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora;
                    if (codigoImpressora == 0)
                    {
                        erros = "A impressora de conferência não foi configurada.";
                        return erros;
                    }
                }

                // This check runs for both branches, so a VellaVik print also stops with this
                // message when the conference printer is unset, even with the VellaVik printer
                // configured.
                if (Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora == 0)
                {
                    erros = "A impressora de conferência não foi configurada.";
                    return erros;
                }

                impressora = Repository.ImpressorasDAO.Recuperar(codigoImpressora);

                StringBuilder stringBuilder = new StringBuilder();
                Domain.Entities.Vendas.Pedido pedido = new Domain.Entities.Vendas.Pedido();
                List<Item> itens = new List<Item>();

                // Each branch fills pedido and itens. Saida.CodigoSaida 0 reads the order and its
                // items from the order table; a non-zero code builds the order from param.Saida
                // and takes the items from param.ListaItens.
                if (param.Tipo == "COMANDA")
                {
                    if (param.Saida.CodigoSaida == 0)
                    {
                        pedido = Repository.Vendas.PedidosDAO.Recuperar(Repository.Vendas.PedidosDAO.NomeTabelaComandas, param.CodigoPedido);
                        // The waiter-fee percentage comes from the caller and overrides what the
                        // stored order holds.
                        pedido.TaxaGarcom = param.TaxaGarcom;

                        // A couvert stored on the order wins when positive; otherwise the caller's
                        // value is kept.
                        param.ValorCouvertArtistico = pedido.ValorCouvertArtistico > 0 ? pedido.ValorCouvertArtistico : param.ValorCouvertArtistico;

                        // The couvert product is filtered out of the items so it is not listed
                        // among them; it is charged once through couvertArt in the totals.
                        itens = Repository.Vendas.PedidosDAO.ListarItensConferencia(Repository.Vendas.PedidosDAO.NomeTabelaComandas, pedido.CodigoPedido, param.Itens)
                        .Where(x => x.Mercadoria.CodigoMercadoria != Parametros.Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria).ToList();

                        if (itens.Count == 0)
                        {
                            // With no items left, the order number is taken from param so the
                            // header still shows it.
                            pedido.CodigoPedido = param.CodigoPedido;
                        }
                    }
                    else
                    {
                        pedido = new Domain.Entities.Vendas.Pedido()
                        {
                            CodigoPedido = param.CodigoPedido,
                            NomeCliente = param.Saida.Entidade.NomeEntidade,
                            ValorTaxaGarcom = param.Saida.ValorTaxaGarcom,
                            IsVellaVik = param.Saida.isAlimentare,
                            RegistroPedidoZTR = param.Saida.RegistroPedidoZTR
                        };

                        itens = param.ListaItens;
                    }

                    // Switching to MESA changes the header label only; later checks accept both
                    // COMANDA and MESA, so the totals are unaffected.
                    if (Parametros.Configuracao.isUtilizarNomeMesa)
                    {
                        param.Tipo = "MESA";
                    }

                    if (param.IsImpressaoServidor)
                    {
                        // Server prints use the configured waiter-fee percentage, replacing the
                        // one set from param above.
                        pedido.TaxaGarcom = Parametros.Configuracao.TaxaGarcom;
                    }
                }
                else if (param.Tipo == "DELIVERY")
                {
                    if (param.Saida.CodigoSaida == 0)
                    {
                        // With delivery deductions enabled and a print triggered from a stock
                        // exit, the order is looked up by exit and its items come from the
                        // one-argument overload, without the param.Itens filter.
                        if (Parametros.Configuracao.isUtilizarAbatimentoDelivery && param.IsImpressaoSaida)
                        {
                            pedido = Repository.Vendas.PedidosDAO.RecuperarPorSaida(param.CodigoPedido);
                            itens = Repository.Vendas.PedidosDAO.ListarItensConferencia(pedido.CodigoPedido);
                        }
                        else
                        {
                            pedido = Repository.Vendas.PedidosDAO.Recuperar(Repository.Vendas.PedidosDAO.NomeTabelaDeliverys, param.CodigoPedido);
                            itens = Repository.Vendas.PedidosDAO.ListarItensConferencia(Repository.Vendas.PedidosDAO.NomeTabelaDeliverys, pedido.CodigoPedido, param.Itens);
                        }

                    }
                    else
                    {
                        // The customer, the entity's main address, the delivery fee and the
                        // VellaVik data come from param.Saida; payment form, operator and change
                        // are not set here.
                        pedido = new Domain.Entities.Vendas.Pedido()
                        {
                            CodigoPedido = param.CodigoPedido,
                            NomeCliente = param.Saida.Entidade.NomeEntidade,
                            Entidade = new Domain.Entities.Cadastros.Entidade()
                            {
                                CodigoEntidade = param.Saida.Entidade.CodigoEntidade,
                                NomeEntidade = param.Saida.Entidade.NomeEntidade
                            },
                            Endereco = Repository.Cadastros.EnderecosDAO.RecuperarPrincipalPorEntidade(param.Saida.Entidade.CodigoEntidade),
                            TaxaEntrega = param.Saida.TaxaEntrega,
                            IsVellaVik = param.Saida.isAlimentare,
                            RegistroPedidoZTR = param.Saida.RegistroPedidoZTR
                        };

                        itens = param.ListaItens;
                    }
                }
                else if (param.Tipo == "PDV")
                {
                    // PDV uses only the items passed in and loads no order, so pedido stays the
                    // new instance created above.
                    if (param.ListaItens != null)
                    {
                        itens = param.ListaItens;
                    }
                }

                // A 14-character document is treated as a CNPJ and printed masked under the
                // company name; any other length prints the name alone. Both headers state that
                // the document is not fiscal.
                if (Parametros.Configuracao.CpfCnpjCliente.Length == 14)
                {
                    string cnpj = FormatarCnpj(Parametros.Configuracao.CpfCnpjCliente);
                    string txtCNPJ = "CNPJ - " + cnpj;
                    // Column count 0 appends the separator unwrapped, and both flags false add no
                    // markers.
                    FormatarTexto(impressora, ref stringBuilder, new string('-', impressora.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
                    FormatarTexto(impressora, ref stringBuilder, $"{Parametros.Configuracao.NomeCliente}", impressora.QuantidadeColunas, TipoFormatacao.Center, true, false);
                    FormatarTexto(impressora, ref stringBuilder, $"{txtCNPJ}", impressora.QuantidadeColunas, TipoFormatacao.Center, true, false);
                    FormatarTexto(impressora, ref stringBuilder, $"NÃO É DOCUMENTO FISCAL", impressora.QuantidadeColunas, TipoFormatacao.Center, false, false);
                    FormatarTexto(impressora, ref stringBuilder, new string('-', impressora.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
                }
                else
                {
                    FormatarTexto(impressora, ref stringBuilder, new string('-', impressora.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
                    FormatarTexto(impressora, ref stringBuilder, $"{Parametros.Configuracao.NomeCliente}", impressora.QuantidadeColunas, TipoFormatacao.Center, true, false);
                    FormatarTexto(impressora, ref stringBuilder, $"NÃO É DOCUMENTO FISCAL", impressora.QuantidadeColunas, TipoFormatacao.Center, false, false);
                    FormatarTexto(impressora, ref stringBuilder, new string('-', impressora.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
                }

                // Escrever no cupom as informações de usuário e data da impressora
                if (param.Tipo == "PDV")
                {
                    // PDV line: attendant in the left half and current time in the right half; it
                    // replaces the order header used by the other types.
                    FormatarTexto(impressora, ref stringBuilder, $"{AlinharEsquerda($"ATENDENTE: {param.NomeUsuario}", impressora.QuantidadeColunas / 2)}" +
                       $"{AlinharDireita($"{DateTime.Now}", impressora.QuantidadeColunas / 2)}", 0, TipoFormatacao.Left, false, false);
                }
                else
                {
                    // Orders with a stock exit show the exit's time, the others the current time.
                    // VellaVik deliveries are identified by RegistroPedidoZTR instead of the order
                    // number.
                    if (param.Saida.CodigoSaida != 0)
                    {
                        if (param.Tipo.ToUpper() == "DELIVERY" && pedido.IsVellaVik)
                        {
                            FormatarTexto(impressora, ref stringBuilder, $"{AlinharEsquerda($"PEDIDO VELLAVIK {pedido.RegistroPedidoZTR}", impressora.QuantidadeColunas / 2)}" +
                            $"{AlinharDireita($"{param.Saida.DataHoraSaida}", impressora.QuantidadeColunas / 2)}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);
                        }
                        else
                        {
                            FormatarTexto(impressora, ref stringBuilder, $"{AlinharEsquerda($"{param.Tipo} {pedido.CodigoPedido}", impressora.QuantidadeColunas / 2)}" +
                           $"{AlinharDireita($"{param.Saida.DataHoraSaida}", impressora.QuantidadeColunas / 2)}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);
                        }
                    }
                    else
                    {
                        if (param.Tipo == "DELIVERY" && pedido.IsVellaVik)
                        {
                            FormatarTexto(impressora, ref stringBuilder, $"{AlinharEsquerda($"PEDIDO VELLAVIK {pedido.RegistroPedidoZTR}", impressora.QuantidadeColunas / 2)}" +
                               $"{AlinharDireita($"{DateTime.Now}", impressora.QuantidadeColunas / 2)}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);
                        }
                        else if (param.Tipo == "DELIVERY" && pedido.isRetiradaEstabelecimento && Parametros.Configuracao.isUtilizarAbatimentoDelivery)
                        {
                            // Store pickups print RETIRADA only when delivery deductions are
                            // enabled; otherwise they fall through to the generic header.
                            FormatarTexto(impressora, ref stringBuilder, $"{AlinharEsquerda($"RETIRADA {pedido.CodigoPedido}", impressora.QuantidadeColunas / 2)}" +
                              $"{AlinharDireita($"{DateTime.Now}", impressora.QuantidadeColunas / 2)}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);
                        }
                        else
                        {
                            FormatarTexto(impressora, ref stringBuilder, $"{AlinharEsquerda($"{param.Tipo} {pedido.CodigoPedido}", impressora.QuantidadeColunas / 2)}" +
                             $"{AlinharDireita($"{DateTime.Now}", impressora.QuantidadeColunas / 2)}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);
                        }
                    }
                    
                    // Non-PDV bills always show the attendant from param, followed by a blank
                    // full-width line.
                    FormatarTexto(ref stringBuilder, $"ATENDENTE: {param.NomeUsuario}", impressora.QuantidadeColunas);
                    FormatarTexto(ref stringBuilder, new string(' ', impressora.QuantidadeColunas));
                }

                if (param.Tipo == "DELIVERY")
                {
                    string texto = "DADOS DO CLIENTE";
                    // Dashes per side = (columns − title length − 2) / 2. With 48 columns and this
                    // 16-character title that is 15, so 15 dashes, a space, the title, a space and
                    // 15 dashes fill exactly 48; an odd remainder leaves the line one character
                    // short.
                    int qtdeTraco_Delivery = (impressora.QuantidadeColunas - texto.Length - 2) / 2;

                    FormatarTexto(impressora, ref stringBuilder, $"{new string('-', qtdeTraco_Delivery)} {texto} {new string('-', qtdeTraco_Delivery)}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: false, isExpandido: false);
                    FormatarTexto(ref stringBuilder, new string(' ', impressora.QuantidadeColunas));

                    string nom = "Nome";
                    // The entity name and code print even for pickups; only the address lines
                    // below are skipped for them.
                    FormatarTexto(impressora, ref stringBuilder, $"{nom}: {pedido.Entidade.NomeEntidade} [{pedido.Entidade.CodigoEntidade}]", impressora.QuantidadeColunas, TipoFormatacao.Left, false, false);

                    if (!pedido.isRetiradaEstabelecimento)
                    {
                        // Street and number print together and only when both are filled; a street
                        // without a number prints no street line.
                        if (!string.IsNullOrWhiteSpace(pedido.Endereco.NomeEndereco) && !string.IsNullOrWhiteSpace(pedido.Endereco.Numero))
                        {
                            string ruaNumero = "Rua";
                            FormatarTexto(impressora, ref stringBuilder, $"{ruaNumero}: {pedido.Endereco.NomeEndereco}, {pedido.Endereco.Numero}", impressora.QuantidadeColunas, TipoFormatacao.Left, false, false);
                        }

                        if (!string.IsNullOrWhiteSpace(pedido.Endereco.Bairro))
                        {
                            string bairro = "Bairro";
                            FormatarTexto(impressora, ref stringBuilder, bairro + ": " + pedido.Endereco.Bairro, impressora.QuantidadeColunas, TipoFormatacao.Left, false, false);
                        }

                        if (!string.IsNullOrWhiteSpace(pedido.Endereco.Complemento))
                        {
                            string complemento = "Complemento";
                            FormatarTexto(impressora, ref stringBuilder, complemento + ": " + pedido.Endereco.Complemento, impressora.QuantidadeColunas, TipoFormatacao.Left, false, false);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(pedido.Entidade.Telefone))
                    {
                        FormatarTexto(impressora, ref stringBuilder, "TELEFONE: " + pedido.Entidade.Telefone, impressora.QuantidadeColunas, TipoFormatacao.Left, true, false);
                    }

                    if (!string.IsNullOrWhiteSpace(pedido.Entidade.Celular))
                    {
                        FormatarTexto(impressora, ref stringBuilder, "CELULAR: " + pedido.Entidade.Celular, impressora.QuantidadeColunas, TipoFormatacao.Left, true, false);
                    }

                    // Code 0 means no payment form is set, so the line is omitted; the operator
                    // line below follows the same rule.
                    if (pedido.FormaPagamento.CodigoFormaPagamento != 0)
                    {
                        FormatarTexto(impressora, ref stringBuilder, "FORMA DE PAGAMENTO: " + pedido.FormaPagamento.NomeFormaPagamento, impressora.QuantidadeColunas, TipoFormatacao.Left, true, false);
                    }

                    if (pedido.Operadora.CodigoOperadora != 0)
                    {
                        FormatarTexto(impressora, ref stringBuilder, "OPERADORA: " + pedido.Operadora.NomeOperadora, impressora.QuantidadeColunas, TipoFormatacao.Left, false, false);
                    }

                    // The delivery time prints only with delivery deductions enabled and a real
                    // date; DateTime.MinValue counts as unset.
                    if (pedido.DataHoraEntrega != null && pedido.DataHoraEntrega != DateTime.MinValue && Parametros.Configuracao.isUtilizarAbatimentoDelivery)
                    {
                        FormatarTexto(impressora, ref stringBuilder, $"DATA HORA DE ENTREGA: {pedido.DataHoraEntrega:dd/MM/yyyy HH:mm:ss}", impressora.QuantidadeColunas, TipoFormatacao.Left, false, false);
                    }

                    if (pedido.isRetiradaEstabelecimento)
                    {
                        FormatarTexto(impressora, ref stringBuilder, $"RETIRADA NO ESTABELECIMENTO", impressora.QuantidadeColunas, TipoFormatacao.Left, false, false);
                    }
                }
                else
                {
                    // Non-delivery bills show only the order's customer name, when it has one.
                    if (!string.IsNullOrWhiteSpace(pedido.NomeCliente))
                    {
                        FormatarTexto(impressora, ref stringBuilder, "CLIENTE: " + pedido.NomeCliente, impressora.QuantidadeColunas, TipoFormatacao.Left, false, false);
                    }
                }

                // A change value of zero or less on a delivery or VellaVik order prints the NÃO
                // PRECISA DE TROCO notice in bold.
                if (pedido.ValorTroco <= 0)
                {
                    if (param.Tipo == "DELIVERY" || pedido.IsVellaVik)
                    {
                        // Na quebra de linha, completa os espaços com espaço em branco
                        FormatarTexto(impressora, ref stringBuilder, AlinharEsquerda($"( NÃO PRECISA DE TROCO )", impressora.QuantidadeColunas),
                            impressora.QuantidadeColunas, TipoFormatacao.Left, isNegrito: true);
                    }
                }

                // With items: a dashed ITENS CONSUMIDOS title, then either one block per customer
                // name or one block for all items, and both paths add item subtotals to
                // ValorTotal. Without items a centred notice is printed and ValorTotal stays 0.
                if (itens.Count > 0)
                {
                    string texto = $"ITENS CONSUMIDOS";
                    int qtdeTraco = (impressora.QuantidadeColunas - texto.Length - 2) / 2;

                    FormatarTexto(impressora, ref stringBuilder, $"{new string('-', qtdeTraco)} {texto} {new string('-', qtdeTraco)}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: false);

                    if (param.Agrupamento == (int)TipoAgrupamentoConferencia.Cliente)
                    {
                        // Distinct customer names in alphabetical order; each name calls
                        // PercorrerItensImpressao with only that customer's items and a subtotal
                        // header.
                        var listaClientesAgrupados =
                            from obj in itens.OrderBy(obj => obj.NomeCliente)
                            group obj by obj.NomeCliente
                            into grp
                            select grp.Key;

                        foreach (string nomeCliente in listaClientesAgrupados)
                        {
                            // Imprime os itens com o código dos clientes
                            PercorrerItensImpressao(impressora, ref stringBuilder, itens, true, nomeCliente.ToString(), param.Tipo);
                        }
                    }
                    else
                    {
                        // Imprime os itens normalmente, sem código dos clientes
                        PercorrerItensImpressao(impressora, ref stringBuilder, itens, false, string.Empty, param.Tipo);
                    }
                }
                else
                {
                    FormatarTexto(ref stringBuilder, string.Empty);

                    FormatarTexto(ref stringBuilder, "NENHUM ITEM FOI CONSUMIDO", impressora.QuantidadeColunas, TipoFormatacao.Center);
                    FormatarTexto(ref stringBuilder, string.Empty);
                }

                decimal abate = 0;
                decimal couvertArt = 0;
                // Deductions and couvert apply only to comanda, mesa and delivery bills; for PDV
                // both stay 0.
                if (param.Tipo == "COMANDA" || param.Tipo == "MESA" || param.Tipo.StartsWith("DELIVERY"))
                {
                    var nf = TipoFinalizacao.Comanda;

                    if (param.Tipo.StartsWith("DELIVERY"))
                    {
                        nf = TipoFinalizacao.Delivery;
                    }
                    else
                    {
                        nf = TipoFinalizacao.Comanda;
                    }

                    // Only deductions not yet concluded count, newest first, so the printed list
                    // starts with the latest.
                    var abatimentosCadastrados = Repository.Vendas.AbatimentosDAO.ListaAbatimentos(pedido.CodigoPedido, nf).Where(x => !x.isConcluido).OrderByDescending(x => x.DataHoraAbatimento).ToList();
                    if (abatimentosCadastrados.Count() > 0)
                    {
                        // A list whose values sum to zero prints no ABATIMENTOS section and leaves
                        // abate at 0.
                        if (abatimentosCadastrados.Sum(x => x.ValorAbatido) != 0)
                        {
                            var texto = "ABATIMENTOS";
                            int qtdeTraco = (impressora.QuantidadeColunas - texto.Length - 2) / 2;

                            FormatarTexto(impressora, ref stringBuilder, $"{new string('-', qtdeTraco)} {texto} {new string('-', qtdeTraco)}", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: false);

                            foreach (var vales in abatimentosCadastrados)
                            {
                                // Each deduction shows payment form, amount in current-culture
                                // currency and the customer name in parentheses when present;
                                // deliveries add the deduction time on a second line.
                                FormatarTexto(impressora, ref stringBuilder, $" {vales.FormaPagamento.NomeFormaPagamento} - {vales.ValorAbatido:C} {(!string.IsNullOrWhiteSpace(vales.NomeCliente) ? "(" + vales.NomeCliente + ")" : string.Empty)}", 0, TipoFormatacao.Left, false, false);
                                if (nf == TipoFinalizacao.Delivery) FormatarTexto(impressora, ref stringBuilder, $"Abatido em: {vales.DataHoraAbatimento}", 0, TipoFormatacao.Left, false, false);
                            }

                            abate = abatimentosCadastrados.Sum(x => x.ValorAbatido);
                        }
                    }

                    FormatarTexto(impressora, ref stringBuilder, new string('-', impressora.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);

                    couvertArt = Repository.Vendas.PedidosDAO.ObterTotalCouvertArtistico(param.CodigoPedido);

                    // The couvert used in the totals is param.ValorCouvertArtistico, which the
                    // COMANDA branch has already replaced with the order's couvert when that was
                    // positive.
                    couvertArt = param.ValorCouvertArtistico;
                }

                // Sum of the per-item extras (Acrescimo) across all items, taken before any
                // grouping.
                decimal valAdicionais = itens.Sum(i => i.Acrescimo);

                // When extras are shown separately, they are taken out of the summed subtotals
                // here; the final total recomputed below adds valAdicionais back in either case.
                if (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia)
                {
                    // Realiza a subtração do valor dos adicionais para reajustar o calculo do total
                    ValorTotal -= valAdicionais;
                }

                // The detailed breakdown (VALOR, fees, couvert) prints only when something changes
                // the plain item sum: discount, delivery fee, visible extras, couvert, a
                // waiter-fee percentage or value, or a deduction.
                if (param.ValorDesconto > 0 || pedido.TaxaEntrega > 0 || (valAdicionais > 0 && !Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia) || couvertArt > 0 || pedido.TaxaGarcom > 0 || pedido.ValorTaxaGarcom > 0 || abate > 0)
                {
                    // Example: items 80.00, extras 5.00 and discount 10.00 give 75.00; ValorTotal
                    // is raised to this when the summed subtotals came out lower, and is then
                    // printed as VALOR.
                    decimal valorCalculadoTotal = itens.Sum(x => x.Preco * x.Quantidade) + valAdicionais - param.ValorDesconto;
                    if (ValorTotal < valorCalculadoTotal)
                    {
                        ValorTotal = valorCalculadoTotal;
                    }

                    FormatarTexto(impressora, ref stringBuilder, AlinharEsquerda($"VALOR", impressora.QuantidadeColunas / 2) +
                        AlinharDireita($"R$ {ValorTotal.ToString("N")}", impressora.QuantidadeColunas / 2), 0, TipoFormatacao.Left, false, false);

                    // Imprimir o valor de taxa de entrega
                    if (pedido.TaxaEntrega > 0)
                    {
                        FormatarTexto(ref stringBuilder, AlinharEsquerda($"TAXA DE ENTREGA", impressora.QuantidadeColunas / 2) +
                            AlinharDireita($"+ R$ {pedido.TaxaEntrega.ToString("N")}", impressora.QuantidadeColunas / 2), 0, TipoFormatacao.Left);
                    }

                    // Imprimir o valor de taxa de garçom
                    string aux = Parametros.Configuracao.isTaxaServicoOpcional ? " (OPCIONAL)" : string.Empty;
                    var txtValorTaxaServico = $"TAXA SERVIÇO" + aux;
                    if (pedido.TaxaGarcom > 0)
                    {
                        // Percentage fee applied to items plus extras: 10 % of 80.00 + 5.00 is
                        // 8.50. The result is stored on pedido.ValorTaxaGarcom, which the final
                        // total below reads.
                        pedido.ValorTaxaGarcom = (pedido.TaxaGarcom / 100) * (itens.Sum(x => x.Preco * x.Quantidade) + valAdicionais);

                        FormatarTexto(ref stringBuilder, $"{AlinharEsquerda(txtValorTaxaServico, impressora.QuantidadeColunas / 2)}" +
                            $"{AlinharDireita($"+ R$ {pedido.ValorTaxaGarcom.ToString("N")}", impressora.QuantidadeColunas / 2)}",
                            0, TipoFormatacao.Left);
                    }
                    else if (pedido.ValorTaxaGarcom > 0)
                    {
                        // Without a percentage, a fixed fee value already on the order is printed
                        // instead.
                        FormatarTexto(ref stringBuilder, $"{AlinharEsquerda(txtValorTaxaServico, impressora.QuantidadeColunas / 2)}" +
                            $"{AlinharDireita($"+ R$ {pedido.ValorTaxaGarcom.ToString("N")}", impressora.QuantidadeColunas / 2)}",
                            0, TipoFormatacao.Left);
                    }

                    var txtCouvertArtistico = $"COUVERT ARTÍSTICO";

                    if (couvertArt > 0)
                    {
                        FormatarTexto(ref stringBuilder, $"{AlinharEsquerda(txtCouvertArtistico, impressora.QuantidadeColunas / 2)}" +
                                $"{AlinharDireita($"+ {couvertArt:C}", impressora.QuantidadeColunas / 2)}",
                                0, TipoFormatacao.Left);
                    }
                }
                // Plain item sum without extras; the final total below is rebuilt from it instead
                // of from ValorTotal.
                decimal totalFechamento = itens.Sum(x => x.Preco * x.Quantidade);

                // The deduction is subtracted only when positive and not above the gross amount
                // (current ValorTotal plus fee, couvert and delivery fee). Example: items 100, fee
                // 10, couvert 15, no delivery fee, discount 5 and deduction 50 give 100 + 10 + 15
                // − 50 − 5 = 70; a larger deduction is left out.
                if (abate > 0 && abate <= ValorTotal + pedido.ValorTaxaGarcom + couvertArt + pedido.TaxaEntrega)
                {
                    ValorTotal = totalFechamento + pedido.ValorTaxaGarcom + couvertArt + pedido.TaxaEntrega - abate - param.ValorDesconto;
                }
                else
                {
                    ValorTotal = totalFechamento + pedido.ValorTaxaGarcom + couvertArt + pedido.TaxaEntrega - param.ValorDesconto;
                }
                // Only the discount line prints in this block; delivery fee and extras were
                // already printed in the breakdown above.
                if (param.ValorDesconto > 0 || pedido.TaxaEntrega > 0 || (valAdicionais > 0 && !Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia))
                {
                    // Imprimir o desconto
                    if (param.ValorDesconto > 0)
                    {
                        FormatarTexto(impressora, ref stringBuilder, AlinharEsquerda($"DESCONTO", impressora.QuantidadeColunas / 2) + AlinharDireita($"- R$ {param.ValorDesconto.ToString("N")}", impressora.QuantidadeColunas / 2), 0, TipoFormatacao.Left, false, false);
                    }

                }
                if (abate > 0)
                {
                    // The label is TOTAL RECEBIDO when the deduction equals ValorTotal minus the
                    // discount, otherwise TOTAL ABATIDO.
                    var txtT = abate != (ValorTotal - param.ValorDesconto) ? "TOTAL ABATIDO" : "TOTAL RECEBIDO";
                    FormatarTexto(impressora, ref stringBuilder, AlinharEsquerda($"{txtT}", impressora.QuantidadeColunas / 2) +
                        AlinharDireita($"- {abate:C}", impressora.QuantidadeColunas / 2), 0, TipoFormatacao.Left, false, false);
                }
                // Adds the extras back; continuing the example above, extras of 4 turn 70 into 74.
                if (valAdicionais > 0)
                {
                    ValorTotal += valAdicionais;
                }

                // When the change value covers the total on a comanda or mesa, the amount due
                // prints as 0; deliveries keep their total.
                if (pedido.ValorTroco >= ValorTotal)
                {
                    if (param.Tipo == "COMANDA" || param.Tipo == "MESA")
                    {
                        ValorTotal = 0;
                    }
                }

                // The amount due is printed in bold and expanded across the full width.
                FormatarTexto(impressora, ref stringBuilder, AlinharEsquerda($"TOTAL A PAGAR", impressora.QuantidadeColunas / 2) +
                    AlinharDireita($"R$ {ValorTotal.ToString("N")}", impressora.QuantidadeColunas / 2), impressora.QuantidadeColunas
                    , TipoFormatacao.Left, true, true);

                if (pedido.ValorTroco > 0)
                {
                    FormatarTexto(impressora, ref stringBuilder, AlinharEsquerda($"VALOR DO TROCO", impressora.QuantidadeColunas / 2) +
                        AlinharDireita($"R$ {pedido.ValorTroco.ToString("N")}", impressora.QuantidadeColunas / 2), 0, TipoFormatacao.Left, false, false);

                    if (param.Tipo.StartsWith("DELIVERY"))
                    {
                        // For deliveries the amount to collect is change plus total, e.g. 50.00 +
                        // 74.00 = 124.00.
                        FormatarTexto(impressora, ref stringBuilder, AlinharEsquerda($"VALOR A RECEBER", impressora.QuantidadeColunas / 2) +
                            AlinharDireita($"R$ {(pedido.ValorTroco + ValorTotal).ToString("N")}", impressora.QuantidadeColunas / 2), 0, TipoFormatacao.Left, false, false);
                    }
                }

                // Optional configured footer, set off by a dashed line, printed before the fixed
                // footer.
                if (!string.IsNullOrWhiteSpace(Parametros.Configuracao.RodapeImpressaoConferencia))
                {
                    FormatarTexto(impressora, ref stringBuilder, new string('-', impressora.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
                    FormatarTexto(impressora, ref stringBuilder, $"{Parametros.Configuracao.RodapeImpressaoConferencia}", impressora.QuantidadeColunas, TipoFormatacao.Center, false, false);
                }

                FormatarTexto(impressora, ref stringBuilder, new string('-', impressora.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
                FormatarTexto(impressora, ref stringBuilder, $"{Parametros.EMPRESA_IMPRESSAO}", impressora.QuantidadeColunas, TipoFormatacao.Center, false, false);
                FormatarTexto(impressora, ref stringBuilder, $"{Parametros.CONTATO_IMPRESSAO}", impressora.QuantidadeColunas, TipoFormatacao.Center, false, false);
                FormatarTexto(impressora, ref stringBuilder, new string('-', impressora.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);

                // Sent through the print queue and uppercased by default.
                ImprimirImpressora(impressora, stringBuilder, guilhotina: 1, isImprimirSemSplit: false);
            }
            catch (Exception ex)
            {
                erros = ex.Message;
                Auxiliar.RecuperarErro(ex);
            }

            return erros;
        }

        /// <summary>
        /// Alternative entry point that leaves the whole conference to ImpressaoConferenciaHandler
        /// and reports failure through the out parameter.
        /// </summary>
        public static void GerarImpressaoConferencia(Domain.Entities.ParametrosImpressaoConferencia param, out string retorno)
        {
            try
            {
                // The using block disposes the handler even when ImprimirConferencia throws.
                using (var impressaoConferenciaHandler = new Repository.Handlers.Impressoes.ImpressaoConferenciaHandler(param, false))
                {
                    impressaoConferenciaHandler.ImprimirConferencia();
                    retorno = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the out value; unlike the other public methods,
                // the exception is not passed to Auxiliar.RecuperarErro.
                retorno = ex.Message;
            }
        }

        #endregion

        #region "Imprimir NFCe (DANFE)"

        /// <summary>
        /// Imprimir danfe da NFCe
        /// </summary>
        /// <param name="notaFiscal"></param>
        /// <param name="itens"></param>
        /// <param name="formasPagamento"></param>
        /// <param name="qrCode"></param>
        public static void ImprimirDanfeNFCe(NotaFiscal notaFiscal, List<NotaFiscal.Item> itens, List<NotaFiscal.Pagamento> formasPagamento, string qrCode, bool isViaConsumidor, int codigoImpressora, bool isChamouDoMobile)
        {
            try
            {
                // The minimal DANFE model is printed by EnvioFiscal with this printer and the same
                // QR code, and the method returns at once, so the print-date update at the end
                // does not run on this path.
                if (Parametros.Configuracao.IsImprimirDanfceMinimo) // Imprimir o modelo mínimo
                {
                    Repository.Advanced.Fiscal.EnvioFiscal.Imprimir(notaFiscal, false, string.Empty, codigoImpressoraConferencia: codigoImpressora, qrCode: qrCode);
                    return;
                }

                Domain.Entities.Cadastros.Impressora impressora = Repository.ImpressorasDAO.Recuperar(codigoImpressora);
                // ESC/POS printers go to ImprimirNFCePadrao; only other models get the text layout
                // below.
                if (impressora.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.ESCPOS)
                {
                    ImprimirNFCePadrao(notaFiscal, itens, formasPagamento, qrCode, isViaConsumidor, isChamouDoMobile, impressora);
                    return;
                }

                StringBuilder stringBuilder = new StringBuilder();

                // Cabeçalho
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                FormatarTexto(ref stringBuilder, Parametros.Configuracao.RazaoSocial, impressora.QuantidadeColunas, TipoFormatacao.Center);
                // Issuer data comes entirely from Parametros.Configuracao.
                FormatarTexto(ref stringBuilder, $"CNPJ: {Auxiliar.FormatarCpfCnpj(Parametros.Configuracao.CpfCnpjCliente)} | IE: {Parametros.Configuracao.InscricaoEstadual}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, $"{Parametros.Configuracao.Endereco}, {Parametros.Configuracao.Numero}, {Parametros.Configuracao.Bairro}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, Parametros.Configuracao.CidadePadrao.NomeCidade + ", " + Parametros.Configuracao.CidadePadrao.Estado + ".", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                FormatarTexto(ref stringBuilder, "DANFE NFC-e - Documento Auxiliar da Nota Fiscal de Consumidor Eletrônica", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(impressora, ref stringBuilder, "Não permite aproveitamento de crédito de ICMS", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);

                // Texto Produtos
                int col1 = 6;  // Código
                int col2 = 6;  // Quantidade
                int col3 = 4;  // Unidade
                int col4 = 9;  // Valor Unitário
                int col5 = 9;  // Valor Total
                // The description column takes what the five fixed columns (6 + 6 + 4 + 9 + 9 =
                // 34) leave: 14 on a 48-column printer. Fewer than 34 columns gives a negative
                // width, and PadRight/PadLeft throw for a negative total width.
                int col0 = impressora.QuantidadeColunas - (col1 + col2 + col3 + col4 + col5); // Descrição

                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                // The header row uses the same widths as the item rows so the columns line up.
                FormatarTexto(ref stringBuilder, AlinharEsquerda($"Cód.", col1) + AlinharEsquerda($"Descrição", col0) + AlinharDireita($"Qtde", col2) + AlinharDireita($"Un", col3) + AlinharDireita($"Vl Unit", col4) + AlinharDireita($" Vl Total", col5));
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));

                decimal qtde = 0, vlrTotal = 0;

                foreach (var item in itens)
                {
                    // One line per item with the columns concatenated and no column count, so it
                    // is appended unwrapped; a value longer than its column is not cut by the
                    // Alinhar helpers and pushes later columns right.
                    FormatarTexto(ref stringBuilder, AlinharEsquerda($"{item.Mercadoria.CodigoMercadoria}", col1) + AlinharEsquerda(Auxiliar.QuebrarTexto(item.NomeMercadoriaAgrupamento, col0), col0) + AlinharDireita($"{item.Quantidade}", col2) +
                        AlinharDireita($"{item.Mercadoria.Unidade.CodigoUnidade}", col3) + AlinharDireita($"{item.Preco:N}", col4) + AlinharDireita($"{(item.Preco * item.Quantidade):N}", col5));
                    // Items with an Outro amount get two right-aligned lines: the extra, then the
                    // net value price × quantity + Outro.
                    if (item.Outro > 0)
                    {
                        FormatarTexto(ref stringBuilder, AlinharDireita($"Acréscimo", 15) + AlinharDireita($"+ {item.Outro:N}", 12), impressora.QuantidadeColunas, TipoFormatacao.Right);
                        FormatarTexto(ref stringBuilder, AlinharDireita($"Valor Líquido", 15) + AlinharDireita($"{(item.Preco * item.Quantidade) + item.Outro:N}", 12), impressora.QuantidadeColunas, TipoFormatacao.Right);
                    }

                    // qtde adds raw quantities, so 2 units and 0.5 kg count as 2.5; vlrTotal
                    // leaves Outro out.
                    qtde += item.Quantidade;
                    vlrTotal += item.Quantidade * item.Preco;
                }
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                // Label in the left half and value right-aligned in the right half.
                FormatarTexto(ref stringBuilder, AlinharEsquerda($"Quantidade de Itens", impressora.QuantidadeColunas / 2) + AlinharDireita($"{qtde}", impressora.QuantidadeColunas / 2));
                FormatarTexto(ref stringBuilder, AlinharEsquerda($"Valor Total (R$)", impressora.QuantidadeColunas / 2) + AlinharDireita($"{vlrTotal:N}", impressora.QuantidadeColunas / 2));
                if (notaFiscal.ValorDesconto > 0)
                {
                    FormatarTexto(ref stringBuilder, AlinharEsquerda($"Valor Desconto (R$)", impressora.QuantidadeColunas / 2) + AlinharDireita($"- {notaFiscal.ValorDesconto:N}", impressora.QuantidadeColunas / 2));

                }
                if (notaFiscal.ValorOutros > 0)
                {
                    FormatarTexto(ref stringBuilder, AlinharEsquerda($"Valor Acréscimo (R$)", impressora.QuantidadeColunas / 2) + AlinharDireita($"+ {notaFiscal.ValorOutros:N}", impressora.QuantidadeColunas / 2));

                }
                // Valor a Pagar = item total − discount + extras from the invoice, e.g. 100.00 −
                // 5.00 + 2.00 = 97.00; printed only when one of the adjustments exists.
                if (notaFiscal.ValorDesconto > 0 || notaFiscal.ValorOutros > 0)
                {
                    FormatarTexto(ref stringBuilder, AlinharEsquerda($"Valor a Pagar (R$)", impressora.QuantidadeColunas / 2) + AlinharDireita($"{vlrTotal - notaFiscal.ValorDesconto + notaFiscal.ValorOutros:N}", impressora.QuantidadeColunas / 2));

                }
                FormatarTexto(impressora, ref stringBuilder, AlinharEsquerda($"Forma de Pagamento", impressora.QuantidadeColunas / 2) + AlinharDireita($"Valor Pago (R$)", impressora.QuantidadeColunas / 2), impressora.QuantidadeColunas, TipoFormatacao.Left, isNegrito: true);
                foreach (var item in formasPagamento)
                {
                    FormatarTexto(ref stringBuilder, AlinharEsquerda($"{item.FormaPagamento.NomeFormaPagamento}", impressora.QuantidadeColunas / 2) + AlinharDireita($"{item.Valor:N}", impressora.QuantidadeColunas / 2));
                }


                // Tributos
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                FormatarTexto(ref stringBuilder, $"Informação dos Tributos Totais Incidentes (Lei Federal 12.741/2012) - Total: 4,81%", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));

                // Notes issued in the homologation environment carry a bold warning line.
                if (notaFiscal.Ambiente == Domain.Entities.Configuracao.Ambiente.Homologacao)
                    FormatarTexto(impressora, ref stringBuilder, "EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);

                // The contingency notice needs a contingency reason and a status other than 100.
                if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) && notaFiscal.Status != 100)
                    FormatarTexto(impressora, ref stringBuilder, "EMITIDA EM CONTINGÊNCIA", impressora.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true);

                FormatarTexto(ref stringBuilder, $"Número: {notaFiscal.Numero} | Série: {notaFiscal.Serie}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                // The copy line prints only for contingency notes, choosing consumer or
                // establishment by isViaConsumidor.
                if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) & isViaConsumidor)
                {
                    FormatarTexto(ref stringBuilder, "Via Consumidor", impressora.QuantidadeColunas, TipoFormatacao.Center);
                }
                else if (!string.IsNullOrWhiteSpace(notaFiscal.MotivoContingencia) && !isViaConsumidor)
                {
                    FormatarTexto(ref stringBuilder, "Via Estabelecimento", impressora.QuantidadeColunas, TipoFormatacao.Center);
                }
                FormatarTexto(ref stringBuilder, $"{notaFiscal.DataHoraEmissao}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, $"Consulte pela Chave de Acesso em:", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, $"{Parametros.Configuracao.LinkQRCode}", impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, "CHAVE DE ACESSO", impressora.QuantidadeColunas, TipoFormatacao.Center);

                string auxChaveAcesso = string.Empty;

                // Inserts a space before every fourth character after the first, so the key prints
                // in groups of four: eight characters become two groups of four separated by one
                // space.
                for (int i = 0; i < notaFiscal.Chave.Length; i++)
                {
                    if (i != 0 && i % 4 == 0)
                        auxChaveAcesso += $" {notaFiscal.Chave[i]}";
                    else
                        auxChaveAcesso += $"{notaFiscal.Chave[i]}";
                }

                // The grouped key is centred and wrapped at the column count like other text.
                FormatarTexto(ref stringBuilder, auxChaveAcesso, impressora.QuantidadeColunas, TipoFormatacao.Center);

                // Destinatário
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                FormatarTexto(ref stringBuilder, "CONSUMIDOR", impressora.QuantidadeColunas, TipoFormatacao.Center);
                // A consumer with neither code nor document is printed as not identified;
                // otherwise name, masked document, address and city follow.
                if (notaFiscal.Entidade.CodigoEntidade == 0 && string.IsNullOrWhiteSpace(notaFiscal.Entidade.CpfCnpj))
                {
                    FormatarTexto(ref stringBuilder, "Consumidor não identificado", impressora.QuantidadeColunas, TipoFormatacao.Center);
                }
                else
                {
                    FormatarTexto(ref stringBuilder, notaFiscal.Entidade.NomeEntidade, impressora.QuantidadeColunas, TipoFormatacao.Center);
                    FormatarTexto(ref stringBuilder, $"CPF/CNPJ: {Auxiliar.FormatarCpfCnpj(notaFiscal.Entidade.CpfCnpj)}", impressora.QuantidadeColunas, TipoFormatacao.Center);

                    string endereco = "";
                    if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.NomeEndereco))
                    {
                        endereco += notaFiscal.Entidade.Endereco.NomeEndereco + ", ";
                    }

                    if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Numero))
                    {
                        endereco += notaFiscal.Entidade.Endereco.Numero + ", ";
                    }

                    if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Bairro))
                    {
                        endereco += notaFiscal.Entidade.Endereco.Bairro + ", ";
                    }

                    // Each present address part was added with a trailing comma and space; cutting
                    // the last two characters removes the final one, e.g. 'Rua A, 10, Centro, '
                    // becomes 'Rua A, 10, Centro'.
                    if (endereco.Length > 0)
                    {
                        endereco = endereco.Substring(0, endereco.Length - 2);
                        FormatarTexto(ref stringBuilder, endereco, impressora.QuantidadeColunas, TipoFormatacao.Center);
                    }

                    // The city line needs both the city name and the state.
                    if (!string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Cidade.NomeCidade) && !string.IsNullOrWhiteSpace(notaFiscal.Entidade.Endereco.Cidade.Estado))
                    {
                        FormatarTexto(ref stringBuilder, notaFiscal.Entidade.Endereco.Cidade.NomeCidade + ", " + notaFiscal.Entidade.Endereco.Cidade.Estado, impressora.QuantidadeColunas, TipoFormatacao.Center);
                    }
                }

                // QRCode
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                FormatarTexto(ref stringBuilder, "Consulta via leitor de QR Code", impressora.QuantidadeColunas, TipoFormatacao.Center);
                // The QR payload sits between tags that PrintDocument_PrintPage turns into a QR
                // image; FormatarTexto may split a long payload across lines, and those line
                // breaks are removed again before encoding.
                FormatarTexto(ref stringBuilder, "<ce><qrcode>", impressora.QuantidadeColunas);
                // A null QR code becomes an empty payload.
                FormatarTexto(ref stringBuilder, qrCode ?? "", impressora.QuantidadeColunas);
                FormatarTexto(ref stringBuilder, "</qrcode></ce>", impressora.QuantidadeColunas);
                FormatarTexto(ref stringBuilder, "Protocolo de Autorização: " + notaFiscal.ProtocoloAutorizacao, impressora.QuantidadeColunas, TipoFormatacao.Center);
                FormatarTexto(ref stringBuilder, new string('-', impressora.QuantidadeColunas));
                FormatarTexto(ref stringBuilder, new string(' ', impressora.QuantidadeColunas));

                // Case is kept so the QR payload and fiscal text are not altered; calls from the
                // mobile path skip the queue.
                ImprimirImpressora(impressora, stringBuilder, guilhotina: 1, isImprimirMaiusculo: false, isVerificarImprimindo: !isChamouDoMobile);

                // The print time is recorded only after ImprimirImpressora returns; an exception
                // there skips it and goes to the catch below.
                Repository.Fiscal.NotasFiscaisDAO.GravarDataHoraImpressaoDanfce(notaFiscal.CodigoNotaFiscal);
            }
            catch (Exception ex)
            {
                // The exception goes to Auxiliar.RecuperarErro and is not rethrown; the method
                // returns nothing to the caller.
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Imprimir danfe da NFCe no estilo ESC/POS
        /// </summary>
        /// <param name="notaFiscal"></param>
        /// <param name="itens"></param>
        /// <param name="formasPagamento"></param>
        /// <param name="qrCode"></param>
        /// <param name="isViaConsumidor"></param>
        /// <param name="isChamouDoMobile"></param>
        /// <param name="imp"></param>
        private static void ImprimirNFCePadrao(NotaFiscal notaFiscal, List<NotaFiscal.Item> itens, List<NotaFiscal.Pagamento> formasPagamento, string qrCode, bool isViaConsumidor, bool isChamouDoMobile, Domain.Entities.Cadastros.Impressora imp)
        {
        }

        #endregion

        #region "Imprimir Pedidos"

        /// <summary>
        /// Realizar impressões de pedidos dinamicamente
        /// </summary>
        /// <param name="tipo"></param>
        /// <param name="codigoPedido"></param>
        /// <param name="codigoItem"></param>
        /// <param name="isImpressaoExclusao"></param>
        /// <returns></returns>
        public static string RealizarImpressoesPedidos(int tipo = 0, int codigoPedido = 0, int codigoItem = 0, bool isImpressaoExclusao = false)
        {
            // Cleared so a previous call's error is not returned.
            StrErros = string.Empty;

            try
            {
                // Realiza o processamento de impressão
                using (var impressaoPedidoHandler = new Repository.Handlers.Impressoes.ImpressaoPedidoHandler(codigoPedido, codigoItem, tipo, isImpressaoExclusao))
                {
                    // Selection, layout and printing all happen inside the handler; this method
                    // only turns its exception into a message.
                    impressaoPedidoHandler.ImprimirPedido();
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                StrErros = ex.Message;
            }

            return StrErros;
        }

        #endregion

        #region Métodos Auxiliares

        /// <summary>
        /// Imprimir itens dos pedidos
        /// </summary>
        /// <param name="imp"></param>
        /// <param name="stringBuilder"></param>
        /// <param name="tipo"></param>
        /// <param name="itens"></param>
        /// <param name="isImpressaoExclusao"></param>
        private static void ImprimirItensPedido(Domain.Entities.Cadastros.Impressora imp, StringBuilder stringBuilder, int tipo, IEnumerable<Item> itens, bool isImpressaoExclusao)
        {
            // An empty builder means nothing was laid out: nothing is printed and no item is
            // confirmed.
            if (stringBuilder.Length == 0)
            {
                return;
            }

            // Tickets on ESC/POS printers go to ImpressaoTicketPadrao and skip the confirmation
            // loop below.
            if (tipo == 3 && imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.ESCPOS)
            {
                ImpressaoTicketPadrao(3, itens, imp);
                return;
            }

            // Skips the queue (isVerificarImprimindo false). Items are confirmed only when the
            // print returns true; ImprimirImpressora rethrows failures, so a failed print leaves
            // the items unconfirmed and the exception reaches the caller.
            if (ImprimirImpressora(imp, stringBuilder, 1, isImprimirMaiusculo: true, isImprimirSemSplit: false, isVerificarImprimindo: false))
            {
                foreach (var item in itens)
                {
                    // tipo 1 confirms in the comandas table, 2 in the deliveries table, 3 in the
                    // stock exits by order record and item code; any other tipo prints without
                    // confirming.
                    if (tipo == 1)
                    {
                        Repository.Vendas.PedidosDAO.ConfirmarImpressaoItem(Repository.Vendas.PedidosDAO.NomeTabelaComandas, item, isImpressaoExclusao);
                    }
                    else if (tipo == 2)
                    {
                        Repository.Vendas.PedidosDAO.ConfirmarImpressaoItem(Repository.Vendas.PedidosDAO.NomeTabelaDeliverys, item, isImpressaoExclusao);
                    }
                    else if (tipo == 3)
                    {
                        Repository.Estoque.SaidasDAO.ConfirmarImpressaoItem(item.RegistroPedido, item.CodigoItem);
                    }
                }
            }
        }

        /// <summary>
        /// Percorrer os itens dos pedidos para imprimir
        /// </summary>
        /// <param name="imp"></param>
        /// <param name="stringBuilder"></param>
        /// <param name="tipo"></param>
        /// <param name="codigoPedido"></param>
        /// <param name="informacao"></param>
        /// <param name="itens"></param>
        /// <param name="isImpressaoExclusao"></param>
        private static void PercorrerItensPedido(Domain.Entities.Cadastros.Impressora imp, ref StringBuilder stringBuilder, int tipo, int codigoPedido, string informacao,
            IEnumerable<Item> itens, bool isImpressaoExclusao)
        {
            // The flag turns true once the header has been written, so the header is built a
            // single time, from the first item, before that item's lines.
            bool isPrimeiroItem = false;
            foreach (Item item in itens)
            {
                if (!isPrimeiroItem)
                {
                    // For a tipo other than 1 or 2 this new order is used, so only item data and
                    // informacao fill the header.
                    Domain.Entities.Vendas.Pedido pedido = new Domain.Entities.Vendas.Pedido();

                    // Cabeçalho padrão da impressão
                    if (tipo == 1)
                    {
                        pedido = Repository.Vendas.PedidosDAO.Recuperar(Repository.Vendas.PedidosDAO.NomeTabelaComandas, codigoPedido);
                    }
                    else if (tipo == 2)
                    {
                        pedido = Repository.Vendas.PedidosDAO.Recuperar(Repository.Vendas.PedidosDAO.NomeTabelaDeliverys, codigoPedido);
                    }

                    FormatarTexto(ref stringBuilder, new string('-', imp.QuantidadeColunas));

                    // Delivery header: VellaVik orders show their external registration, store
                    // pickups show RETIRADA when delivery deductions are enabled, all others
                    // DELIVERY and the number; exclusion prints add (EXCLUSÃO).
                    if (tipo == 2)
                    {
                        if (pedido.IsVellaVik)
                        {
                            FormatarTexto(imp, ref stringBuilder, $"{AlinharEsquerda($"PEDIDO VELLAVIK {pedido.RegistroPedidoZTR} {(isImpressaoExclusao ? "(EXCLUSÃO)" : string.Empty)}", imp.QuantidadeColunas / 2)}" +
                                $"{AlinharDireita($"{DateTime.Now}", imp.QuantidadeColunas / 2)}", imp.QuantidadeColunas, TipoFormatacao.Center, true, true);
                        }
                        else if (Parametros.Configuracao.isUtilizarAbatimentoDelivery && pedido.isRetiradaEstabelecimento)
                        {
                            FormatarTexto(imp, ref stringBuilder, $"{AlinharEsquerda($"RETIRADA {pedido.CodigoPedido} {(isImpressaoExclusao ? "(EXCLUSÃO)" : string.Empty)}", imp.QuantidadeColunas / 2)}" +
                              $"{AlinharDireita($"{DateTime.Now}", imp.QuantidadeColunas / 2)}", imp.QuantidadeColunas, TipoFormatacao.Center, true, true);
                        }
                        else
                        {
                            FormatarTexto(imp, ref stringBuilder, $"{AlinharEsquerda($"DELIVERY {pedido.CodigoPedido} {(isImpressaoExclusao ? "(EXCLUSÃO)" : string.Empty)}", imp.QuantidadeColunas / 2)}" +
                                $"{AlinharDireita($"{DateTime.Now}", imp.QuantidadeColunas / 2)}", imp.QuantidadeColunas, TipoFormatacao.Center, true, true);
                        }
                    }
                    else
                    {
                        // Non-delivery orders use the caller-supplied informacao as the label.
                        FormatarTexto(imp, ref stringBuilder, $"{AlinharEsquerda(informacao + " " + (isImpressaoExclusao ? "(EXCLUSÃO)" : string.Empty), imp.QuantidadeColunas / 2)}" +
                        $"{AlinharDireita($"{DateTime.Now}", imp.QuantidadeColunas / 2)}", imp.QuantidadeColunas, TipoFormatacao.Center, true, true);
                    }

                    // The first item decides who is named: on exclusion the user who excluded it,
                    // otherwise its customer (falling back to the order's) and its attendant.
                    if (isImpressaoExclusao)
                    {
                        // Se for uma impressão de exclusão, escreve o nome do usuário que excluiu
                        if (!string.IsNullOrWhiteSpace(item.UsuarioExclusao.NomeUsuario))
                        {
                            FormatarTexto(ref stringBuilder, "ATENDENTE: " + item.UsuarioExclusao.NomeUsuario, imp.QuantidadeColunas);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(item.NomeCliente))
                        {
                            FormatarTexto(ref stringBuilder, "CLIENTE: " + item.NomeCliente, imp.QuantidadeColunas);
                        }
                        else if (!string.IsNullOrWhiteSpace(pedido.NomeCliente))
                        {
                            FormatarTexto(ref stringBuilder, "CLIENTE: " + pedido.NomeCliente, imp.QuantidadeColunas);
                        }

                        // Data de entrega
                        if (tipo == 2)
                        {
                            if (pedido.DataHoraEntrega != null && pedido.DataHoraEntrega != DateTime.MinValue && Parametros.Configuracao.isUtilizarAbatimentoDelivery)
                            {
                                FormatarTexto(imp, ref stringBuilder, $"DATA HORA DE ENTREGA: {pedido.DataHoraEntrega:dd/MM/yyyy HH:mm:ss}", imp.QuantidadeColunas, TipoFormatacao.Left, isNegrito: true);
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(item.Usuario.NomeUsuario))
                        {
                            FormatarTexto(ref stringBuilder, "ATENDENTE: " + item.Usuario.NomeUsuario, imp.QuantidadeColunas);
                        }
                    }

                    // An empty text with a column count still appends one padded blank line.
                    FormatarTexto(ref stringBuilder, string.Empty, imp.QuantidadeColunas);

                    if (isImpressaoExclusao)
                    {
                        FormatarTexto(imp, ref stringBuilder, $"******* EXCLUSÃO DE ITENS *******", imp.QuantidadeColunas, TipoFormatacao.Center, true, true);
                    }
                    else
                    {
                        FormatarTexto(ref stringBuilder, "ITENS", imp.QuantidadeColunas, TipoFormatacao.Center);
                    }

                    isPrimeiroItem = true;
                }

                // Each item starts with its own dashed separator.
                FormatarTexto(ref stringBuilder, new string('-', imp.QuantidadeColunas));

                // Formatar no caso de ser apenas o código, com remoção do tamanho no final do texto
                var nomeMercadoria = item.NomeMercadoriaAgrupamento;
                var tmn = item.Mercadoria.TamanhoPadrao.CodigoTamanho;

                // Categories set to print only the search code replace the name with that code,
                // joined with the codes of any extra products by '/', e.g. 12 and 34 give 12/34.
                // The replacement only shows for items without a size code, because the size
                // branches below read NomeMercadoriaAgrupamento.
                if (item.Mercadoria.Categoria.isImprimirSomenteCodigoPesquisa)
                {
                    nomeMercadoria = item.Mercadoria.CodigoPesquisa;
                    if (item.Mercadorias.Count > 0)
                    {
                        foreach (var idMercadoria in item.Mercadorias)
                        {
                            nomeMercadoria += "/" + idMercadoria.CodigoPesquisa;
                        } 
                    }
                }

                // Items with a size code have the size stripped from the end of the grouped name
                // by removing its last size-length + 3 characters, e.g. 'CALABRESA (G)' with size
                // G loses 4 characters and prints 'CALABRESA'. A name shorter than that makes
                // Substring throw.
                if (!string.IsNullOrEmpty(tmn))
                {
                    string meiaMeiaTmn = string.Empty;
                    var cat = Repository.Cadastros.CategoriasDAO.ObterCategoria(item.RegistroCategoria);

                    // Pizza categories split the name on '1/'. With two or more parts, each prints
                    // on its own line as '1/' plus the part with the size stripped; a single part
                    // prints unchanged. A TAMANHO line follows either way.
                    if (cat != null && cat.NomeCategoria.ToLower().StartsWith("pizza"))
                    {
                        string[] pdmTamanho = { "1/" };
                        string[] words = item.NomeMercadoriaAgrupamento.Split(pdmTamanho, StringSplitOptions.RemoveEmptyEntries);

                        for (var i = 0; i < words.Length; i++)
                        {
                            var idMercadoria = string.Empty;
                            if (words.Count() > 1)
                            {
                                idMercadoria = words[i];
                                // Example: '1/2 CALABRESA (G)1/2 MUSSARELA (G)' with size G splits
                                // into '2 CALABRESA (G)' and '2 MUSSARELA (G)', printed as '1/2
                                // CALABRESA' and '1/2 MUSSARELA'.
                                meiaMeiaTmn = "1/" + idMercadoria.Substring(0, idMercadoria.Length - (tmn.Length + 3));
                            }
                            else
                            {
                                meiaMeiaTmn = words[i];
                            }

                            // Quebra do título do item, ficando em várias linhas
                            FormatarTexto(imp, ref stringBuilder, meiaMeiaTmn, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                        }

                        // Pizza items always end with the default size line.
                        FormatarTexto(imp, ref stringBuilder, "TAMANHO: " + item.Mercadoria.TamanhoPadrao.CodigoTamanho, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                    }
                    else
                    // Verifica que a categoria possui a opção de inprimir tamanho
                    if (cat != null && cat.UtilizarTamanhoNaImpressao == true)
                    {
                        // Categories flagged to print the size get the stripped name plus a
                        // separate TAMANHO line; other categories get only the stripped name.
                        var idMercadoria = item.NomeMercadoriaAgrupamento.Substring(0, item.NomeMercadoriaAgrupamento.Length - (tmn.Length + 3));

                        // Quebra do título do item, ficando em várias linhas
                        FormatarTexto(imp, ref stringBuilder, idMercadoria, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);

                        FormatarTexto(imp, ref stringBuilder, "TAMANHO: " + item.Mercadoria.TamanhoPadrao.CodigoTamanho, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                    }
                    // Sem separar o tamanho no final da impressão
                    else
                    {
                        var idMercadoria = item.NomeMercadoriaAgrupamento.Substring(0, item.NomeMercadoriaAgrupamento.Length - (tmn.Length + 3));
                        FormatarTexto(imp, ref stringBuilder, idMercadoria, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                    }
                }
                else
                {
                    FormatarTexto(imp, ref stringBuilder, nomeMercadoria, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                }

                // Whole quantities print without decimals and fractional ones with three: with a
                // comma decimal separator, 2,000 becomes '2' and 1,500 stays '1,500'. The test
                // relies on the current culture writing decimals with a comma.
                FormatarTexto(imp, ref stringBuilder, "QTD: " + (!item.Quantidade.ToString().Replace(",000", string.Empty).Contains(",") ? item.Quantidade.ToString("N0") : item.Quantidade.ToString("N3")), imp.QuantidadeColunas, TipoFormatacao.Left, true, true);

                // Categories flagged to print inputs list the product's technical sheet for its
                // default size, one line per input: quantity, unit when named, name, and the input
                // size in parentheses when set, ending in ';'.
                if (item.Mercadoria.Categoria.isImprimirInsumos)
                {
                    var listaFichaTecnica = Repository.Cadastros.MercadoriasDAO.ListarFichaTecnicaPorMercadoria(item.Mercadoria.CodigoMercadoria, item.Mercadoria.TamanhoPadrao.CodigoTamanho);

                    if (listaFichaTecnica.Count > 0)
                    {

                        // A column count of 0 appends an empty line without padding.
                        FormatarTexto(ref stringBuilder, string.Empty, 0);
                        FormatarTexto(ref stringBuilder, "FICHA TÉCNICA", imp.QuantidadeColunas, TipoFormatacao.Center);
                        FormatarTexto(ref stringBuilder, new string('-', imp.QuantidadeColunas / 2), imp.QuantidadeColunas, TipoFormatacao.Center);

                        foreach (var ficha in listaFichaTecnica)
                        {
                            // Formatar e mostrar a mercadoria
                            var mercadoria = ficha.NomeMercadoria;

                            if (!string.IsNullOrWhiteSpace(ficha.RegistroTamanhoInsumo))
                            {
                                mercadoria += $" ({ficha.RegistroTamanhoInsumo})";
                            }

                            // Formatar e mostrar a unidade
                            var unidade = string.Empty;
                            if (!string.IsNullOrWhiteSpace(ficha.Unidade.NomeUnidade))
                            {
                                unidade = $" {ficha.Unidade.NomeUnidade}";
                            }

                            FormatarTexto(ref stringBuilder, $"{ficha.Quantidade}{unidade} {mercadoria};", imp.QuantidadeColunas);
                        }
                    }
                }

                // Complements are grouped by type name in display order, each type a bold header
                // followed by its complements, with quantities formatted like the item quantity.
                // Items with only observations print nothing here because the grouping is empty.
                if (item.Complementos.Count > 0 || item.Observacoes.Count > 0)
                {
                    var complementosAgrupados =
                        from obj in item.Complementos.OrderBy(x => x.TipoComplemento.OrdemExibicao)
                        group obj by obj.TipoComplemento.NomeTipoComplemento
                        into grp
                        select new
                        {
                            NomeTipoComplemento = grp.Key,
                            Complementos = grp.Select(x => x).ToList()
                        };

                    if (complementosAgrupados.Count() > 0)
                    {
                        // Adiciona complementos
                        FormatarTexto(imp, ref stringBuilder, "COMPLEMENTOS", imp.QuantidadeColunas, TipoFormatacao.Center, true, true);

                        foreach (var complementoss in complementosAgrupados)
                        {
                            FormatarTexto(imp, ref stringBuilder, complementoss.NomeTipoComplemento, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);

                            // Percore a lista de complementações separados pela categoria (tipo)
                            foreach (var comp in complementoss.Complementos)
                            {
                                FormatarTexto(imp, ref stringBuilder, $" > {comp.NomeComplemento}(QTD: {(!comp.Quantidade.ToString().Replace(",000", string.Empty).Contains(",") ? comp.Quantidade.ToString("N0") : comp.Quantidade.ToString("N3"))})", imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                            }
                        }
                    }
                }

                // Standard observations and the free-text note print under separate headings after
                // a blank line.
                if (item.Observacoes.Count > 0 || !string.IsNullOrWhiteSpace(item.Observacao))
                {
                    FormatarTexto(ref stringBuilder, string.Empty, 0);

                    if (item.Observacoes.Count > 0)
                    {
                        FormatarTexto(imp, ref stringBuilder, "OBSERVAÇÕES", imp.QuantidadeColunas, TipoFormatacao.Left, true, true);

                        // Percore a lista de observações do item
                        foreach (var obs in item.Observacoes)
                        {
                            FormatarTexto(imp, ref stringBuilder, " *" + obs.NomeObservacao, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(item.Observacao))
                    {
                        // Imprime a observação do item do pedido
                        FormatarTexto(imp, ref stringBuilder, "INFORMAÇÕES ADICIONAIS", imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                        FormatarTexto(imp, ref stringBuilder, "> " + item.Observacao, imp.QuantidadeColunas, TipoFormatacao.Left, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Enviar para a impressora o conteúdo
        /// </summary>
        /// <param name="imp"></param>
        /// <param name="stringBuilder"></param>
        /// <param name="guilhotina"></param>
        /// <param name="autenticaoQRCode"></param>
        /// <returns></returns>
        private static bool ImprimirImpressora(Domain.Entities.Cadastros.Impressora imp, StringBuilder stringBuilder, int guilhotina = 0, string autenticaoQRCode = "",
            bool isImprimirSemSplit = true, bool isImprimirMaiusculo = true, bool isVerificarImprimindo = true)
        {
            // Returns true once Print completes. Any exception is rethrown after the finally block
            // has released the queue, so a call that returns always returns true.
            bool funcionou = false;

            Random r = new Random();
            // Queue number drawn from [MIN_RANDOM_IMPRESSAO, MAX_RANDOM_IMPRESSAO); Random.Next
            // excludes the upper bound.
            int randomImpressao = r.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);

            try
            {
                if (isVerificarImprimindo)
                {
                    // Adiciona essa impressão na fila de impressão
                    // Para não salvar na fila os valores iguais, realiza-se a comparação de cada
                    lock (FilaImpressao)
                    {
                        // Redraws until the number is not already queued, so the Remove in finally
                        // deletes only this job's entry.
                        while (FilaImpressao.Contains(randomImpressao))
                        {
                            randomImpressao = r.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);
                        }

                        FilaImpressao.Add(randomImpressao);
                    }

                    // Fica num looping até que termine a impressão do anterior
                    int saidaLoop = 0;
                    // A job leaves this loop only when no print is running and its number is the
                    // smallest queued one; it claims IsImprimindo inside the same lock. Queued
                    // jobs run one at a time in order of their numbers, e.g. a later job holding
                    // 15 goes before an earlier one holding 40. Jobs that skip the queue do not
                    // take part.
                    while (saidaLoop == 0)
                    {
                        // Aguarda enquanto outra impressão estiver em andamento
                        while (IsImprimindo)
                        {
                        }

                        // Verifica se o código desta impressão é o menor valor da fila de impressão
                        lock (FilaImpressao)
                        {
                            if (!IsImprimindo && FilaImpressao.Min() == randomImpressao)
                            {
                                saidaLoop = 1;
                                IsImprimindo = true;
                            }
                        }
                    }
                }

                // Realiza-se a quebra de linha de acordo com o valor definido da impressora
                if (imp.QuantidadeSaltoLinhas > 0)
                {
                    // Appends QuantidadeSaltoLinhas empty lines after the content, e.g. 3 adds
                    // three line breaks.
                    for (int i = 1; i <= imp.QuantidadeSaltoLinhas; i++)
                    {
                        stringBuilder.AppendLine();
                    }
                }

                // Realiza a impressão do texto passado no parâmetro
                DadosImpressao = new Tuple<string, string, int>(isImprimirMaiusculo ? stringBuilder.ToString().ToUpper() : stringBuilder.ToString(), imp.Fonte, imp.TamanhoFonte);
                // DadosImpressao, set just above, is the only channel to the PrintPage handler, so
                // it must be set before Print; Print raises PrintPage on this thread before it
                // returns.
                using var impressao = new System.Drawing.Printing.PrintDocument();
                impressao.PrintPage += PrintDocument_PrintPage;
                // PortaImpressora is used as the system printer name; a name the system does not
                // know makes Print fail with an exception.
                impressao.PrinterSettings.PrinterName = imp.PortaImpressora;
                impressao.DefaultPageSettings.Landscape = false;
                impressao.Print();

                funcionou = true;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure, so a failed job never leaves the queue blocked.
                if (isVerificarImprimindo)
                {
                    // Remove da fila de impressão
                    lock (FilaImpressao)
                    {
                        FilaImpressao.Remove(randomImpressao);
                        IsImprimindo = false;
                    }
                }
            }

            return funcionou;
        }

        /// <summary>
        /// Handler attached to every PrintDocument created in ImprimirImpressora; it reads the job
        /// only from DadosImpressao.
        /// </summary>
        private static void PrintDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {
                // Without a Graphics surface nothing is drawn; DadosImpressao is still cleared by
                // finally.
                if (e.Graphics is null) return;

                System.Drawing.Printing.PrintDocument printDocument = sender as System.Drawing.Printing.PrintDocument;
                if (printDocument is not null)
                {
                    string qrCode = string.Empty;
                    string central = string.Empty;
                    string posicao = string.Empty;

                    // The tag search is case-insensitive, so uppercased text still matches. The
                    // text is cut into three parts: before <ce><qrcode> (kept in qrCode), the
                    // payload between the tags (central), and the text after the last
                    // </qrcode></ce> (posicao).
                    if (DadosImpressao.Item1.ToLower().Contains("<ce><qrcode>"))
                    {
                        qrCode = $"{DadosImpressao.Item1[0..DadosImpressao.Item1.ToLower().IndexOf("<ce><qrcode>")]}";

                        int indiceInicial = DadosImpressao.Item1.ToLower().IndexOf("<ce><qrcode>") + "<ce><qrcode>".Length;
                        int indiceFinal = DadosImpressao.Item1.ToLower().LastIndexOf("</qrcode></ce>");
                        // Line breaks added when the payload was wrapped to the column width are
                        // removed, so the QR encodes one continuous string.
                        central = DadosImpressao.Item1.Substring(startIndex: indiceInicial, length: indiceFinal - indiceInicial)
                            .Replace("\n", string.Empty)
                            .Replace("\r", string.Empty);

                        // Starts at the last closing tag and removes the tag itself, leaving only
                        // the trailing text.
                        posicao = DadosImpressao.Item1.Substring(DadosImpressao.Item1.ToLower().LastIndexOf("</qrcode></ce>"),
                            DadosImpressao.Item1.Length - DadosImpressao.Item1.ToLower().IndexOf("</qrcode></ce>")).Replace("</qrcode></ce>", string.Empty);
                    }

                    // Falls back to Calibri when no font name is set and to size 10 when the size
                    // is 0.
                    using (Font conferenciaFont = new Font(string.IsNullOrWhiteSpace(DadosImpressao.Item2) ? "Calibri" : DadosImpressao.Item2, DadosImpressao.Item3 == 0 ? 10 : DadosImpressao.Item3))
                    {
                        using (SolidBrush blackBrush = new SolidBrush(Color.Black))
                        {
                            if (!string.IsNullOrWhiteSpace(qrCode))
                            {
                                // The leading text is drawn from the top-left of the printable
                                // area with eight extra line breaks after it.
                                e.Graphics.DrawString($"{qrCode}" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n", conferenciaFont, blackBrush, new RectangleF(0, 0
                                , printDocument.DefaultPageSettings.PrintableArea.Width, printDocument.DefaultPageSettings.PrintableArea.Height));
                            }
                            else
                            {
                                // Without tags the whole text is drawn as one block in the
                                // printable area. The handler never sets HasMorePages, so
                                // everything goes on one page, and text beyond the area's height
                                // is not drawn.
                                e.Graphics.DrawString(DadosImpressao.Item1, conferenciaFont, blackBrush, new RectangleF(0, 0
                                                    , printDocument.DefaultPageSettings.PrintableArea.Width, printDocument.DefaultPageSettings.PrintableArea.Height));
                            }

                            if (!string.IsNullOrWhiteSpace(central))
                            {
                                var zxing = GerarQRCode(central);

                                // The QR image is centred horizontally, and its top is estimated
                                // from the total character count divided by 2.8, e.g. 560
                                // characters place it 200 units down.
                                e.Graphics.DrawImage(zxing, (e.PageBounds.Width - (zxing.Width)) / 2, (float)DadosImpressao.Item1.Length / (float)2.8, zxing.Width, zxing.Height);

                                if (!string.IsNullOrWhiteSpace(posicao))
                                {
                                    // The trailing text is drawn centred just under the QR image.
                                    e.Graphics.DrawString(posicao, conferenciaFont, blackBrush, new RectangleF(0,
                                        ((float)DadosImpressao.Item1.Length / (float)2.8) + zxing.Height,
                                        printDocument.DefaultPageSettings.PrintableArea.Width, printDocument.DefaultPageSettings.PrintableArea.Height),
                                        new StringFormat()
                                        {
                                            Alignment = StringAlignment.Center
                                        }
                                    );
                                }
                            }
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                // Drawing errors go to Auxiliar.RecuperarErro and are not rethrown, so Print
                // returns normally and ImprimirImpressora returns true.
                Auxiliar.RecuperarErro(ex);
                return;
            }
            finally
            {
                // Cleared after every page so the next job cannot draw stale text.
                DadosImpressao = new Tuple<string, string, int>(string.Empty, string.Empty, 0);
            }
        }

        /// <summary>
        /// Percorrer os itens de impressão quando for conferência
        /// </summary>
        /// <param name="imp"></param>
        /// <param name="stringBuilder"></param>
        /// <param name="tipo"></param>
        /// <param name="itens"></param>
        private static void PercorrerItensImpressao(Domain.Entities.Cadastros.Impressora imp, ref StringBuilder stringBuilder, List<Item> listaItens, bool isAgruparCliente, string nomeCliente, string tipo)
        {
            // Prints the items of a conference. With isAgruparCliente only the items of
            // nomeCliente are used, headed by the name and their subtotal sum. Items with equal
            // name, price, complements, note, product, size and category merge into one line with
            // summed quantity and extras, sorted by name, and each merged Subtotal is added to the
            // static ValorTotal.
            List<Item> listaItensFiltrados = listaItens;

            FormatarTexto(ref stringBuilder, new string(' ', imp.QuantidadeColunas));
            if (isAgruparCliente)
            {
                listaItensFiltrados = listaItens.Where(i => i.NomeCliente == nomeCliente).ToList();

                // The filter above ran with the original name, so blank names still match their
                // own items before being shown as * CLIENTE NÃO DEFINIDO *.
                decimal valClientes = listaItensFiltrados.Sum(i => i.Subtotal);

                if (string.IsNullOrWhiteSpace(nomeCliente))
                {
                    nomeCliente = "* CLIENTE NÃO DEFINIDO *";
                }
                FormatarTexto(imp, ref stringBuilder, new string('-', imp.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
                FormatarTexto(imp, ref stringBuilder, AlinharEsquerda(nomeCliente, imp.QuantidadeColunas / 2) + AlinharDireita($"R$ {valClientes.ToString("N")}", imp.QuantidadeColunas / 2), 0, TipoFormatacao.Left, false, false);
                FormatarTexto(imp, ref stringBuilder, new string('-', imp.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
            }

            // Obtém a lista dos itens que foram agrupados pela descrição e preços iguais
            var itensAgrupados =
                from row in listaItensFiltrados
                group row by new { row.NomeMercadoriaAgrupamento, row.Preco, row.StrComplementos, row.Observacao, row.Mercadoria.CodigoMercadoria, row.Mercadoria.TamanhoPadrao.CodigoTamanho, row.RegistroCategoria } into g
                select new Item
                {
                    // Merge example: two lines of the same drink at 5.00, quantity 1 each, with no
                    // complements or note, become one line with quantity 2. This projection does
                    // not copy Mercadoria, RegistroCategoria or Observacao, which are read from
                    // the second projection.
                    NomeMercadoriaAgrupamento = g.Key.NomeMercadoriaAgrupamento,
                    StrComplementos = g.Key.StrComplementos,
                    Preco = g.Key.Preco,
                    Quantidade = g.Sum(x => x.Quantidade),
                    Acrescimo = g.Sum(x => x.Acrescimo),
                    Observacoes = g.SelectMany(x => x.Observacoes).ToList()
                };

            var itensAgrupados2 =
                from row in listaItensFiltrados
                group row by new { row.NomeMercadoriaAgrupamento, row.Preco, row.StrComplementos, row.Observacao, row.Mercadoria.CodigoMercadoria, row.Mercadoria.TamanhoPadrao.CodigoTamanho, row.RegistroCategoria } into g
                select new Item
                {
                    // Same grouping key over the same source; after the stable OrderBy by name
                    // below, index i of both lists refers to the same group.
                    NomeMercadoriaAgrupamento = g.Key.NomeMercadoriaAgrupamento,
                    Mercadoria = g.First().Mercadoria,
                    StrComplementos = g.Key.StrComplementos,
                    Preco = g.Key.Preco,
                    RegistroCategoria = g.Key.RegistroCategoria,
                    Quantidade = g.Sum(x => x.Quantidade),
                    Acrescimo = g.Sum(x => x.Acrescimo),
                    Observacoes = g.SelectMany(x => x.Observacoes).ToList(),
                    Observacao = g.Key.Observacao
                };

            // Realiza a ordenação pelo nome
            var listaOrdenadaFinal = itensAgrupados.OrderBy(x => x.NomeMercadoriaAgrupamento).ToList();

            // Realiza a ordenação pelo nome
            var listaOrdenadaFinal2 = itensAgrupados2.OrderBy(x => x.NomeMercadoriaAgrupamento).ToList();

            // Description width for PDV rows: the other three columns take 8 + 8 + 9 = 25, leaving
            // 23 on a 48-column printer.
            int qtdeOcupada = imp.QuantidadeColunas - 25;

            // Formata o texto dos métodos percorridos acima
            if (tipo == "PDV")
            {
                FormatarTexto(imp, ref stringBuilder, new string('-', imp.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
                FormatarTexto(imp, ref stringBuilder, AlinharEsquerda("Descrição", qtdeOcupada) + AlinharDireita("Qtd", 8) + AlinharDireita($"Vl Unit", 8) + AlinharDireita($"Vl Total", 9), 0, TipoFormatacao.Left, false, false);
                FormatarTexto(imp, ref stringBuilder, new string('-', imp.QuantidadeColunas), 0, TipoFormatacao.Left, false, false);
            }
            for (int i = 0; i < listaOrdenadaFinal.Count; i++)
            {
                // Added before any price adjustment further down, using the merged item's
                // Subtotal.
                ValorTotal += listaOrdenadaFinal[i].Subtotal;
                var listaObs = listaOrdenadaFinal2[i].Observacoes;

                // Cabeçalho padrão da impressão
                if (tipo == "PDV")
                {
                    FormatarTexto(imp, ref stringBuilder, AlinharEsquerda(Auxiliar.QuebrarTexto(listaOrdenadaFinal[i].NomeMercadoriaAgrupamento, qtdeOcupada), qtdeOcupada)
                        + AlinharDireita(listaOrdenadaFinal[i].Quantidade.ToString("N"), 8)
                        + AlinharDireita(listaOrdenadaFinal[i].Preco.ToString("N"), 8)
                        + AlinharDireita(listaOrdenadaFinal[i].Subtotal.ToString("N"), 9), 0, TipoFormatacao.Left, false, false);
                }
                else
                {
                    var tmn = listaOrdenadaFinal2[i].Mercadoria.TamanhoPadrao.CodigoTamanho;
                    if (!string.IsNullOrEmpty(tmn))
                    {
                        string meiaMeiaTmn = string.Empty;
                        var cat = Repository.Cadastros.CategoriasDAO.ObterCategoria(listaOrdenadaFinal2[i].RegistroCategoria);

                        // && binds tighter than ||, so any name containing '1/' takes this path
                        // even when the category is missing or not a pizza. Every part is stripped
                        // of the size and prefixed with '1/', all parts are joined on one line,
                        // and a Tamanho line follows.
                        if (cat != null && cat.NomeCategoria.ToLower().StartsWith("pizza") || listaOrdenadaFinal2[i].NomeMercadoriaAgrupamento.Contains("1/"))
                        {
                            string[] pdmTamanho = { "1/" };
                            string[] words = listaOrdenadaFinal2[i].NomeMercadoriaAgrupamento.Split(pdmTamanho, StringSplitOptions.RemoveEmptyEntries);
                            string novoResultado = string.Empty;

                            for (var x = 0; x < words.Length; x++)
                            {
                                string idMercadoria = string.Empty;
                                idMercadoria = words[x];
                                // Even a single part is stripped and prefixed here: 'CALABRESA
                                // (G)' in a pizza category prints as '1/CALABRESA'.
                                meiaMeiaTmn = "1/" + idMercadoria.Substring(0, idMercadoria.Length - (tmn.Length + 3));

                                novoResultado = novoResultado + meiaMeiaTmn + " ";
                            }

                            // Quebra do título do item, ficando em várias linhas
                            FormatarTexto(imp, ref stringBuilder, novoResultado, imp.QuantidadeColunas, TipoFormatacao.Left, false, false);
                            FormatarTexto(ref stringBuilder, "Tamanho: " + listaOrdenadaFinal2[i].Mercadoria.TamanhoPadrao.CodigoTamanho, imp.QuantidadeColunas, TipoFormatacao.Left);
                        }
                        else
                        {
                            // Sized items outside the fraction path keep their full name, size
                            // included, prefixed with '##'.
                            FormatarTexto(imp, ref stringBuilder, "## " + listaOrdenadaFinal[i].NomeMercadoriaAgrupamento, imp.QuantidadeColunas, TipoFormatacao.Left, false, false);
                        }
                    }
                    else
                    {
                        FormatarTexto(imp, ref stringBuilder, "## " + listaOrdenadaFinal[i].NomeMercadoriaAgrupamento, imp.QuantidadeColunas, TipoFormatacao.Left, false, false);
                    }

                    // Imprime o item sem acréscimo salvo
                    int qtdeOcupada2 = imp.QuantidadeColunas - 28;

                    // The value line uses 6 + 12 + 10 = 28 fixed columns for quantity, unit price
                    // and extra; the line total is right-aligned in the remaining width, 20 on a
                    // 48-column printer.
                    string aux = string.Empty;
                    if (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia)
                    {
                        // Visible extras are shown as '+ R$' next to the price and are included in
                        // the line total.
                        aux = listaOrdenadaFinal[i].Acrescimo == 0 ? string.Empty : $"+ R$ {listaOrdenadaFinal[i].Acrescimo.ToString("N")}";
                    }
                    else
                    {
                        // Hidden extras are spread into the unit price instead: price 10.00,
                        // quantity 2 and extras 3.00 give 11.50 each and a line total of 23.00. A
                        // merged quantity of zero makes this division throw.
                        listaOrdenadaFinal[i].Preco += listaOrdenadaFinal[i].Acrescimo / listaOrdenadaFinal[i].Quantidade;
                    }

                    FormatarTexto(ref stringBuilder, $"{AlinharEsquerda(!listaOrdenadaFinal[i].Quantidade.ToString().Replace(",000", string.Empty).Contains(",") ? listaOrdenadaFinal[i].Quantidade.ToString("N0") : listaOrdenadaFinal[i].Quantidade.ToString("N3"), 6)}" +
                        $"{AlinharEsquerda("x R$ " + listaOrdenadaFinal[i].Preco.ToString("N"), 12)}" +
                            $"{AlinharEsquerda(aux, 10)}" +
                            $"{AlinharDireita("R$ " + ((listaOrdenadaFinal[i].Preco * listaOrdenadaFinal[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? listaOrdenadaFinal[i].Acrescimo : 0)).ToString("N"), qtdeOcupada2)}", 0, TipoFormatacao.Left);
                }

                // Complement details, standard observations and the free-text note all print only
                // when this option is on.
                if (Parametros.Configuracao.isImprimirDescricaoAcrescimoConferencia)
                {
                    // Verifica quais tipos de complementações serão exibidos
                    if (!string.IsNullOrWhiteSpace(listaOrdenadaFinal[i].StrComplementos))
                    {
                        // Desserializar os complementos do item
                        var complementos = Auxiliar.Deserializar<List<Complemento>>(listaOrdenadaFinal[i].StrComplementos);

                        // Percore as categorias de complementações
                        var agp =
                            from obj in complementos.OrderBy(x => x.TipoComplemento.OrdemExibicao)
                            group obj by obj.TipoComplemento.NomeTipoComplemento
                            into grp
                            select new
                            {
                                NomeTipoComplemento = grp.Key,
                                Complementos = grp.Select(x => x).ToList()
                            };

                        // Complements from StrComplementos are grouped by type in display order,
                        // each type under a centred dashed header sized like the other section
                        // titles.
                        foreach (var c in agp.ToList())
                        {
                            int qtdeTraco = (imp.QuantidadeColunas - c.NomeTipoComplemento.Length - 2) / 2;

                            FormatarTexto(imp, ref stringBuilder, $"{new string('-', qtdeTraco)} {c.NomeTipoComplemento} {new string('-', qtdeTraco)}", imp.QuantidadeColunas, TipoFormatacao.Center, isNegrito: true, isExpandido: true);

                            // Percore a lista de complementações
                            foreach (var item in c.Complementos)
                            {
                                // Line format: '>' then the quantity and a space when above 1, the
                                // name, and the subtotal in current-culture currency when
                                // positive; e.g. 2 BACON costing 4.00 prints '>2 BACON (+ R$
                                // 4,00)' under pt-BR.
                                var outKey = $">";
                                if (item.Quantidade > 1)
                                {
                                    outKey += $"{item.Quantidade} ";
                                }

                                outKey += $"{item.NomeComplemento}";

                                if (item.Subtotal > 0)
                                {
                                    outKey += $" (+ {item.Subtotal:C})";
                                }

                                FormatarTexto(imp, ref stringBuilder, outKey, imp.QuantidadeColunas, isNegrito: true, isExpandido: true);
                            }
                        }
                    }

                    // Observations are merged from every original line of the group, so a repeated
                    // observation appears once per original line.
                    if (listaObs.Count >= 1)
                    {
                        var textFinal = "OBSERVAÇÕES";
                        int qtdeTraco = (imp.QuantidadeColunas - textFinal.Length - 2) / 2;

                        FormatarTexto(ref stringBuilder, $"{new string('*', qtdeTraco)} {textFinal} {new string('*', qtdeTraco)}", imp.QuantidadeColunas);

                        // Método auxiliar que percorre as observações dos itens do pedido
                        foreach (var obs in listaObs)
                        {
                            FormatarTexto(ref stringBuilder, $" > {obs.NomeObservacao}", imp.QuantidadeColunas);
                        }
                    }

                    // The free-text note is part of the grouping key, so each merged line carries
                    // exactly one note.
                    if (!string.IsNullOrEmpty(listaOrdenadaFinal2[i].Observacao))
                    {
                        FormatarTexto(ref stringBuilder, "INFORMAÇÕES ADICIONAIS", imp.QuantidadeColunas);
                        FormatarTexto(ref stringBuilder, listaOrdenadaFinal2[i].Observacao, imp.QuantidadeColunas);
                        FormatarTexto(ref stringBuilder, new string('-', imp.QuantidadeColunas), 0, TipoFormatacao.Left);
                    }
                }
            }
        }

        /// <summary>
        /// Método para alinhar o texto à esquerda (tamanho definido pelo usuário)
        /// </summary>
        /// <param name="texto"></param>
        /// <param name="tamanho"></param>
        /// <returns></returns>
        private static string AlinharEsquerda(string texto, int tamanho)
        {
            // Trims both ends, then pads on the right to tamanho, since result + tam equals
            // tamanho. Text longer than tamanho is returned whole, not cut, and a negative tamanho
            // throws. Example: ' ABC ' with 6 gives 'ABC   '.
            texto = texto.TrimStart().TrimEnd();

            // Insere o espaçamento após o texto informado
            int tam = texto.Length;
            int result = tamanho - tam;
            return texto.PadRight(result + tam, ' ');
        }

        /// <summary>
        /// Método para alinhar o texto à direita
        /// </summary>
        /// <param name="texto"></param>
        /// <param name="tamanho"></param>
        /// <returns></returns>
        private static string AlinharDireita(string texto, int tamanho)
        {
            // Mirror of AlinharEsquerda: 'ABC' with 6 gives '   ABC', and longer text is returned
            // whole.
            texto = texto.TrimStart().TrimEnd();

            // Insere o espaçamento antes do texto informado
            int tam = texto.Length;
            int result = tamanho - tam;
            return texto.PadLeft(result + tam, ' ');
        }

        /// <summary>
        /// Método para alinhar o texto ao centro
        /// </summary>
        /// <param name="texto"></param>
        /// <param name="tamanho"></param>
        /// <returns></returns>
        private static string AlinharCentro(string texto, int tamanho)
        {
            // Left-pads by half the free space, rounded up, and adds no right padding: 11
            // characters in 48 columns leave 37, so 19 spaces go in front and the result is 30
            // characters long.
            texto = texto.TrimStart().TrimEnd();

            // Calcula o espaçamento restante em relação ao texto informado
            int tam = texto.Length;
            int result = tamanho - tam;

            // Realiza a divisão do resultado, e foca em divisão com 2 valores
            var calc = result % 2;
            int divisao = result / 2;

            // Faz com que a divisão exceda em 1 espaçamento, para conseguir alinhar corretamente a direita
            if (calc > 0)
                divisao = divisao + 1;

            return texto.PadLeft(divisao + tam, ' ');
        }

        /// <summary>
        /// Formata o texto para impressão com base na quantidade de caracteres da impressão e o tipo de alinhamento
        /// </summary>
        /// <param name="stringBuilder"></param>
        /// <param name="texto"></param>
        /// <param name="quantidadeColunas"></param>
        /// <param name="tipo"></param>
        private static void FormatarTexto(ref StringBuilder stringBuilder, string texto, int quantidadeColunas = 0, TipoFormatacao tipo = TipoFormatacao.Left)
        {
            // Splits the text into column-wide chunks, aligns each and appends each as its own
            // line; with no column count the text is appended unchanged as one line.
            if (quantidadeColunas > 0)
            {
                int tamanhoTexto = texto.Length;
                int x = 0;
                // Runs length / columns + 1 times. With 48 columns, 100 characters give chunks of
                // 48, 48 and 4; exactly 96 give two, because the empty third chunk ends the
                // method; an empty text gives one padded blank line.
                for (int i = 0; i <= tamanhoTexto / quantidadeColunas; i++)
                {
                    int prt = i.Equals(0) ? 0 : quantidadeColunas * i;

                    int qtd = tamanhoTexto > (quantidadeColunas * (i + 1)) ? quantidadeColunas : tamanhoTexto - x;

                    // From the second chunk on, a chunk that is empty or only whitespace ends the
                    // whole call, so any text after it is not appended.
                    if (prt >= quantidadeColunas && quantidadeColunas != 0 && string.IsNullOrWhiteSpace(texto.Substring(prt, qtd)))
                    {
                        return;
                    }

                    // Each aligner trims its chunk, so spaces falling at chunk boundaries are
                    // lost.
                    switch (tipo)
                    {
                        case TipoFormatacao.Center:
                            stringBuilder.AppendLine(AlinharCentro(texto.Substring(prt, qtd), quantidadeColunas));
                            break;
                        case TipoFormatacao.Right:
                            stringBuilder.AppendLine(AlinharDireita(texto.Substring(prt, qtd), quantidadeColunas));
                            break;
                        case TipoFormatacao.Left:
                            stringBuilder.AppendLine(AlinharEsquerda(texto.Substring(prt, qtd), quantidadeColunas));
                            break;
                        default:
                            break;
                    }

                    x += qtd;
                }
            }
            else
            {
                stringBuilder.AppendLine(texto);
            }
        }

        /// <summary>
        /// Formata o texto para impressão com base na quantidade de caracteres da impressão e o tipo de alinhamento
        /// Técnica de sobrecarga de método
        /// </summary>
        /// <param name="stringBuilder"></param>
        /// <param name="texto"></param>
        /// <param name="quantidadeColunas"></param>
        /// <param name="tipo"></param>
        private static void FormatarTexto(Domain.Entities.Cadastros.Impressora imp, ref StringBuilder stringBuilder, string texto, int quantidadeColunas = 0,
            TipoFormatacao tipo = TipoFormatacao.Left, bool isNegrito = false, bool isExpandido = false)
        {
            // Faz a formatação para expandir o texto
            if (isExpandido)
            {
                // Para impressoras MK, Epson, Bematech e ESC/POS
                if (imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.MK || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Epson
                    || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Bematech || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.ESCPOS)
                {
                    // MK, Epson, Bematech and ESC/POS models get a two-character control sequence
                    // before the text; no matching sequence is appended after it for these models.
                    stringBuilder.Append(char.ConvertFromUtf32(27) + char.ConvertFromUtf32(86));
                }

                // Para Rongta
                else if (imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Rongta || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Bematech_Serial)
                {
                    // Rongta and serial Bematech use the <e> marker and wrap at half the width,
                    // e.g. 48 becomes 24 characters per line.
                    stringBuilder.Append("<e>");
                    quantidadeColunas = quantidadeColunas / 2;
                }
            }

            // Faz a formatação para  negritar (maior)
            if (isNegrito)
            {
                // Para impressoras MK, Epson, Bematech e ESC/POS
                if (imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.MK || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Epson
                    || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Bematech || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.ESCPOS)
                {
                    // Bold on these models also sets TamanhoFonte on the printer object to 12.
                    // PrintDocument_PrintPage draws the whole job in one font, so any bold line
                    // makes the entire print use size 12, and the change stays on imp for later
                    // jobs built with it.
                    imp.TamanhoFonte = 12;
                    stringBuilder.Append(char.ConvertFromUtf32(27) + $"{char.ConvertFromUtf32(69)}");
                }

                // Para Rongta
                else if (imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Rongta || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Bematech_Serial)
                {
                    stringBuilder.Append("<b>");
                }
            }

            // Markers carry no line breaks of their own: the opening marker starts the first
            // wrapped line, and the closing marker, added after the last AppendLine, starts the
            // following line.
            FormatarTexto(ref stringBuilder, texto, quantidadeColunas, tipo);

            // Faz a formatação para negritar (maior)
            if (isNegrito)
            {
                // Para impressoras MK, Epson, Bematech e ESC/POS
                if (imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.MK || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Epson
                    || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Bematech || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.ESCPOS)
                {
                    stringBuilder.Append(char.ConvertFromUtf32(27) + $"{char.ConvertFromUtf32(70)}");
                }

                // Para Rongta
                else if (imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Rongta || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Bematech_Serial)
                {
                    stringBuilder.Append("</b>");
                }
            }

            // Faz a formatação para desfazer a expandição do texto
            if (isExpandido)
            {
                // Para Rongta
                if (imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Rongta || imp.ModeloImpressora == Domain.Entities.Cadastros.Impressora.Modelo.Bematech_Serial)
                {
                    stringBuilder.Append("</e>");
                }
            }
        }

        /// <summary>
        /// Encodes the string as a QR code bitmap for PrintDocument_PrintPage; the caller receives
        /// a new image each time.
        /// </summary>
        public static System.Drawing.Image GerarQRCode(string qrCode)
        {
            var margem = 0;

            // 150 × 150 QR code with no margin, rendered by ZXing as raw 32-bit pixel data.
            var barcodeWriter = new ZXing.BarcodeWriterPixelData
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions
                {
                    Height = 150,
                    Width = 150,
                    Margin = margem,
                }
            };

            var pixelData = barcodeWriter.Write(qrCode);
            using (var bitmap = new Bitmap(pixelData.Width, pixelData.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            using (MemoryStream ms = new MemoryStream())
            {
                // For 32-bit pixels each row is width × 4 bytes, already a multiple of 4, so the
                // copied buffer lines up row for row with the locked bitmap memory.
                var bitmapData = bitmap.LockBits(new Rectangle(0, 0, pixelData.Width, pixelData.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                try
                {
                    // we assume that the row stride of the bitmap is aligned to 4 byte multiplied by the width of the image   
                    Marshal.Copy(pixelData.Pixels, 0, bitmapData.Scan0, pixelData.Pixels.Length);
                }
                finally
                {
                    // Unlocked in finally, so the bitmap is released from the lock even when the
                    // copy throws.
                    bitmap.UnlockBits(bitmapData);
                }

                // Round-trips through an in-memory BMP; the final new Bitmap copy is needed
                // because an image loaded with Image.FromStream depends on its stream, which is
                // disposed when this method returns.
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                ms.Position = 0;

                using (var imagem = Image.FromStream(ms))
                {
                    return new Bitmap(imagem);
                }
            }
        }
        #endregion
    }
}
