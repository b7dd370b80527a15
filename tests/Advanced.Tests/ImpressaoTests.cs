/*
 * Drives the printing code end to end and checks the text of the pages that reach the CUPS queues:
 * kitchen orders, comanda, delivery and PDV conferences, tickets, cash conference, the NFC-e
 * receipt and a QR authentication, plus the error paths for a missing configuration or queue.
 * ImpressoraStandIn registers a printer whose port is a queue name, runs the printing action,
 * polls the output folder for new text files and returns their text with spaces collapsed;
 * LerQRCode decodes the latest page image with ZXing. Each test switches CurrentCulture to pt-BR
 * and Dispose restores it, since the expected money texts use comma decimals. Cardapio and
 * NovaComanda build the menu and order that several tests print.
 */
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions.Impressao;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using Xunit;

namespace Advanced.Tests;

/// <summary>
/// The printer stand-in (stubs/Impressora, started by test.sh): CUPS queues whose pages land in $ADVANCED_IMPRESSOES
/// as QUEUE-JOB.txt (text) and QUEUE-JOB.png (first page).
/// </summary>
internal static class ImpressoraStandIn
{
    /// <summary>
    /// Read on every access, so a missing variable fails the first test that prints, with the
    /// message below.
    /// </summary>
    static string Pasta => Environment.GetEnvironmentVariable("ADVANCED_IMPRESSOES")
        ?? throw new InvalidOperationException("ADVANCED_IMPRESSOES not set: run through test.sh");

    /// <summary>Runs the print and returns the text of the pages it sent to the queue (waits for the CUPS job).</summary>
    public static List<string> Paginas(string fila, Action imprimir, int quantidade = 1)
    {
        // Files already in the folder are recorded first, so only jobs produced by this action
        // count.
        var antes = Directory.GetFiles(Pasta, fila + "-*.txt").ToHashSet();
        imprimir();
        // Polls up to 150 times with 200 ms pauses, about 30 seconds, before giving up.
        for (int i = 0; i < 150; i++)
        {
            var novas = Directory.GetFiles(Pasta, fila + "-*.txt").Where(f => !antes.Contains(f)).ToList();
            if (novas.Count >= quantidade)
            {
                // After enough files appear the folder is listed again after a 300 ms pause, so
                // pages landing during that pause are returned too.
                Thread.Sleep(300);
                // Sorts by the job number in the file name, numerically: Cozinha-12.txt comes
                // before Cozinha-103.txt, which a string sort would reverse.
                return Directory.GetFiles(Pasta, fila + "-*.txt").Where(f => !antes.Contains(f))
                    .OrderBy(f => int.Parse(Regex.Match(f, @"-(\d+)\.txt$").Groups[1].Value))
                    .Select(f => Regex.Replace(File.ReadAllText(f), @"[ \t]+", " ")).ToList();
            }
            Thread.Sleep(200);
        }
        throw new TimeoutException($"nothing printed on {fila}");
    }

    /// <summary>
    /// Single throws when the action printed more than one page file, so tests using this expect
    /// exactly one job.
    /// </summary>
    public static string Pagina(string fila, Action imprimir) => Paginas(fila, imprimir).Single();

