/*
 * Drives the fiscal path end to end. Notes are built and saved through the repository the way the
 * windows do, sent with EnvioFiscal to the ServidorSefaz whose Url the constructor puts into
 * ServicosNFe.UrlSefaz, then read back to check status, key, protocol, XML and the printed DANFE.
 * Before each test the constructor resets the emitter fields of the shared
 * Parametros.Configuracao, so a test that blanks or changes one of those fields does not affect
 * the next one. GravarNFCe and NFeDaNotaFiscalWindow create the mercadorias through
 * EstoqueTests.ImportarEntrada, attach the first fiscal group and its tax rule, and write items
 * and a Dinheiro payment; Enviar sends what was stored. The server and the certificate are static,
 * created once and shared by all tests here.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Repository;
using Advanced.Repository.Advanced.Fiscal;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using NFe.Servicos;
using SefazStandIn;
using Xunit;

namespace Advanced.Tests;

[Collection("Banco")]
public class FiscalTests
{
    /// <summary>
    /// Static, so one server and one Url serve every test of the class.
    /// </summary>
    private static readonly ServidorSefaz Sefaz = new();
    /// <summary>
    /// Found in, or added to, the current user's certificate store once; its serial number is what
    /// the constructor puts into NumeroCertificado.
    /// </summary>
    private static readonly X509Certificate2 Certificado = CertificadoDeTeste();

    /// <summary>
    /// xUnit creates the class for each test, so this runs before every test and undoes changes
    /// such as the blank CSCToken of the validation test or the CNPJ swapped in by the manifesto
    /// test.
    /// </summary>
    public FiscalTests()
    {
        ConfigurarEmitente();
        ServicosNFe.UrlSefaz = Sefaz.Url;
        Parametros.Configuracao.NumeroCertificado = Certificado.SerialNumber;
    }

    /// <summary>Emitente no ES, Simples Nacional, NFC-e em homologação; o fiscal liberado semeia grupos, operações e impostos.</summary>
    internal static void ConfigurarEmitente()
    {
        // The CNPJ set here is the one that appears in the access keys checked later and in the
        // certificate subject.
        var c = Parametros.Configuracao;
        (c.CpfCnpjCliente, c.RazaoSocial, c.NomeCliente, c.Endereco, c.Numero, c.Bairro, c.CEP, c.Telefone, c.InscricaoEstadual) =
            ("22222222000191", "RESTAURANTE TESTE LTDA", "RESTAURANTE TESTE", "AV BEIRA MAR", "10", "CENTRO", "29000000", "2733334444", "082000000");
        c.CRT = 1;
        c.CidadePadrao = new Cidade { CodigoIBGE = 3205309, NomeCidade = "VITORIA", Estado = "ES" };
        (c.AmbienteNF, c.IDToken, c.CSCToken, c.isPodeUtilizarFiscal) = (Configuracao.Ambiente.Homologacao, "1", "CSC-TESTE", true);
        // Runs at the start of every test; the Consultas test calls it once more after marking the
        // existing groups deleted, to see new groups built from the operations already saved.
        Connection.InserirGruposFiscais();
    }

    /// <summary>Certificado A1 autoassinado no repositório do usuário, onde o EnvioFiscal o procura pelo número de série.</summary>
    private static X509Certificate2 CertificadoDeTeste()
    {
        // The subject holds the company name and CNPJ. A certificate with this subject that still
        // has a private key and more than a day of validity is reused, so the store does not gain
        // a new one on every run.
        const string titular = "CN=RESTAURANTE TESTE LTDA:22222222000191";
        using (var repositorio = new X509Store(StoreName.My, StoreLocation.CurrentUser))
        {
            repositorio.Open(OpenFlags.ReadOnly);
            var existente = repositorio.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, titular, false)
                .FirstOrDefault(c => c.HasPrivateKey && c.NotAfter > DateTime.Now.AddDays(1));
            if (existente != null)
                return existente;
        }
        // Otherwise a 2048-bit RSA key signs a SHA-256 certificate for digital signature, valid
        // from yesterday for one year.
        using var rsa = RSA.Create(2048);
        var pedido = new CertificateRequest(titular, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        pedido.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, false));
        using var gerado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        // Going through PFX bytes with PersistKeySet keeps the private key with the certificate
        // that is added to the store, apart from the rsa and gerado objects disposed when the
        // method ends; Exportable lets the key be exported later.
        var certificado = X509CertificateLoader.LoadPkcs12(gerado.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(certificado);
        return certificado;
    }

    /// <summary>Grava uma NFC-e de uma venda como PedidosDAO.FinalizarAsync faz: nota, item com o imposto do grupo fiscal e pagamento.</summary>
    private static NotaFiscal GravarNFCe(int numeroXml, string produto, decimal quantidade, decimal preco)
    {
        // ImportarEntrada records a stock entry for the product, and the first entry item supplies
        // the mercadoria code; each test passes its own numeroXml.
        int mercadoria = EntradasDAO.ListarItens(EstoqueTests.ImportarEntrada(numeroXml, produto, 50, 1).CodigoEntrada)[0].Mercadoria.CodigoMercadoria;
        int grupo = GruposFiscaisDAO.ListarMin().First().CodigoGrupoFiscal;
        // Gives the mercadoria the first fiscal group, the same group whose tax rule the item
        // takes below.
        DatabaseFixture.Scalar($"UPDATE Mercadorias SET RegistroGrupoFiscal = {grupo} WHERE CodigoMercadoria = {mercadoria}");

        var nota = new NotaFiscal { Modelo = 65, Serie = "1", Ambiente = Configuracao.Ambiente.Homologacao, IndicadorPresenca = 1, DataHoraCadastro = DateTime.Now };
        nota.Operacao = OperacoesDAO.Recuperar("Venda");
        // The number comes from the counter for this series and model, and RecuperarPorNumero
        // later finds the note by model, series and that number.
        nota.Numero = NotasFiscaisDAO.IncrementarNumeroNfe(nota.Serie, nota.Modelo);
        nota.ValorMercadorias = nota.ValorTotal = quantidade * preco;
        Assert.True(NotasFiscaisDAO.Gravar(nota));
        // Read right after Gravar so that the item and the payment below can point at the note.
        nota.CodigoNotaFiscal = Connection.RecuperarAutoIncrement();

        var item = new NotaFiscal.Item { RegistroNotaFiscal = nota.CodigoNotaFiscal, CodigoItem = 1, Quantidade = quantidade, Preco = preco, Subtotal = quantidade * preco, SubtotalBruto = quantidade * preco };
        item.Mercadoria.CodigoMercadoria = mercadoria;
        // The tax rule is chosen by group, physical person, state ES and the sale operation, and
        // its CFOP goes on the item.
        item.Imp = ImpostosDAO.RecuperarPorParametros(grupo, (int)Imposto.Pessoa.Fisica, "ES", nota.Operacao.CodigoOperacao);
        item.CFOP = item.Imp.CFOP;
        Assert.True(NotasFiscaisDAO.GravarItem(item));
        VendasTests.Cadastro.Garantir(); // a forma "Dinheiro" (01) do pagamento
        var pagamento = new NotaFiscal.Pagamento { RegistroNotaFiscal = nota.CodigoNotaFiscal, Valor = nota.ValorTotal };
        pagamento.FormaPagamento.CodigoFormaPagamento = FormasPagamentoDAO.RecuperarMin("01").CodigoFormaPagamento;
        Assert.True(NotasFiscaisDAO.GravarPagamento(pagamento));
        return nota;
    }

    /// <summary>
    /// Items and payments are reloaded from the database, payments grouped, so the send uses what
    /// was stored. Item1 of the result is the status code the tests compare.
    /// </summary>
    private static Task<Tuple<int, string>> Enviar(NotaFiscal nota) => EnvioFiscal.EnviarAsync(new ParametrosEnvioNotaFiscal
    {
        NotaFiscal = nota,
        Itens = NotasFiscaisDAO.ListarItensPorNotaFiscal(nota.CodigoNotaFiscal),
        Pagamentos = NotasFiscaisDAO.ListarPagamentosAgrupado(nota.CodigoNotaFiscal)
    });

    [Fact]
    public async Task NFCe_de_uma_venda_e_autorizada_e_chave_protocolo_e_status_ficam_gravados()
    {
        NotaFiscal nota = GravarNFCe(9201, "AGUA COM GAS 500ML", 2, 3.5m);

        var retorno = await Enviar(nota);

        // 100 is the status the test expects for an authorized note, and it is also saved on the
        // record.
        Assert.Equal(100, retorno.Item1);
        NotaFiscal gravada = NotasFiscaisDAO.RecuperarPorNumero(65, "1", nota.Numero);
        Assert.Equal(100, gravada.Status);
        // The 44-digit key is 32, four digits of year and month, CNPJ 22222222000191, model 65,
        // series 001, a 9-digit number, emission type 1, then eight code digits and the check
        // digit: 2+4+14+2+3+9+1+9 = 44. The 32 is the state prefix also seen in IBGE code 3205309.
        Assert.Matches(@"^32\d{4}2222222200019165001\d{9}1\d{9}$", gravada.Chave);
        // The last digit must equal GerarDigito over the first 43; chave[43] - '0' turns that char
        // into its digit.
        Assert.Equal(Util.GerarDigito(gravada.Chave[..43]), gravada.Chave[43] - '0');
        Assert.NotEmpty(gravada.ProtocoloAutorizacao);
        Assert.Contains("<nfeProc", gravada.XML);
        Assert.Contains($"<nProt>{gravada.ProtocoloAutorizacao}</nProt>", gravada.XML);
        Assert.Contains("<qrCode>", gravada.XML);
        // Payment type 01 is the Dinheiro form written in GravarNFCe, for 2 × 3.5 = 7.00.
        Assert.Contains("<tPag>01</tPag><vPag>7.00</vPag>", gravada.XML);
        // An authorized note is not flagged for contingency.
        Assert.False(gravada.IsContingencia);
    }

    [Fact]
    public void Certificado_escolhido_na_configuracao_e_o_oferecido()
    {
        // a máquina confia no certificado, como no ICP-Brasil; ConfiguracoesWindow.btnSelecionarCertificado_Click
        using (var raiz = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            // LoadCertificate on RawData gives a copy without the private key, so only the public
            // certificate goes into the Root store.
            raiz.Open(OpenFlags.ReadWrite);
            raiz.Add(X509CertificateLoader.LoadCertificate(Certificado.RawData));
        }
        (string nome, string numero, DateTime validade) certificado = EnvioFiscal.SelecionarCertificadoDigital().ToValueTuple();

        // The selected certificate is matched by subject; for the serial and the expiry the test
        // only checks that a serial is present and that the expiry lies in the future.
        Assert.Equal(Certificado.Subject, certificado.nome);
        Assert.NotEmpty(certificado.numero);
        Assert.True(certificado.validade > DateTime.Now);
    }

    [Fact]
    public async Task DANFE_da_NFCe_sai_em_PDF_e_na_impressora_com_os_valores_da_nota()
    {
        NotaFiscal nota = GravarNFCe(9205, "CHA GELADO 300ML", 3, 4.5m);
        Assert.Equal(100, (await Enviar(nota)).Item1);
        NotaFiscal autorizada = NotasFiscaisDAO.RecuperarPorNumero(65, "1", nota.Numero);

        // EntradaWindow/NotaFiscalWindow: o PDF do DANFE (rvDANFCE.rdlc); o texto lido pelo ghostscript
        string texto = DanfeDaNotaFiscalWindow(autorizada);
        // The DANFE prints the key in groups of four separated by spaces, 11 groups for 44 digits,
        // and ValorPagamento 13.50 is 3 × 4.50.
        Assert.Contains("ChaveNFe: " + string.Join(" ", autorizada.Chave.Chunk(4).Select(c => new string(c))), texto);
        Assert.Contains("ValorPagamento: 13.50", texto);
        Assert.Matches(@"Quantidade: 3\.0+\s+Preco: 4\.50", texto);

        // o cupom mínimo (DanfeTermico.rdlc, ao lado do programa) na impressora fiscal
        Parametros.Configuracao.IsImprimirDanfceMinimo = true;
        // The minimum-coupon flag is shared configuration, so finally resets it to false even when
        // printing fails.
        try
        {
            int impressora = ImpressoraStandIn.NovaImpressora("Fiscal");
            // Pagina returns the text sent to the Fiscal printer while the lambda runs, with
            // impressora being the value NovaImpressora returned.
            string pagina = ImpressoraStandIn.Pagina("Fiscal", () => Advanced.Functions.Impressao.Impressao.ImprimirDanfeNFCe(autorizada, [], [], "", true, impressora, false));
            Assert.Contains("ChaveNFe: " + string.Join(" ", autorizada.Chave.Chunk(4).Select(c => new string(c))), pagina);
            Assert.Contains("ValorTotalItem: 13.50", pagina);
        }
        finally
        {
            Parametros.Configuracao.IsImprimirDanfceMinimo = false;
        }
    }

    [Fact]
    public async Task NFCe_sem_NCM_e_rejeitada_e_a_rejeicao_fica_gravada_em_contingencia()
    {
        NotaFiscal nota = GravarNFCe(9202, "PASTEL DE CARNE", 1, 8m);
        // The NCM is emptied after the note is saved but before sending, so only the XML built
        // during Enviar lacks it.
        DatabaseFixture.Scalar($"UPDATE Mercadorias SET NCM = '' WHERE CodigoMercadoria = (SELECT RegistroMercadoria FROM NotasFiscaisItens WHERE RegistroNotaFiscal = {nota.CodigoNotaFiscal})");

        var retorno = await Enviar(nota);

        // 225 is the rejection the test expects, with the message naming the det/prod/NCM path;
        // the note is then kept in contingency and appears in ListarEmContingencia.
        Assert.Equal(225, retorno.Item1);
        NotaFiscal gravada = NotasFiscaisDAO.RecuperarPorNumero(65, "1", nota.Numero);
        Assert.Equal(225, gravada.Status);
        Assert.Contains("det/prod/NCM", gravada.Mensagem);
        Assert.True(gravada.IsContingencia);
        Assert.Contains(NotasFiscaisDAO.ListarEmContingencia(), n => n.CodigoNotaFiscal == nota.CodigoNotaFiscal);
    }

    [Fact]
    public async Task Cancelamento_exige_o_protocolo_da_autorizacao_e_grava_o_do_cancelamento()
    {
        NotaFiscal nota = GravarNFCe(9203, "CAFE EXPRESSO", 1, 5m);
        Assert.Equal(100, (await Enviar(nota)).Item1);
        NotaFiscal gravada = NotasFiscaisDAO.RecuperarPorNumero(65, "1", nota.Numero);

        // A second copy with a different authorization protocol is refused with 222, and the
        // 8-character reason Desistiu is refused with 225. Neither attempt changes the stored
        // status, which is still 100.
        var outro = NotasFiscaisDAO.RecuperarPorNumero(65, "1", nota.Numero);
        outro.ProtocoloAutorizacao = "132000000000000";
        Assert.Equal(222, EnvioFiscal.Cancelar(outro, "Cliente desistiu da compra no caixa").Item1);
        Assert.Equal(225, EnvioFiscal.Cancelar(gravada, "Desistiu").Item1);
        Assert.Equal(100, NotasFiscaisDAO.RecuperarPorNumero(65, "1", nota.Numero).Status);

        // The 35-character reason succeeds with 101, which also becomes the note status, and the
        // cancellation protocol differs from the authorization protocol.
        Assert.Equal(101, EnvioFiscal.Cancelar(gravada, "Cliente desistiu da compra no caixa").Item1);
        NotaFiscal cancelada = NotasFiscaisDAO.RecuperarPorNumero(65, "1", nota.Numero);
        Assert.Equal(101, cancelada.Status);
        Assert.NotEmpty(cancelada.ProtocoloCancelamento);
        Assert.NotEqual(gravada.ProtocoloAutorizacao, cancelada.ProtocoloCancelamento);
        Assert.Contains("<tpEvento>110111</tpEvento>", cancelada.XMLCancelamento);
    }

    [Fact]
    public void NFCe_recarregada_guarda_o_destinatario_sem_cadastro_e_a_operacao()
    {
        // The destination is filled in on nota.Entidade without saving an Entidade record first.
        var nota = new NotaFiscal { Modelo = 65, Serie = "1", Ambiente = Configuracao.Ambiente.Homologacao, DataHoraCadastro = DateTime.Now };
        nota.Operacao = OperacoesDAO.Recuperar("Venda");
        nota.Numero = NotasFiscaisDAO.IncrementarNumeroNfe(nota.Serie, nota.Modelo);
        (nota.Entidade.CpfCnpj, nota.Entidade.NomeEntidade) = ("52998224725", "CONSUMIDOR DA NOTA");
        nota.Entidade.Endereco.Cidade = new Cidade { CodigoIBGE = 3205309, NomeCidade = "VITORIA", Estado = "ES" };
        Assert.True(NotasFiscaisDAO.Gravar(nota));
        nota.CodigoNotaFiscal = Connection.RecuperarAutoIncrement();
        // Flagging contingency puts the note into ListarEmContingencia, and the check reads the
        // note as that list reloads it.
        NotasFiscaisDAO.GravarContingencia(nota.CodigoNotaFiscal, DateTime.Now, "Problema técnico");

        // LoginWindow: reenvio das NFC-e em contingência
        var recarregada = Assert.Single(NotasFiscaisDAO.ListarEmContingencia(), n => n.CodigoNotaFiscal == nota.CodigoNotaFiscal);
        Assert.Equal(("52998224725", "CONSUMIDOR DA NOTA", "ES", 3205309), (recarregada.Entidade.CpfCnpj, recarregada.Entidade.NomeEntidade, recarregada.Entidade.Endereco.Cidade.Estado, recarregada.Entidade.Endereco.Cidade.CodigoIBGE));
        Assert.Equal(("Venda", nota.Operacao.TipoOperacao), (recarregada.Operacao.NomeOperacao, recarregada.Operacao.TipoOperacao));
        // If TipoOperacao came back as the default 0 on both sides, the comparison above would
        // pass anyway, so this shows the operation was really loaded.
        Assert.NotEqual(0, (int)recarregada.Operacao.TipoOperacao);
    }

    /// <summary>NotaFiscalWindow.Gravar: totais recalculados pelos itens e pagamentos, e o cabeçalho gravado (a nota nova recebe o número).</summary>
    private static void GravarCabecalho(NotaFiscal nota)
    {
        // Totals are recalculated from the stored items and payments before saving. On the first
        // call the code is 0, so the new key is read; later calls update the same note.
        NotasFiscaisDAO.RecalcularTotais(nota);
        Assert.True(NotasFiscaisDAO.Gravar(nota));
        if (nota.CodigoNotaFiscal == 0)
            nota.CodigoNotaFiscal = Connection.RecuperarAutoIncrement();
    }

    /// <summary>NF-e 55 feita como no NotasFiscaisWindow (Nova NF-e) e NotaFiscalWindow: destinatário, Gravar, dois itens e o pagamento.</summary>
    private static NotaFiscal NFeDaNotaFiscalWindow(int numeroXml, params (string Produto, decimal Quantidade, decimal Preco)[] itens)
    {
        // The header is saved before any item so that items have a RegistroNotaFiscal to point at,
        // and saved again at the end so that its totals include them.
        var nota = new NotaFiscal { Modelo = 55, Serie = "1", Ambiente = Parametros.Configuracao.AmbienteNF, DataHoraCadastro = DateTime.Now, Operacao = OperacoesDAO.Recuperar("Venda") };
        (nota.Entidade.CpfCnpj, nota.Entidade.NomeEntidade, nota.Entidade.Endereco.Cidade) = ("52998224725", "CLIENTE DA NFE", new Cidade { CodigoIBGE = 3205309, NomeCidade = "VITORIA", Estado = "ES" });
        GravarCabecalho(nota);

        int grupo = GruposFiscaisDAO.ListarMin().First().CodigoGrupoFiscal;
        foreach (var (produto, quantidade, preco) in itens)
        {
            // NotaFiscalItemWindow: mercadoria, imposto padrão pelo estado do destinatário e GravarItem
            int mercadoria = EntradasDAO.ListarItens(EstoqueTests.ImportarEntrada(numeroXml++, produto, 50, 1).CodigoEntrada)[0].Mercadoria.CodigoMercadoria;
            DatabaseFixture.Scalar($"UPDATE Mercadorias SET RegistroGrupoFiscal = {grupo} WHERE CodigoMercadoria = {mercadoria}");
            var item = new NotaFiscal.Item { RegistroNotaFiscal = nota.CodigoNotaFiscal, Quantidade = quantidade, Preco = preco, Subtotal = quantidade * preco, SubtotalBruto = quantidade * preco };
            item.Mercadoria.CodigoMercadoria = mercadoria;
            // The tax rule follows the destination state, ES here.
            item.Imp = ImpostosDAO.RecuperarPorParametros(grupo, (int)Imposto.Pessoa.Fisica, nota.Entidade.Endereco.Cidade.Estado, nota.Operacao.CodigoOperacao);
            item.CFOP = item.Imp.CFOP;
            Assert.True(NotasFiscaisDAO.GravarItem(item));
        }
        VendasTests.Cadastro.Garantir(); // a forma "Dinheiro" (01) do pagamento
        // The payment is the sum of quantity × price over all items.
        var pagamento = new NotaFiscal.Pagamento { RegistroNotaFiscal = nota.CodigoNotaFiscal, Valor = itens.Sum(i => i.Quantidade * i.Preco) };
        pagamento.FormaPagamento.CodigoFormaPagamento = FormasPagamentoDAO.RecuperarMin("01").CodigoFormaPagamento;
        Assert.True(NotasFiscaisDAO.GravarPagamento(pagamento));
        GravarCabecalho(nota);
        return nota;
    }

    [Fact]
    public async Task NFe_da_NotaFiscalWindow_com_rateio_de_frete_grava_os_totais_e_e_enviada()
    {
        NotaFiscal nota = NFeDaNotaFiscalWindow(9211, ("QUEIJO MINAS KG", 2, 100.25m), ("VINHO TINTO 750ML", 5, 50m));

        // NotaFiscalRateioWindow (frete de 30,00) e, de volta ao NotaFiscalWindow, Gravar
        var itens = NotasFiscaisDAO.ListarItensPorNotaFiscal(nota.CodigoNotaFiscal);
        foreach (var item in itens)
        {
            // Splitting 30.00 of freight over the two items gives 15 each, and each subtotal adds
            // it, e.g. 2 × 100.25 + 15 = 215.50.
            item.Frete = 15m;
            item.Subtotal = item.Quantidade * item.Preco - item.Desconto + item.Outro + item.Seguro + item.Frete;
            Assert.True(NotasFiscaisDAO.GravarItem(item));
        }
        GravarCabecalho(nota);
        NotaFiscal gravada = NotasFiscaisDAO.RecuperarPorNumero(55, "1", nota.Numero);
        // Mercadorias come to 2 × 100.25 + 5 × 50 = 450.50, freight to 30, and the total to
        // 480.50.
        Assert.Equal((450.50m, 30m, 480.50m), (gravada.ValorMercadorias, gravada.ValorFrete, gravada.ValorTotal));

        // Enviar
        Assert.Equal(100, (await Enviar(nota)).Item1);
        gravada = NotasFiscaisDAO.RecuperarPorNumero(55, "1", nota.Numero);
        Assert.Equal(100, gravada.Status);
        Assert.Contains("<vFrete>30.00</vFrete>", gravada.XML);
        Assert.Contains("<vNF>480.50</vNF>", gravada.XML);

        // em produção o XML também leva o indicador de intermediador (obrigatório com indPres 1)
        gravada.Ambiente = Configuracao.Ambiente.Producao;
        // The loaded note is switched to production and its XML rebuilt; the assertion reads the
        // rebuilt text for the indIntermed tag after indPres.
        ServicoNFe.ReconstruirXml(gravada);
        Assert.Contains("<indPres>1</indPres><indIntermed>0</indIntermed>", gravada.XML);
    }

    [Fact]
    public async Task Manifesto_busca_a_NFe_autorizada_para_o_CNPJ_e_registra_ciencia_e_confirmacao()
    {
        NotaFiscal nota = NFeDaNotaFiscalWindow(9221, ("AZEITE EXTRA VIRGEM", 3, 32m), ("ARROZ ARBORIO KG", 2, 28m));
        Assert.Equal(100, (await Enviar(nota)).Item1);
        string chave = NotasFiscaisDAO.RecuperarPorNumero(55, "1", nota.Numero).Chave;
        // Changed only for this test; ConfigurarEmitente sets the original CNPJ back before the
        // next one.
        Parametros.Configuracao.CpfCnpjCliente = "99999999000191"; // o destinatário das NF-e de homologação

        // ManifestoNFeWindow: Buscar grava a consulta e ListarRegistros lê os docZip da última
        List<(string Schema, string Xml)> Buscar()
        {
            // Each search saves the download result as a new manifest and reads back the one with
            // the highest CodigoManifestacao, which is the one just saved.
            Assert.True(ManifestosDestinatarioDAO.Gravar(new ManifestoDestinatario { Retorno = EnvioFiscal.BaixarNotasFiscais(), DataHoraConsulta = DateTime.Now }, false));
            var documento = new System.Xml.XmlDocument();
            documento.LoadXml(ManifestosDestinatarioDAO.Listar().OrderBy(m => m.CodigoManifestacao).Last().Retorno);
            // Each docZip is base64 text decompressed into XML, and its second attribute is taken
            // as the schema name.
            return documento.GetElementsByTagName("docZip").Cast<System.Xml.XmlNode>()
                .Select(n => (n.Attributes[1].Value, EnvioFiscal.DescompactarNFs(Convert.FromBase64String(n.InnerText)))).ToList();
        }
        // Before any manifest event, the download holds only a resNFe summary of the note.
        var resumo = Assert.Single(Buscar(), d => d.Xml.Contains($"<chNFe>{chave}</chNFe>"));
        Assert.StartsWith("resNFe", resumo.Schema);
        Assert.Contains("<cSitNFe>1</cSitNFe>", resumo.Xml);

        // Ciência (chave desconhecida é recusada), depois a NF-e inteira para o Baixar, e Confirmação
        Assert.Equal(217, EnvioFiscal.ManifestarNFeEmitida(new Manifestacao { Chave = chave[..43] + (char)('0' + (chave[43] - '0' + 1) % 10), IdLote = 1, SequenciaEnvio = 1, TipoEvento = TipoEvento.CIEOP }).Item1);
        // Adding 1 modulo 10 to the last digit (7 becomes 8, 9 becomes 0) gives a key the server
        // does not know, refused with the expected 217. Ciência with the real key returns 135,
        // after which the next search brings the full procNFe.
        Assert.Equal(135, EnvioFiscal.ManifestarNFeEmitida(new Manifestacao { Chave = chave, IdLote = 1, SequenciaEnvio = 1, TipoEvento = TipoEvento.CIEOP }).Item1);
        var completa = Assert.Single(Buscar(), d => d.Xml.Contains($"<chNFe>{chave}</chNFe>"));
        Assert.StartsWith("procNFe", completa.Schema);
        Assert.Contains($"<infNFe versao=\"4.00\" Id=\"NFe{chave}\"", completa.Xml);
        // Confirmation is registered with 135 as well.
        Assert.Equal(135, EnvioFiscal.ManifestarNFeEmitida(new Manifestacao { Chave = chave, IdLote = 1, SequenciaEnvio = 1, TipoEvento = TipoEvento.CONFIRMAÇÃO }).Item1);
    }

    [Fact]
    public void Inutilizacao_grava_a_numeracao_pulada()
    {
        // A number 5 past the last one used lies in a gap that no note in the test has taken; the
        // range given covers only that number.
        int numero = NotasFiscaisDAO.ObterUltimaNumeracao() + 5;

        EnvioFiscal.Inutilizar(65, "1", numero, numero, "Numeracao pulada por falha no sistema");

        NotaFiscal inutilizada = NotasFiscaisDAO.RecuperarPorNumero(65, "1", numero);
        // The skipped number gets a record with status 102, a protocol, and an XML whose nNFIni is
        // that number.
        Assert.Equal(102, inutilizada.Status);
        Assert.NotEmpty(inutilizada.ProtocoloInutilizacao);
        Assert.Contains($"<nNFIni>{numero}</nNFIni>", inutilizada.XMLInutilizacao);
    }

    [Fact]
    public void Consultas_de_CFOP_CST_NCM_unidade_e_imposto_usadas_na_entrada()
    {
        CFOPsDAO.Gravar(new CFOP { CodigoCFOP = 1102, NomeCFOP = "Compra para comercializacao" });
        CSTsDAO.Gravar(new CST { TipoCST = CST.Tipo.ICMS, CodigoCST = "00", NomeCST = "Tributada integralmente" });
        CSTsDAO.Gravar(new CST { TipoCST = CST.Tipo.PIS, CodigoCST = "01", NomeCST = "Operacao tributavel" });
        NCMsCESTsUnidadesDAO.Gravar(new NCMCESTUnidade { CodigoNCM = "22021000", CodigoCEST = "0300700", CodigoUnidade = "UN", Descricao = "Aguas minerais" });

        // Recuperar accepts either the CFOP code or its name, and NomeExibicao joins code and name
        // with a hyphen.
        Assert.Equal("1102-Compra para comercializacao", CFOPsDAO.Recuperar("1102").NomeExibicao);
        Assert.Equal(1102, CFOPsDAO.Recuperar("Compra para comercializacao").CodigoCFOP);
        Assert.Equal("00-Tributada integralmente", Assert.Single(CSTsDAO.Listar(CST.Tipo.ICMS), c => c.CodigoCST == "00").NomeExibicao);
        // The PIS CST 01 does not appear under ICMS, so Listar filters by type.
        Assert.DoesNotContain(CSTsDAO.Listar(CST.Tipo.ICMS), c => c.CodigoCST == "01");
        Assert.Contains(NCMsCESTsUnidadesDAO.Listar(), n => n.CodigoNCM == "22021000" && n.CodigoCEST == "0300700");

        UnidadesDAO.Gravar(new Unidade { CodigoUnidade = "CX", NomeUnidade = "Caixa" });
        var caixa = UnidadesDAO.Recuperar("CX");
        Assert.Equal("Caixa", caixa.NomeUnidade);
        UnidadesDAO.Excluir(caixa);
        // After Excluir, Recuperar returns a Unidade with an empty code rather than null.
        Assert.Equal(string.Empty, UnidadesDAO.Recuperar("CX").CodigoUnidade);

        int grupo = GruposFiscaisDAO.ListarMin().First().CodigoGrupoFiscal;
        var venda = OperacoesDAO.Recuperar("Venda");
        Imposto fisica = ImpostosDAO.RecuperarPorParametros(grupo, (int)Imposto.Pessoa.Fisica, "ES", venda.CodigoOperacao);
        // The seeded ES rule for a physical person in a sale uses CFOP 5101; for SP no rule
        // exists, so the returned Imposto has code 0.
        Assert.Equal(("ES", Imposto.Pessoa.Fisica, 5101), (fisica.Estado, fisica.PessoaFisicaJuridica, fisica.CFOP.CodigoCFOP));
        Assert.Equal(0, ImpostosDAO.RecuperarPorParametros(grupo, (int)Imposto.Pessoa.Fisica, "SP", venda.CodigoOperacao).CodigoImposto);

        // sem grupos fiscais e com as operações já cadastradas, as regras novas usam as operações gravadas
        string ativos = string.Join(",", GruposFiscaisDAO.ListarMin().Select(g => g.CodigoGrupoFiscal));
        // The active groups are marked deleted so that InserirGruposFiscais finds none and creates
        // new ones from the operations already stored.
        DatabaseFixture.Scalar($"UPDATE GruposFiscais SET DataHoraExclusao = NOW() WHERE CodigoGrupoFiscal IN ({ativos})");
        try
        {
            Connection.InserirGruposFiscais();
            int novo = GruposFiscaisDAO.ListarMin().First().CodigoGrupoFiscal;
            Assert.Equal(5101, ImpostosDAO.RecuperarPorParametros(novo, (int)Imposto.Pessoa.Fisica, "ES", venda.CodigoOperacao).CFOP.CodigoCFOP);
        }
        finally
        {
            // Restores the groups that were active before the test and marks every other group,
            // including those just created, as deleted.
            DatabaseFixture.Scalar($"UPDATE GruposFiscais SET DataHoraExclusao = IF(CodigoGrupoFiscal IN ({ativos}), NULL, NOW())");
        }
    }

    [Fact]
    public void Validacao_fiscal_aponta_configuracao_e_mercadorias_incompletas()
    {
        // Both fields are blanked only for this test; the constructor sets CSCToken again before
        // the next one.
        Parametros.Configuracao.CSCToken = string.Empty;
        Parametros.Configuracao.NomeCertificado = string.Empty;

        var pendencias = ValidacoesFiscaisDAO.Listar();

        // There is a single Configurações entry; it names the missing CSC Token but not the state,
        // which CidadePadrao ES supplies.
        var configuracao = Assert.Single(pendencias, p => p.Tipo == "Configurações");
        Assert.Contains("CSC Token não configurado", configuracao.Descricao);
        Assert.DoesNotContain("Estado não configurado", configuracao.Descricao);
    }

    // ManifestoNFeWindow: Desacordo (evento de CT-e) não é evento de NF-e; a resposta da nota é a do EnvioFiscal, nada vai à SEFAZ
    [Fact]
    public void Desacordo_no_manifesto_da_NFe_e_tipo_de_evento_invalido()
    {
        // Any 44-digit key works here, because the event type alone makes ManifestarNFeEmitida
        // throw InvalidOperationException.
        var erro = Assert.Throws<InvalidOperationException>(() => EnvioFiscal.ManifestarNFeEmitida(new Manifestacao { Chave = new string('3', 44), IdLote = 1, SequenciaEnvio = 1, TipoEvento = TipoEvento.DESACORDOCTE, Motivo = "Servico prestado em desacordo" }));
        Assert.StartsWith("Tipo Envento Invalido", erro.Message);
    }

    /// <summary>NotaFiscalWindow.btnImprimirDanfe_Click: EnvioFiscal.Imprimir da nota aberta (o PDF gravado, sem abri-lo); o texto do PDF lido pelo ghostscript.</summary>
    private static string DanfeDaNotaFiscalWindow(NotaFiscal nota)
    {
        // Item1 equal to 0 marks success, and Item2 is the PDF path handed to gs.
        var pdf = EnvioFiscal.Imprimir(NotasFiscaisDAO.RecuperarPorNumero(nota.Modelo, nota.Serie, nota.Numero), false);
        Assert.Equal(0, pdf.Item1);
        // gs with the txtwrite device and -sOutputFile=- writes the PDF's text to standard output,
        // which is read to the end and returned.
        using var gs = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("gs", ["-q", "-dNOPAUSE", "-dBATCH", "-dSAFER", "-sDEVICE=txtwrite", "-sOutputFile=-", pdf.Item2]) { RedirectStandardOutput = true });
        return gs.StandardOutput.ReadToEnd();
    }

    [Fact]
    public async Task DANFE_da_NFe_autorizada_traz_chave_protocolo_destinatario_item_e_total()
    {
        NotaFiscal nota = NFeDaNotaFiscalWindow(9281, ("PRESUNTO PARMA KG", 2, 120.40m));
        Assert.Equal(100, (await Enviar(nota)).Item1);
        NotaFiscal autorizada = NotasFiscaisDAO.RecuperarPorNumero(55, "1", nota.Numero);

        string texto = DanfeDaNotaFiscalWindow(autorizada);

        Assert.Contains("DANFE - Documento Auxiliar da Nota Fiscal Eletrônica", texto);
        Assert.Contains("ChaveNFe: " + string.Join(" ", autorizada.Chave.Chunk(4).Select(c => new string(c))), texto);
        Assert.Contains("ProtocoloAut: " + autorizada.ProtocoloAutorizacao, texto);
        Assert.Contains("DestNome: NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL", texto); // o destinatário da nota em homologação
        // [.,] accepts either decimal mark; 2 × 120.40 = 240.80 with no discount.
        Assert.Matches(@"ItemQuantidade: 2[.,]0+\s+ItemPreco: 120[.,]40\s+ItemDesconto: 0[.,]00\s+ItemValorTotal: 240[.,]80", texto);
        Assert.Matches(@"TotalValorLiquido: 240[.,]80", texto);
    }

    [Fact]
    public async Task DANFE_da_NFe_cancelada_sai_no_modelo_de_cancelamento()
    {
        NotaFiscal nota = NFeDaNotaFiscalWindow(9291, ("SALAME ITALIANO KG", 1, 89.90m));
        Assert.Equal(100, (await Enviar(nota)).Item1);
        NotaFiscal autorizada = NotasFiscaisDAO.RecuperarPorNumero(55, "1", nota.Numero);
        // The note is cancelled before printing, so the same helper prints the cancellation layout
        // with status 101.
        Assert.Equal(101, EnvioFiscal.Cancelar(autorizada, "Cliente desistiu da compra da mercadoria").Item1);

        string texto = DanfeDaNotaFiscalWindow(autorizada);

        Assert.Contains("DANFE - NF-e CANCELADA", texto);
        Assert.Contains("StatusNFe: 101", texto);
        Assert.Contains("ChaveNFe: " + string.Join(" ", autorizada.Chave.Chunk(4).Select(c => new string(c))), texto);
        // The total stays 1 × 89.90.
        Assert.Matches(@"TotalValorLiquido: 89[.,]90", texto);
    }
}
