/*
 * Tests stock entries built from a supplier's NF-e XML and what follows from them.
 * EscreverXmlFornecedor writes an authorised model-55 note to a temp file. ImportarEntrada then
 * runs the entry-screen steps on it: parse, find or create the supplier by CPF/CNPJ, and save the
 * entry with its items. Stock is read directly as the sum of MercadoriasEstoque rows through
 * Estoque. The tests check stock after import, deletion and release, PDV exits and their removal,
 * cost and price by markup, the fiscal inventory, the CFOP grouping and the Sintegra 50/54/75
 * records. Each test uses its own note number so that its rows can be told apart in the shared
 * database.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal.Sintegra;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Xunit;

namespace Advanced.Tests;

[Collection("Banco")]
public class EstoqueTests
{
    /// <summary>
    /// Runs before each test so that the emitter settings, including the recipient CNPJ used in the
    /// XML, are in place.
    /// </summary>
    public EstoqueTests() => FiscalTests.ConfigurarEmitente();

    /// <summary>NF-e de um fornecedor de SP (modelo 55, já autorizada), como a que o usuário importa na tela de entradas.</summary>
    internal static string EscreverXmlFornecedor(int numero, string produto, decimal quantidade, decimal preco)
    {
        // Formats with a dot and two decimals whatever the machine culture is, as the XML
        // requires.
        string v(decimal d) => d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        // Builds the access key from UF 35, the current year and month, the emitter CNPJ, model
        // 55, series 1 and the note number, then pads it with zeros or cuts it to exactly 44
        // characters.
        string chave = $"35{DateTime.Now:yyMM}11111111000191550010{numero:00000000}1{numero:00000000}".PadRight(44, '0')[..44];
        // ICMS is 12% of quantity times price, and all totals equal that product. The recipient is
        // the configured customer CNPJ.
        string xml = $@"<?xml version=""1.0"" encoding=""UTF-8""?><nfeProc versao=""4.00"" xmlns=""http://www.portalfiscal.inf.br/nfe""><NFe><infNFe versao=""4.00"" Id=""NFe{chave}"">
<ide><cUF>35</cUF><natOp>VENDA DE MERCADORIA</natOp><mod>55</mod><serie>1</serie><nNF>{numero}</nNF><dhEmi>{DateTime.Now:yyyy-MM-ddTHH:mm:ss}-03:00</dhEmi></ide>
<emit><CNPJ>11111111000191</CNPJ><xNome>DISTRIBUIDORA PAULISTA LTDA</xNome><xFant>DISTRIBUIDORA PAULISTA</xFant><enderEmit><xLgr>RUA DAS FLORES</xLgr><nro>100</nro><xBairro>CENTRO</xBairro>
<cMun>3550308</cMun><xMun>SAO PAULO</xMun><UF>SP</UF><CEP>01001000</CEP><fone>1133334444</fone></enderEmit><IE>111111111111</IE><CRT>3</CRT></emit>
<dest><CNPJ>{Parametros.Configuracao.CpfCnpjCliente}</CNPJ><xNome>RESTAURANTE</xNome></dest>
<det nItem=""1""><prod><cProd>A1</cProd><cEAN>SEM GTIN</cEAN><xProd>{produto}</xProd><NCM>22021000</NCM><CFOP>5102</CFOP><uCom>UN</uCom><qCom>{v(quantidade)}</qCom><vUnCom>{v(preco)}</vUnCom><vProd>{v(quantidade * preco)}</vProd></prod>
<imposto><ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC><vBC>{v(quantidade * preco)}</vBC><pICMS>12.00</pICMS><vICMS>{v(quantidade * preco * 0.12m)}</vICMS></ICMS00></ICMS>
<PIS><PISAliq><CST>01</CST><vBC>{v(quantidade * preco)}</vBC><pPIS>1.65</pPIS><vPIS>0.00</vPIS></PISAliq></PIS><COFINS><COFINSAliq><CST>01</CST><vBC>{v(quantidade * preco)}</vBC><pCOFINS>7.60</pCOFINS><vCOFINS>0.00</vCOFINS></COFINSAliq></COFINS></imposto></det>
<total><ICMSTot><vBC>{v(quantidade * preco)}</vBC><vICMS>{v(quantidade * preco * 0.12m)}</vICMS><vBCST>0.00</vBCST><vST>0.00</vST><vProd>{v(quantidade * preco)}</vProd><vFrete>0.00</vFrete><vSeg>0.00</vSeg>
<vDesc>0.00</vDesc><vIPI>0.00</vIPI><vOutro>0.00</vOutro><vNF>{v(quantidade * preco)}</vNF></ICMSTot></total></infNFe></NFe>
<protNFe versao=""4.00""><infProt><tpAmb>2</tpAmb><chNFe>{chave}</chNFe><nProt>135250000000001</nProt><cStat>100</cStat></infProt></protNFe></nfeProc>";
        // The file name depends only on the number, so a repeated number overwrites the earlier
        // file.
        string arquivo = Path.Combine(Path.GetTempPath(), $"nfe-fornecedor-{numero}.xml");
        File.WriteAllText(arquivo, xml);
        return arquivo;
    }

    /// <summary>
    /// IFNULL turns "no stock rows" into 0 instead of null.
    /// </summary>
    internal static decimal Estoque(int codigoMercadoria) =>
        Convert.ToDecimal(DatabaseFixture.Scalar($"SELECT IFNULL(SUM(Estoque), 0) FROM MercadoriasEstoque WHERE RegistroMercadoria = {codigoMercadoria}"));

    /// <summary>Importa o XML como a tela de entradas (EntradaXMLsWindow): abre, acha ou cria o fornecedor e grava entrada e itens.</summary>
    internal static Entrada ImportarEntrada(int numero, string produto, decimal quantidade, decimal preco)
    {
        Entrada entrada = EntradasDAO.AbrirXMLEntrada(EscreverXmlFornecedor(numero, produto, quantidade, preco));
        // A result of 0 means no entity has this CPF/CNPJ, so the supplier is created from the XML
        // data.
        entrada.Entidade.CodigoEntidade = Connection.VerificarExistenciaRegistro(EntidadesDAO.NomeTabela, "CodigoEntidade", new() { { "CpfCnpj", entrada.NF.Entidade.CpfCnpj } });
        if (entrada.Entidade.CodigoEntidade == 0)
            entrada.Entidade.CodigoEntidade = EntradasDAO.CriarFornecedorXML(entrada);
        entrada.CodigoEntrada = EntradasDAO.GravarImportacaoXML(entrada);
        return entrada;
    }

    [Fact]
    public void Entrada_importada_do_xml_do_fornecedor_aumenta_o_estoque()
    {
        // Imports 24 units at 1.25, all going into one item and 24 units of stock.
        Entrada entrada = ImportarEntrada(9101, "AGUA MINERAL 500ML", 24, 1.25m);

        Assert.True(entrada.CodigoEntrada > 0);
        var item = Assert.Single(EntradasDAO.ListarItens(entrada.CodigoEntrada));
        Assert.Equal(24, item.Quantidade);
        Assert.Equal(2102, item.CFOP.CodigoCFOP); // 5102 de SP para o ES vira entrada interestadual 2102
        Assert.Equal("22021000", DatabaseFixture.Scalar($"SELECT NCM FROM Mercadorias WHERE CodigoMercadoria = {item.Mercadoria.CodigoMercadoria}"));
        Assert.Equal("DISTRIBUIDORA PAULISTA", EntradasDAO.Recuperar(entrada.CodigoEntrada).Entidade.NomeEntidade);
        Assert.Equal(24, Estoque(item.Mercadoria.CodigoMercadoria));
    }

    [Fact]
    public void Entrada_importada_grava_o_custo_e_o_preco_pelo_markup()
    {
        // The markup and the flag are saved and put back in finally, because
        // Parametros.Configuracao is shared with other tests.
        var configuracao = Parametros.Configuracao;
        (decimal markup, bool desconsiderar) = (configuracao.MarkupPadrao, configuracao.DesconsiderarPrecoCusto);
        (configuracao.MarkupPadrao, configuracao.DesconsiderarPrecoCusto) = (50, false);
        try
        {
            // The random suffix makes the first import create a new product. The second import,
            // with the same name, must then find that product.
            string produto = $"SUCO DE UVA {Guid.NewGuid().ToString("N")[..6]}";
            int mercadoria = EntradasDAO.ListarItens(ImportarEntrada(9105, produto, 10, 10m).CodigoEntrada)[0].Mercadoria.CodigoMercadoria;
            int tabela = TabelasPrecoDAO.ListarMin().First().CodigoTabelaPreco;
            var preco = TabelasPrecoDAO.RecuperarMercadoria(tabela, mercadoria, string.Empty);
            // A cost of 10 with a 50% markup gives a price of 10 × 1.5 = 15.
            Assert.Equal((10m, 15m, 50m), (preco.PrecoCusto, preco.Preco, preco.Markup));

            Assert.Equal(mercadoria, EntradasDAO.ListarItens(ImportarEntrada(9106, produto, 10, 12m).CodigoEntrada)[0].Mercadoria.CodigoMercadoria);
            preco = TabelasPrecoDAO.RecuperarMercadoria(tabela, mercadoria, string.Empty);
            // A new cost of 12 gives 12 × 1.5 = 18, and the product's own cost follows it.
            Assert.Equal((12m, 18m), (preco.PrecoCusto, preco.Preco));
            Assert.Equal(12m, MercadoriasDAO.Recuperar(mercadoria.ToString()).PrecoCusto);
        }
        finally
        {
            (configuracao.MarkupPadrao, configuracao.DesconsiderarPrecoCusto) = (markup, desconsiderar);
        }
    }

    [Fact]
    public void Excluir_a_entrada_devolve_o_estoque_e_liberar_repoe()
    {
        Entrada entrada = ImportarEntrada(9102, "REFRIGERANTE LATA", 12, 2.5m);
        int mercadoria = EntradasDAO.ListarItens(entrada.CodigoEntrada)[0].Mercadoria.CodigoMercadoria;

        // Deleting the entry takes its 12 units back out (12 − 12 = 0) and marks the entry as
        // deleted rather than removing it.
        EntradasDAO.Excluir(entrada);
        Assert.Equal(0, Estoque(mercadoria));
        Assert.True(EntradasDAO.Recuperar(entrada.CodigoEntrada).IsExcluido);

        // Liberar adds the 12 units again.
        EntradasDAO.Liberar(entrada);
        Assert.Equal(12, Estoque(mercadoria));
    }

    [Fact]
    public void Saida_de_uma_venda_baixa_o_estoque_e_o_inventario_desconta()
    {
        Entrada entrada = ImportarEntrada(9103, "SUCO DE UVA 1L", 10, 6m);
        int mercadoria = EntradasDAO.ListarItens(entrada.CodigoEntrada)[0].Mercadoria.CodigoMercadoria;

        var saida = new Saida { TipoSaida = Domain.Entities.Enums.Financeiro.TipoSaida.PDV, DataHoraSaida = DateTime.Now, Observacao = "Venda PDV" };
        // The exit code is read through RecuperarAutoIncrement right after the insert, before any
        // item is saved.
        Assert.True(SaidasDAO.Gravar(saida, false));
        saida.CodigoSaida = Connection.RecuperarAutoIncrement();
        var item = new Saida.Item { Saida = saida, Quantidade = 3, Preco = 12 };
        item.Mercadoria.CodigoMercadoria = mercadoria;
        Assert.True(SaidasDAO.GravarItem(item, false));

        // 10 received minus 3 sold leaves 7.
        Assert.Equal(7, Estoque(mercadoria));
        Assert.Equal(3, Assert.Single(SaidasDAO.ListarItens(saida.CodigoSaida)).Quantidade);

        // inventário fiscal: quantidade = entradas - saídas até a data, valorizada pelo custo da tabela de preço padrão
        Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco = 1;
        TabelasPrecoDAO.GravarMercadoria(new TabelaPreco { CodigoTabelaPreco = 1 }, new Domain.Entities.Cadastros.Mercadoria { CodigoMercadoria = mercadoria, Preco = 12, PrecoCusto = 6 });
        var inventario = Assert.Single(InventarioEstoqueDAO.Recuperar(DateTime.Today, true), i => i.CodigoMercadoria == mercadoria);
        // 7 units at a cost of 6 give 42.
        Assert.Equal((7m, 42m, "22021000"), (inventario.Quantidade, inventario.ValorTotal, inventario.NCM));

        // Removing the exit gives back its 3 units: 7 + 3 = 10.
        SaidasDAO.Excluir(saida);
        Assert.Equal(10, Estoque(mercadoria));
    }

    [Fact]
    public void Agrupa_as_entradas_por_cfop_e_exporta_os_registros_50_54_e_75_do_sintegra()
    {
        Entrada entrada = ImportarEntrada(9104, "CERVEJA LONG NECK", 6, 4m);

        var grupos = EntradasDAO.AgruparCFOPEntradas(new List<Entrada> { entrada });
        var grupo = Assert.Single(grupos);
        Assert.Equal("2102", grupo.RegistroCFOP);
        // 6 units at 4.00 give 24 under the converted CFOP 2102.
        Assert.Equal(24m, grupo.Valor);

        // The Sintegra period and product list are static. Both are set here, and the list is
        // emptied before the records are read.
        SintegraDAO.PeriodoInicial = SintegraDAO.PeriodoFinal = DateTime.Today.ToString("yyyy-MM-dd");
        SintegraDAO.ListaMercadorias.Clear();

        // The note number is used to pick out this test's record among entries from other tests on
        // the same day.
        Tipo50 r50 = Assert.Single(SintegraDAO.RecuperarRegistroTipo50(), r => r.Numero == "9104");
        Assert.Equal(("11111111000191", "T", "2102", "SP"), (r50.CNPJ, r50.Emitente, r50.CFOP, r50.UF));
        Tipo54 r54 = Assert.Single(SintegraDAO.RecuperarRegistroTipo54(), r => r.Numero == "9104");
        Assert.Equal("000", r54.CST);
        // The type 75 product record is matched through the product code of the type 54 item.
        Tipo75 r75 = Assert.Single(SintegraDAO.RecuperarRegistroTipo75(), r => r.CodigoProduto == r54.CodigoProduto);
        Assert.Equal(("22021000", "CERVEJA LONG NECK", "UN"), (r75.NCM, r75.Descricao, r75.Unidade));
    }
}