    /// <summary>Reads the QR code drawn on the first page of the queue's latest job.</summary>
    public static string LerQRCode(string fila)
    {
        // Picks the most recently written PNG of the queue, which assumes the job just printed is
        // the newest.
        var png = Directory.GetFiles(Pasta, fila + "-*.png").OrderBy(File.GetLastWriteTimeUtc).Last();
        using var bitmap = new Bitmap(png);
        // The buffer is RGB24, three bytes per pixel in row order; a 100 by 50 image needs 15000
        // bytes, and k advances by 3 per pixel.
        var rgb = new byte[bitmap.Width * bitmap.Height * 3];
        for (int y = 0, k = 0; y < bitmap.Height; y++)
            for (int x = 0; x < bitmap.Width; x++, k += 3)
            {
                var c = bitmap.GetPixel(x, y);
                (rgb[k], rgb[k + 1], rgb[k + 2]) = (c.R, c.G, c.B);
            }
        var leitor = new ZXing.QrCode.QRCodeReader();
        var binario = new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(
            new ZXing.RGBLuminanceSource(rgb, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.RGB24)));
        // TRY_HARDER asks ZXing for a slower, more thorough search; the result is null when decode
        // returns no result.
        return leitor.decode(binario, new Dictionary<ZXing.DecodeHintType, object> { [ZXing.DecodeHintType.TRY_HARDER] = true })?.Text;
    }

    /// <summary>
    /// The queue name is used as both printer name and port, with 48 columns; the key is read with
    /// RecuperarAutoIncrement right after Gravar, so no other insert may run in between.
    /// </summary>
    public static int NovaImpressora(string fila, Impressora.Modelo modelo = Impressora.Modelo.Epson)
    {
        Assert.True(ImpressorasDAO.Gravar(new Impressora { NomeImpressora = fila, PortaImpressora = fila, QuantidadeColunas = 48, ModeloImpressora = modelo }));
        return Connection.RecuperarAutoIncrement();
    }
}

[Collection("Banco")]
public class ImpressaoTests : IDisposable
{
    /// <summary>
    /// Seed for comanda codes; Interlocked.Increment hands out 901, 902 and so on, one per
    /// NovaComanda call in this process.
    /// </summary>
    static int _comanda = 900;

    // the desktop and the server run in pt-BR: money as "R$ 59,00"
    readonly CultureInfo _cultura = CultureInfo.CurrentCulture;
    /// <summary>
    /// Replaces the culture for the test and keeps the previous one in _cultura for Dispose.
    /// </summary>
    public ImpressaoTests() => CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
    public void Dispose() => CultureInfo.CurrentCulture = _cultura;

    /// <summary>A category printing to the kitchen queue and two goods of it (one with a complement), recorded through the DAOs.</summary>
    internal static (Mercadoria pizza, Mercadoria suco) Cardapio(int impressoraCozinha)
    {
        // Six hex characters from a new Guid keep the category name distinct between calls and
        // runs.
        var categoria = new Categoria { NomeCategoria = "LANCHES " + Guid.NewGuid().ToString("N")[..6], IsMarcado = true };
        Assert.True(CategoriasDAO.Gravar(categoria));
        categoria.CodigoCategoria = Connection.RecuperarAutoIncrement();
        // Links the category to the given printer code; one test passes 0 here.
        CategoriasDAO.GravarCategoriasComandasImpressoras([categoria], impressoraCozinha);

        Mercadoria Nova(string nome, decimal preco)
        {
            var m = new Mercadoria { NomeMercadoria = nome, Preco = preco, Categoria = categoria };
            Assert.True(MercadoriasDAO.Gravar(m));
            m.CodigoMercadoria = Connection.RecuperarAutoIncrement();
            return m;
        }
        return (Nova("X-BURGUER DA CASA", 25.50m), Nova("SUCO DE LARANJA", 8m));
    }

    /// <summary>Records a comanda with 2 x-burguers (extra bacon) and 1 juice as the waiter's screen does; the kitchen order prints.</summary>
    internal static Pedido NovaComanda(Mercadoria lanche, Mercadoria suco)
    {
        // The code comes from the counter, not from the database, and is the number the kitchen
        // page shows.
        var comanda = new Pedido { CodigoPedido = Interlocked.Increment(ref _comanda) };
        // Sets the user through the existing Usuario object that Pedido itself creates.
        comanda.Usuario.CodigoUsuario = 1;
        // TipoComplementoWindow e ComplementoWindow: o complemento cadastrado que o garçom escolhe
        var tipo = new TipoComplemento { NomeTipoComplemento = "ADICIONAIS" };
        Assert.True(TiposComplementosDAO.Gravar(tipo));
        tipo.CodigoTipoComplemento = Connection.RecuperarAutoIncrement();
        var bacon = new Complemento { NomeComplemento = "BACON EXTRA", ValorComplemento = 3m, TipoComplemento = tipo };
        Assert.True(ComplementosDAO.Gravar(bacon));
        (bacon.CodigoComplemento, bacon.Quantidade) = (Connection.RecuperarAutoIncrement(), 1);
        var itens = new List<Pedido.Item>
        {
            new() { Mercadoria = lanche, Quantidade = 2, Preco = 25.50m, Complementos = [bacon], Observacao = "SEM CEBOLA" },
            new() { Mercadoria = suco, Quantidade = 1, Preco = 8m },
        };
        // Recording the items is also what sends the kitchen order, so callers wrap this call in
        // ImpressoraStandIn.Pagina.
        PedidosDAO.GravarItensComanda(comanda, itens, true, 1);
        return comanda;
    }

    [Fact]
    public void Pedido_gravado_sai_na_cozinha_com_itens_quantidades_e_observacao_uma_vez_so()
    {
        int cozinha = ImpressoraStandIn.NovaImpressora("Cozinha");
        var (lanche, suco) = Cardapio(cozinha);
        Pedido comanda = null;

        // The comanda is assigned inside the action because Pagina returns only the page text.
        string pagina = ImpressoraStandIn.Pagina("Cozinha", () => comanda = NovaComanda(lanche, suco));

        Assert.Contains("Impressora: Cozinha", pagina);
        Assert.Contains($"COMANDA {comanda.CodigoPedido}", pagina);
        Assert.Contains("Atendente: ADMIN", pagina);
        // The complement is printed under its type heading after the item's quantity; the optional
        // non-space token allows a prefix before the quantity.
        Assert.Matches(@"X-BURGUER DA CASA\s+QTD: 2\s+COMPLEMENTOS\s+ADICIONAIS\s+\S* ?1 BACON EXTRA", pagina);
        Assert.Contains("> SEM CEBOLA", pagina);
        Assert.Matches(@"SUCO DE LARANJA\s+QTD: 1", pagina);
        // the items are marked printed: printing the comanda again sends nothing
        Assert.Empty(PedidosDAO.ListarItensImpressao(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido));
        Assert.Equal(string.Empty, Impressao.RealizarImpressoesPedidos(1, comanda.CodigoPedido));
    }

    [Fact]
    public void Conferencia_grafica_da_comanda_lista_itens_e_total()
    {
        int conferencia = ImpressoraStandIn.NovaImpressora("Conferencia");
        var (lanche, suco) = Cardapio(ImpressoraStandIn.NovaImpressora("Cozinha"));
        Pedido comanda = null;
        // Waits for the kitchen page first, so the conference below is the only job left to wait
        // for.
        ImpressoraStandIn.Pagina("Cozinha", () => comanda = NovaComanda(lanche, suco));
        // The conference printer is a static setting shared by all tests, so each test sets it
        // before printing.
        Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora = conferencia;

        string retorno = null;
        string pagina = ImpressoraStandIn.Pagina("Conferencia", () => Impressao.GerarImpressaoConferencia(
            new ParametrosImpressaoConferencia { Tipo = "COMANDA", CodigoPedido = comanda.CodigoPedido, NomeUsuario = "GARCOM", TaxaGarcom = 5 }, out retorno));

        // An empty out message means the conference printed without error.
        Assert.Equal(string.Empty, retorno);
        Assert.Contains($"COMANDA {comanda.CodigoPedido}", pagina);
        Assert.Contains("Atendente: GARCOM", pagina);
        Assert.Contains("1,000 X R$ 8,00", pagina);  // quantity x unit price of each line (ConferenciaComandaPadrao)
        Assert.Contains("2,000 X R$ 25,50", pagina);
        // a taxa de serviço de 5% é 5% do valor dos itens
        decimal itens = decimal.Parse(Regex.Match(pagina, @"Valor dos Itens\s+R\$ ([\d.,]+)").Groups[1].Value);
        Assert.Matches($@"Taxa de Serviços\s+\+ R\$ {itens * 5 / 100:N2}", pagina);
        Assert.Contains("TOTAL A PAGAR", pagina);
    }

    [Fact]
    public void Conferencias_do_delivery_e_do_pdv_na_finalizacao_listam_cliente_itens_e_total()
    {
        var (lanche, suco) = Cardapio(0);
        // Conferences and delivery conferences go to separate queues, so each page can be awaited
        // on its own queue.
        Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora = ImpressoraStandIn.NovaImpressora("Conferencia");
        Parametros.Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora = ImpressoraStandIn.NovaImpressora("Caixa");
        // The client is inserted by raw SQL with a phone number and its key taken by MAX.
        DatabaseFixture.Scalar("INSERT INTO Entidades (NomeEntidade, Celular) VALUES ('JOANA CONFERE', '27988887777')");
        var delivery = new Pedido
        {
            Usuario = new UsuarioMin { CodigoUsuario = 1 },
            Entidade = new Entidade { CodigoEntidade = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoEntidade) FROM Entidades")) },
            Endereco = new Endereco { NomeEndereco = "RUA DA CONFERENCIA", Numero = "12", Bairro = "JARDIM DA PENHA" },
            TaxaEntrega = 5m
        };
        // Gravar fills delivery.CodigoPedido, which the item and the conference use next.
        Assert.True(PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, delivery));
        var item = VendasTests.Item(lanche.CodigoMercadoria, 2, 25.50m);
        item.RegistroPedido = delivery.CodigoPedido;
        PedidosDAO.GravarDeliveryItem(item);

        // PedidoFinalizacaoWindow.ImprimirConferenciaDeliveryAsync: na impressora de deliverys
        string retorno = null;
        // With IsImpressaoVellaVik set, the delivery conference goes to the deliverys printer, the
        // Caixa queue.
        string pagina = ImpressoraStandIn.Pagina("Caixa", () => Impressao.GerarImpressaoConferencia(new ParametrosImpressaoConferencia
            { Tipo = "DELIVERY", CodigoPedido = delivery.CodigoPedido, NomeUsuario = "CAIXA", IsImpressaoVellaVik = true }, out retorno));
        Assert.Equal(string.Empty, retorno);
        Assert.Contains("JOANA CONFERE", pagina);
        Assert.Contains("RUA DA CONFERENCIA", pagina);
        Assert.Contains("X-BURGUER DA CASA", pagina);
        Assert.Contains("2,000 X R$ 25,50", pagina);

        // PedidoFinalizacaoWindow.ImprimirConferenciaPDV: os itens da tela, na impressora de conferência
        pagina = ImpressoraStandIn.Pagina("Conferencia", () => Impressao.GerarImpressaoConferencia(new ParametrosImpressaoConferencia
            { Tipo = "PDV", NomeUsuario = "CAIXA", ListaItens = [new Pedido.Item { Mercadoria = suco, Quantidade = 3, Preco = 8m }] }, out retorno));
        Assert.Equal(string.Empty, retorno);
        Assert.Contains("Atendente: CAIXA", pagina);
        Assert.Contains("VENDA PDV", pagina); // not the delivery just printed
        Assert.Contains("R$ 24,00", pagina); // 3 x 8,00 (the item's lines are laid on PrintableArea.Width, 0 in System.Drawing on Linux)
        Assert.Contains("TOTAL A PAGAR", pagina);
    }

    [Fact]
    public void Conferencia_sem_impressora_configurada_e_recusada()
    {
        // Code 0 means no conference printer, and the method returns this message instead of
        // printing.
        Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora = 0;
        Assert.Equal("A impressora de conferência não foi configurada.",
            Impressao.ImprimirConferencia(new ParametrosImpressaoConferencia { Tipo = "COMANDA", CodigoPedido = 1 }));
    }

    [Fact]
    public void Impressora_que_nao_existe_devolve_o_erro_e_libera_a_fila()
    {
        int inexistente = ImpressoraStandIn.NovaImpressora("Inexistente");

        // The printer is registered but its queue does not exist, so printing returns an error
        // naming it.
        string erro = Impressao.ImprimirComanda(77, DateTime.Now, inexistente);

        Assert.Contains("Inexistente", erro);
        // On failure the print queue is emptied and the busy flag cleared, so later prints are not
        // blocked.
        Assert.Empty(Impressao.FilaImpressao);
        Assert.False(Impressao.IsImprimindo);
    }

    [Fact]
    public void Teste_da_ImpressoraWindow_imprime_a_pagina_de_teste_e_acusa_a_fila_que_falta()
    {
        // ImpressoraWindow.GravarRegistro testa a impressora antes de gravar
        var impressora = new Impressora { NomeImpressora = "Caixa", PortaImpressora = "Caixa", QuantidadeColunas = 48, isEmitirSinalSonoro = true };
        string erro = null;
        string pagina = ImpressoraStandIn.Pagina("Caixa", () => erro = Impressao.TestarImpressora(impressora, true));
        Assert.Equal(string.Empty, erro);
        Assert.StartsWith(new string('-', 48), pagina.TrimStart()); // nothing drawn before the first line (a BEL was a box glyph)
        Assert.Contains("TESTE DE IMPRESSÃO", pagina);
        Assert.Matches(@"NÚMERO DO TESTE: \d{4}", pagina);

        // A queue that does not exist comes back as an error naming it, and the print queue stays
        // empty afterwards.
        Assert.Contains("FilaQueNaoExiste", Impressao.TestarImpressora(new Impressora { NomeImpressora = "Bar", PortaImpressora = "FilaQueNaoExiste", QuantidadeColunas = 48 }, true));
        Assert.Empty(Impressao.FilaImpressao);
    }

    [Fact]
    public void Ticket_sai_uma_pagina_por_unidade_na_impressora_do_usuario()
    {
        int tickets = ImpressoraStandIn.NovaImpressora("Tickets");
        var (_, suco) = Cardapio(ImpressoraStandIn.NovaImpressora("Cozinha"));
        // User 1 is linked to the ticket printer, and the item's user decides which printer gets
        // the tickets.
        UsuariosDAO.GravarUsuariosImpressorasTicket([new Usuario { CodigoUsuario = 1, IsMarcado = true }], tickets);
        var item = new Pedido.Item { Mercadoria = suco, NomeMercadoriaAgrupamento = "SUCO DE LARANJA", Quantidade = 2, Preco = 8m };
        item.Usuario.CodigoUsuario = 1;

        // Quantity 2 must give two separate jobs, so Paginas waits for two new files; the empty
        // result is asserted inside the action.
        var paginas = ImpressoraStandIn.Paginas("Tickets", () => Assert.Equal(string.Empty, Impressao.ImprimirTickets([item])), 2);

        Assert.Equal(2, paginas.Count);
        Assert.All(paginas, p => Assert.Contains("SUCO DE LARANJA", p));
        Assert.All(paginas, p => Assert.Contains("SOMENTE VÁLIDO PARA ESSE DIA", p));
    }

    [Fact]
    public void Conferencia_de_caixa_traz_os_totais_por_forma_de_pagamento()
    {
        int caixa = ImpressoraStandIn.NovaImpressora("Caixa");
        var historico = new Domain.Entities.Financeiro.Caixa.Historico { SaldoInicial = 100m };
        historico.Caixa.CodigoCaixa = 1;
        historico.Caixa.NomeCaixa = "CAIXA";
        // The history is saved with the one-argument overload and its key read right after; the
        // opening time is set only on the object, for the printout.
        Assert.True(CaixasDAO.GravarHistorico(historico));
        historico.CodigoCaixaHistorico = Connection.RecuperarAutoIncrement();
        historico.DataHoraAbertura = DateTime.Now;
        // Movement type 1 shows up in the + totals and type 2 in the − total, as the assertions
        // below check.
        void Movimento(int forma, decimal valor, int tipo)
        {
            var m = new Domain.Entities.Financeiro.Caixa.Movimentacao { Valor = valor, TipoMovimentacao = tipo, Observacao = "TESTE" };
            m.CaixaHistorico.CodigoCaixaHistorico = historico.CodigoCaixaHistorico;
            m.FormaPagamento.CodigoFormaPagamento = forma;
            Assert.True(CaixasDAO.GravarMovimentacao(m));
        }
        var formas = new[] { "DINHEIRO", "PIX" }.Select(nome =>
        {
            var forma = new Domain.Entities.Financeiro.FormaPagamento { NomeFormaPagamento = nome };
            Assert.True(FormasPagamentoDAO.Gravar(forma));
            forma.CodigoFormaPagamento = Connection.RecuperarAutoIncrement();
            return forma;
        }).ToList();
        Movimento(formas[0].CodigoFormaPagamento, 50m, 1);
        Movimento(formas[1].CodigoFormaPagamento, 30m, 1);
        Movimento(formas[0].CodigoFormaPagamento, 20m, 2);

        // The conference prints on the printer passed in, not on a configured one.
        string pagina = ImpressoraStandIn.Pagina("Caixa", () => Assert.Equal(string.Empty, Impressao.ImprimirConferenciaCaixa(historico, (int)TipoConferencia.Consumo, caixa)));

        Assert.Contains("CONFERÊNCIA DE CAIXA", pagina);
        Assert.Contains($"{formas[0].NomeFormaPagamento.ToUpper()} +R$ 50,00", pagina);
        Assert.Contains($"{formas[1].NomeFormaPagamento.ToUpper()} +R$ 30,00", pagina);
        Assert.Contains("TOTAL +R$ 80,00", pagina);
        Assert.Contains("TOTAL -R$ 20,00", pagina);
        // Worked balance: 100 initial + 80 receipts − 20 outflow = 160.
        Assert.Contains("SALDO FINAL CAIXA: R$ 160,00", pagina);
    }

    [Fact]
    public void Cupom_fiscal_traz_a_chave_e_o_qrcode_da_consulta()
    {
        int fiscal = ImpressoraStandIn.NovaImpressora("Fiscal");
        // The access key must appear whole on the page once whitespace is removed.
        const string chave = "32251211222333000181650010000001231000001234";
        string qrCode = $"http://app.sefaz.es.gov.br/ConsultaNFCe/qrcode.aspx?p={chave}|2|2|1|ABCDEF0123456789";
        var nota = new NotaFiscal { Chave = chave, Numero = 123, Serie = "1", DataHoraEmissao = DateTime.Now, ProtocoloAutorizacao = "332250000012345" };
        var item = new NotaFiscal.Item { NomeMercadoriaAgrupamento = "SUCO DE LARANJA", Quantidade = 2, Preco = 8m };
        item.Mercadoria.CodigoMercadoria = 5;
        var pagamento = new NotaFiscal.Pagamento { Valor = 16m };
        pagamento.FormaPagamento.NomeFormaPagamento = "DINHEIRO";

        // The printer code is passed directly; the page must contain the header, item, payment and
        // key.
        string pagina = ImpressoraStandIn.Pagina("Fiscal", () => Impressao.ImprimirDanfeNFCe(nota, [item], [pagamento], qrCode, true, fiscal, false));

        Assert.Contains("DANFE NFC-e", pagina);
        Assert.Contains("SUCO DE LARANJ", pagina); // the description column holds 14 characters
        Assert.Contains("DINHEIRO", pagina);
        Assert.Contains(chave, Regex.Replace(pagina, @"\s", "")); // printed in groups of 4, wrapping
        // the code wraps the QR text at the printer's columns and pads it: the QR holds the padded text
        Assert.Equal(qrCode, ImpressoraStandIn.LerQRCode("Fiscal").Trim());
    }

    [Fact]
    public void Autenticacao_da_impressora_sai_como_qrcode()
    {
        // Reads back the stored printer record, so the authentication prints with its saved
        // settings.
        var impressora = ImpressorasDAO.Recuperar(ImpressoraStandIn.NovaImpressora("Fiscal"));

        ImpressoraStandIn.Pagina("Fiscal", () => Assert.Equal(string.Empty, Impressao.ImprimirAutenticacaoImpressora(impressora, "AUT-7F3A9C")));

        // The QR is read from the latest Fiscal page and must hold exactly the authentication
        // text.
        Assert.Equal("AUT-7F3A9C", ImpressoraStandIn.LerQRCode("Fiscal").Trim());
    }
}
