/*
 * Integration tests for the scale, the VellaVik sync and delivery status flow, the CNPJ lookup,
 * opening hours, the licence check, error reporting, backup restore and online table orders, run
 * against the shared database. Each HTTP test picks a free loopback port with UrlLivre, starts a
 * recording server there and points the matching Parametros URL at it. The servers keep every body
 * posted in Recebidos, keyed by path, and the asserts read them from there. The constructor
 * switches the current culture to pt-BR. Dispose puts back the culture and the three URLs captured
 * when the instance was built.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Services;
using Advanced.Repository.Vendas;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Advanced.Tests;

/// <summary>
/// The "Banco" collection is shared with JanelasVendasTests, so xUnit runs these classes one after
/// another instead of in parallel against the same database.
/// </summary>
[Collection("Banco")]
public class IntegracoesTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the runner's culture
    /// before pt-BR replaces it.
    /// </summary>
    readonly CultureInfo _cultura = CultureInfo.CurrentCulture;
    /// <summary>
    /// Tests overwrite these static Parametros fields, and later tests in the collection read them,
    /// so the values at construction are kept for Dispose.
    /// </summary>
    readonly (string, string, string) _urls = (Parametros.URL_API_GERENCIADOR, Parametros.URL_API_VELLAVIK, Parametros.URL_PORTAL_PEDIDOS);
    /// <summary>
    /// pt-BR formats decimals with a comma, which the printed-page asserts such as "PESO: 0,35 KG"
    /// depend on.
    /// </summary>
    public IntegracoesTests() => CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
    public void Dispose()
    {
        CultureInfo.CurrentCulture = _cultura;
        (Parametros.URL_API_GERENCIADOR, Parametros.URL_API_VELLAVIK, Parametros.URL_PORTAL_PEDIDOS) = _urls;
    }

    /// <summary>The Toledo driver stand-in (stubs/P05) reads the weight in grams from this file.</summary>
    static string ArquivoPeso => Environment.GetEnvironmentVariable("P05_PESO") ?? Path.Combine(Environment.CurrentDirectory, "p05-peso.txt");

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused port. The listener is stopped at once so a test
    /// server can bind that same port.
    /// </summary>
    static string UrlLivre()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        // The port must be read before Stop releases the endpoint.
        int porta = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        // The URL ends with a slash, so callers either append paths directly or trim it when a
        // Parametros URL is stored without one.
        return $"http://127.0.0.1:{porta}/";
    }

    /// <summary>
    /// Builds a fresh HttpClient wrapped in HttpClientService for each service under test.
    /// </summary>
    static HttpClientService Cliente() => new(new HttpClient());

    /// <summary>
    /// Saves a scale and returns its generated code, read with RecuperarAutoIncrement straight
    /// after the insert. This is the same save-then-read pattern the other tests use.
    /// </summary>
    static int NovaBalanca()
    {
        Assert.True(BalancasDAO.Gravar(new Balanca { NomeBalanca = "TOLEDO PRIX 3", PortaBalanca = "COM3", ModeloBalanca = Balanca.Modelo.ToledoPrix3 }));
        return Connection.RecuperarAutoIncrement();
    }

    /// <summary>The self-service good (R$ 59,90 per kg in the default price table), as the configuration screen sets it.</summary>
    static Mercadoria SelfService()
    {
        // Only the first good of the pair from ImpressaoTests.Cardapio is used. It is repriced to
        // 59.90 below.
        var (buffet, _) = ImpressaoTests.Cardapio(0);
        buffet.Preco = 59.90m;
        // The price is written to table 1, and table 1 is made the default, so the price is found
        // where a default-table lookup looks.
        Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco = 1;
        Assert.True(TabelasPrecoDAO.GravarMercadoria(new TabelaPreco { CodigoTabelaPreco = 1 }, buffet));
        // The first test asserts that the weighed item uses this exact good and price.
        Parametros.Configuracao.MercadoriaSelfService = buffet;
        return buffet;
    }

    /// <summary>
    /// The file content is read as grams: 350 g becomes 0.350 kg at 59.90 per kg.
    /// </summary>
    [Fact]
    public void Peso_da_balanca_entra_na_comanda_como_item_self_service_e_imprime_a_comanda()
    {
        int balanca = NovaBalanca();
        var buffet = SelfService();
        int impressora = ImpressoraStandIn.NovaImpressora("Caixa");
        // Each test rewrites this file before weighing, so no weight carries over from a previous
        // test.
        File.WriteAllText(ArquivoPeso, "350");
        Tuple<string, int> retorno = null;

        // Pagina runs the action and returns the text printed on the "Caixa" printer. retorno is
        // set inside the lambda and read only after Pagina returns.
        string pagina = ImpressoraStandIn.Pagina("Caixa", () => retorno = Balancas.InserirPesoBalancaComanda(balanca, 1, impressora, 7001));

        // An empty message with Item2 equal to the comanda number (7001) is the success result.
        Assert.Equal(string.Empty, retorno.Item1);
        Assert.Equal(7001, retorno.Item2);
        // Single proves one weighing adds exactly one item to comanda 7001.
        var item = Assert.Single(PedidosDAO.ListarItensConferencia(PedidosDAO.NomeTabelaComandas, 7001, string.Empty));
        Assert.Equal(buffet.CodigoMercadoria, item.Mercadoria.CodigoMercadoria);
        Assert.Equal(0.350m, item.Quantidade);
        Assert.Equal(59.90m, item.Preco);
        Assert.Contains("COMANDA 7001", pagina);
        // 0.350 kg is printed with two decimals, as 0,35.
        Assert.Contains("PESO: 0,35 KG", pagina);
        // 0.350 × 59.90 = 20.965, which the page shows rounded to 20,97.
        Assert.Contains("PREÇO: R$ 20,97", pagina); // 0,350 kg x R$ 59,90
    }

    /// <summary>
    /// Three failures driven only by the weight file: empty content, a zero weight and a missing
    /// file.
    /// </summary>
    [Fact]
    public void Balanca_que_nao_responde_e_relatada()
    {
        int balanca = NovaBalanca();
        SelfService();

        File.WriteAllText(ArquivoPeso, ""); // connected, but no weight comes back
        var retorno = Balancas.InserirPesoBalancaComanda(balanca, 1, 0, 7002);
        Assert.StartsWith("O retorno da balança não está correto.", retorno.Item1);
        // On failure Item2 is 0, not the comanda number, and the asserts below show nothing was
        // written to comanda 7002.
        Assert.Equal(0, retorno.Item2);
        Assert.Empty(PedidosDAO.ListarItensConferencia(PedidosDAO.NomeTabelaComandas, 7002, string.Empty));

        File.WriteAllText(ArquivoPeso, "0"); // nothing on the plate
        // Comanda 7002 is reused because the empty-file attempt left it without items.
        Assert.StartsWith("O peso não está estabilizado", Balancas.InserirPesoBalancaComanda(balanca, 1, 0, 7002).Item1);

        File.Delete(ArquivoPeso); // the port does not open
        // With the file deleted the test call returns a message ending in "Retorno: 0". Writing
        // any weight back makes it return an empty string.
        Assert.Equal("Problema ao iniciar a balança. Retorno: 0", Balancas.TestarBalanca(balanca));
        File.WriteAllText(ArquivoPeso, "1");
        Assert.Equal(string.Empty, Balancas.TestarBalanca(balanca));
    }

    [Fact]
    public async Task Sincronizacao_VellaVik_envia_as_categorias_e_mercadorias_alteradas()
    {
        // The platform server listens on this URL; its Recebidos is checked after each sync.
        string url = UrlLivre();
        using var vellaVik = new VellaVik.Servidor.Servidor(url);
        Parametros.URL_API_VELLAVIK = url.TrimEnd('/');
        var (lanche, _) = ImpressaoTests.Cardapio(0);
        // The flag starts false, and the asserts check that every sync, including the failed one,
        // leaves it false.
        Parametros.IsSincronizandoDadosVellaVik = false;
        var c = Parametros.Configuracao; // what ConfiguracoesDAO.Gravar requires to store the company code
        (c.NomeCliente, c.NomeLicenciado, c.RazaoSocial, c.CpfCnpjCliente) = ("RESTAURANTE TESTE", "RESTAURANTE TESTE", "RESTAURANTE TESTE LTDA", "22222222000191");
        // A city code of 0 is replaced with 1 so the configuration carries a city.
        if (c.CidadePadrao.CodigoCidade == 0) c.CidadePadrao.CodigoCidade = 1;

        // a platform that does not answer stops the sync there; the next sync still runs
        Parametros.URL_API_VELLAVIK = UrlLivre().TrimEnd('/');
        await new SincronizacaoVellaVik(Cliente()).SincronizarRegistrosVellaVik(false);
        // After the failed sync the flag is false again, so the next sync is not blocked.
        Assert.False(Parametros.IsSincronizandoDadosVellaVik);
        Parametros.URL_API_VELLAVIK = url.TrimEnd('/');

        await new SincronizacaoVellaVik(Cliente()).SincronizarRegistrosVellaVik(false);

        // The message lists the paths received, showing how far the sync got if the flag stayed
        // set.
        Assert.False(Parametros.IsSincronizandoDadosVellaVik, "stopped after: " + string.Join(", ", vellaVik.Recebidos.Keys));
        Assert.Equal(1, Parametros.Configuracao.CodigoEmpresaAlimentare); // the company code the platform answered
        // The failed attempt posted to the other port, so only the successful sync registered the
        // company on this server.
        Assert.Single(vellaVik.Recebidos["/api/VellaVik/v1/Empresa/Cadastrar"]);
        // The last Mercadoria post is a JSON array; it must include the good with its code and
        // name.
        Assert.Contains(JArray.Parse(vellaVik.Recebidos["/api/VellaVik/v1/Mercadoria/Cadastrar"].Last()),
            m => (int)m["CodigoMercadoria"] == lanche.CodigoMercadoria && (string)m["NomeMercadoria"] == "X-BURGUER DA CASA");

        // the category is renamed: the next sync posts it with its new name
        var categoria = CategoriasDAO.Recuperar(lanche.Categoria.CodigoCategoria);
        // Appending the code keeps the new name unique between runs.
        categoria.NomeCategoria = "LANCHES NOVOS " + categoria.CodigoCategoria;
        Assert.True(CategoriasDAO.Gravar(categoria));
        await new SincronizacaoVellaVik(Cliente()).SincronizarRegistrosVellaVik(false);

        var categorias = vellaVik.Recebidos["/api/VellaVik/v1/Categoria/Cadastrar"];
        // Two category posts: one from the second sync and one from this third sync, after the
        // rename.
        Assert.Equal(2, categorias.Count);
        Assert.Contains(JArray.Parse(categorias.Last()), c => (string)c["NomeCategoria"] == categoria.NomeCategoria);
    }

    // FrenteCaixaWindow: o pedido que a plataforma recebeu (ListarItensVellaVikAsync lê os itens) é aceito, sai para entrega e é
    // finalizado; EnviarStatusPedidoVellaVikAsync envia cada status, grava-o no delivery e, no finalizado, fecha o delivery
    [Fact]
    public async Task Delivery_VellaVik_vai_de_confirmado_a_finalizado_e_cada_status_fica_com_o_delivery()
    {
        // Makes sure the shared sales registry (the pizza and the cash payment) exists.
        VendasTests.Cadastro.Garantir();
        string url = UrlLivre(), api = url + "api/VellaVik/v1/";
        using var vellaVik = new VellaVik.Servidor.Servidor(url);
        Parametros.URL_API_VELLAVIK = url.TrimEnd('/');
        var cliente = Cliente();
        // One above the highest ZTR number in Deliverys (1 on an empty table), so no local
        // delivery matches it yet.
        int ztr = Convert.ToInt32(DatabaseFixture.Scalar("SELECT IFNULL(MAX(RegistroPedidoZTR), 0) + 1 FROM Deliverys"));
        // Creates the order and one item (1 × 40) on the platform server, as if a customer had
        // placed it.
        await cliente.PostAsync<int>(api + "Pedido/Cadastrar?empresa=1", new PedidoVellaVik { CodigoPedido = ztr });
        await cliente.PostAsync<int>(api + $"PedidoItem/Cadastrar?pedido={ztr}", new PedidoItemVellaVik { Quantidade = 1, Preco = 40m, Mercadoria = new() { CodigoMercadoria = VendasTests.Cadastro.Pizza } });

        var acao = new AcaoVellaVik { Delivery = new Pedido { RegistroPedidoZTR = ztr, IsVellaVik = true, Usuario = new UsuarioMin { CodigoUsuario = 1 }, Entidade = new Entidade { RegistroClienteZTR = ztr, NomeEntidade = "CLIENTE STATUS VELLAVIK" } } };
        // Items read back from the platform are mapped to local items owned by user 1.
        var itens = (await cliente.GetAsync<List<PedidoItemVellaVik>>($"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/PedidoItem/ListarPorPedido?pedido={ztr}")).Retorno
            .Select(i => new Pedido.Item { CodigoItem = i.CodigoItem, Quantidade = i.Quantidade, Preco = i.Preco, Mercadoria = new Mercadoria { CodigoMercadoria = i.Mercadoria.CodigoMercadoria }, Usuario = new UsuarioMin { CodigoUsuario = 1 } }).ToList();
        // Stays null until it is built before the last status; Enviar uses it only for Finalizado.
        FinalizacaoPedido finalizacao = null;

        // EnviarStatusPedidoVellaVikAsync, com o status que AceitarDeliveryAsync, SaiuParaEntregaDeliveryAsync e ConfirmarFinalizacaoDeliveryVellaVikAsync põem na ação
        async Task Enviar(StatusPedido status)
        {
            acao.Status = status;
            // RecuperarCodigoDeliveryZTR gives 0 while no local delivery has this ZTR number, so
            // repeating EmPreparo does not accept twice.
            if (acao.Status == StatusPedido.PedidoOnilne_EmPreparo && PedidosDAO.RecuperarCodigoDeliveryZTR(acao.Delivery.RegistroPedidoZTR) == 0)
                PedidosDAO.AceitarDeliveryVellaVik(acao.Delivery, itens, false);
            var retorno = await cliente.PostAsync<int>($"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/Pedido/EnviarStatus", new EnviarStatusVellaVik { CodigoPedido = acao.Delivery.RegistroPedidoZTR, Status = acao.Status, MotivoStatus = acao.MotivoStatus });
            // An empty or blank Mensagem means the platform accepted the status; any text stops
            // the local updates below.
            acao.Retorno = retorno.Mensagem;
            if (string.IsNullOrWhiteSpace(acao.Retorno) && PedidosDAO.RecuperarCodigoDeliveryZTR(acao.Delivery.RegistroPedidoZTR) > 0)
            {
                acao.Delivery.StatusOnline = acao.Status;
                PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, acao.Delivery, true, true);
            }
            if (string.IsNullOrWhiteSpace(acao.Retorno) && acao.Status == StatusPedido.PedidoOnline_Finalizado)
            {
                // Needs finalizacao to be set, which the test does right before sending
                // Finalizado.
                await PedidosDAO.FinalizarPedidoAsync(finalizacao, false);
                // Removing the delivery row is what makes Gravado return null afterwards.
                PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, finalizacao.Pedido.CodigoPedido, 1);
            }
        }
        // Returns the stored StatusOnline as text, or null once the delivery row is gone.
        string Gravado() => (DatabaseFixture.Scalar($"SELECT StatusOnline FROM Deliverys WHERE RegistroPedidoZTR = {ztr}"))?.ToString();
        // Single fails if the delivery is missing or appears twice.
        Pedido Carregado() => PedidosDAO.ListarDeliverys().Single(d => d.IsVellaVik && d.RegistroPedidoZTR == ztr); // IniciarGerenciamento

        await Enviar(StatusPedido.PedidoOnilne_EmPreparo);
        // The status is stored as the enum's integer value and listed back under the name
        // "EmPreparo".
        Assert.Equal(((int)StatusPedido.PedidoOnilne_EmPreparo).ToString(), Gravado());
        Assert.Equal("EmPreparo", Carregado().NomeStatusOnline);

        await Enviar(StatusPedido.PedidoOnilne_SaiuEntrega);
        Assert.Equal(((int)StatusPedido.PedidoOnilne_SaiuEntrega).ToString(), Gravado());
        Assert.Equal("SaiuEntrega", Carregado().NomeStatusOnline);

        // FinalizarDeliveryVellaVik: a finalização do delivery carregado, paga em dinheiro
        finalizacao = new FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaDeliverys,
            Pedido = Carregado(),
            FormasPagamento = [VendasTests.Pagamento(VendasTests.Cadastro.Dinheiro, "Dinheiro", 40m)],
            TipoPedido = TipoPedido.Deliverys
        };
        (finalizacao.Texto, finalizacao.Itens, acao.Delivery) = ($"Delivery {finalizacao.Pedido.CodigoPedido}", PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, finalizacao.Pedido.CodigoPedido), finalizacao.Pedido);
        await Enviar(StatusPedido.PedidoOnline_Finalizado);
        Assert.Null(Gravado()); // finalizado, o delivery sai do frente de caixa
    }

    // PesquisaCNPJWindow (PesquisaCNPJReceita.ConsultarCnpj), EntidadeWindow.PesquisarCNPJ e GravarRegistro: a empresa de um
    // município que não é capital, gravada com o endereço na cidade dela
    [Fact]
    public async Task Consulta_de_CNPJ_preenche_o_cadastro_e_o_numero_errado_traz_a_resposta_do_servico()
    {
        string url = UrlLivre();
        // A fresh temp folder per run holds the JSON the lookup server answers from: one company.
        string dados = Path.Combine(Directory.CreateTempSubdirectory("consultas-").FullName, "dados.json");
        File.WriteAllText(dados, """
            {"empresas": [{"cnpj": "45.997.418/0001-53", "nome": "PRAIA DA COSTA ALIMENTOS LTDA", "fantasia": "PRAIA DA COSTA", "logradouro": "AVENIDA CHAMPAGNAT",
              "numero": "100", "complemento": "LOJA 2", "cep": "29101-010", "bairro": "PRAIA DA COSTA", "municipio": "VILA VELHA", "uf": "ES", "email": "", "telefone": "(27) 3229-1000"}]}
            """);
        using var consultas = new Consultas.Servidor.Servidor(url, dados);
        // Saved so that finally can restore them even if an assert fails.
        var (urlCnpj, cidadePadrao) = (Parametros.URL_RECEITA_CNPJ, Parametros.Configuracao.CidadePadrao);
        Parametros.URL_RECEITA_CNPJ = url + "v1/cnpj";
        using var mensagens = new StringWriter();
        using var ouvinte = new System.Diagnostics.TextWriterTraceListener(mensagens);
        // The listener captures the Trace messages the lookup writes for rejected numbers.
        System.Diagnostics.Trace.Listeners.Add(ouvinte);
        try
        {
            Connection.ImportarDados(); // a primeira execução (AutenticacaoLicencaWindow): os municípios de Downloads/cidades.json
            // o estabelecimento em Vitória/ES (ConfiguracoesWindow: a cidade padrão da UF)
            Parametros.Configuracao.CidadePadrao = CidadesDAO.Recuperar(CidadesDAO.RecuperarMinPorCodigoIBGE(3205309).CodigoCidade);
            var empresa = await PesquisaCNPJReceita.ConsultarCnpj("45.997.418/0001-53");
            // The UF is compared with the state of the default city.
            Assert.Equal(("PRAIA DA COSTA", "PRAIA DA COSTA ALIMENTOS LTDA", Parametros.Configuracao.CidadePadrao.Estado), (empresa.Fantasia, empresa.Nome, empresa.UF));
            // Both numbers return null; the two messages asserted below show one was reported as
            // invalid and one as rejected by the service.
            Assert.Null(await PesquisaCNPJReceita.ConsultarCnpj("45.997.418/0001-50"));
            Assert.Null(await PesquisaCNPJReceita.ConsultarCnpj("33.000.167/0001-01"));
            // Flushes the Trace output so it reaches the StringWriter before it is read.
            System.Diagnostics.Trace.Flush();
            Assert.Contains("CNPJ inválido", mensagens.ToString());
            Assert.Contains("CNPJ rejeitado pela Receita Federal", mensagens.ToString());

            // EntidadeWindow.PesquisarCNPJ: a cidade pelo nome e pela UF da empresa; GravarRegistro: a entidade, o endereço, o principal
            var entidade = new Entidade { NomeEntidade = empresa.Fantasia, RazaoSocial = empresa.Nome, CpfCnpj = "45997418000153", Telefone = Auxiliar.RemoverPontos(empresa.Telefone).Replace(" ", "").Trim() };
            entidade.Endereco = new Endereco
            {
                NomeEndereco = empresa.Logradouro, Bairro = empresa.Bairro, Numero = empresa.Numero, Complemento = empresa.Complemento, CEP = Auxiliar.RemoverPontos(empresa.Cep).Trim(), isPrincipal = true,
                Cidade = CidadesDAO.Listar().SingleOrDefault(i => Auxiliar.RemoverAcentos(i.NomeCidade.ToLower()) == Auxiliar.RemoverAcentos(empresa.Municipio).ToLower() && i.Estado == empresa.UF)
            };
            // Order matters: the entity is saved and its code read, then the address is saved with
            // that entity and its code read.
            Assert.True(EntidadesDAO.Gravar(entidade, true, false));
            entidade.CodigoEntidade = Connection.RecuperarAutoIncrement();
            entidade.Endereco.Entidade = entidade;
            Assert.True(EnderecosDAO.Gravar(entidade.Endereco));
            entidade.Endereco.CodigoEndereco = Connection.RecuperarAutoIncrement();
            // The entity is saved again now that its address has a code, and only then is the
            // principal address set.
            EntidadesDAO.Gravar(entidade, true, false);
            EntidadesDAO.DefinirEnderecoPrincipalEntidade(entidade);
            var endereco = Assert.Single(EnderecosDAO.ListarPorEntidade(entidade));
            // "29101-010" is stored as "29101010" after RemoverPontos.
            Assert.Equal(("AVENIDA CHAMPAGNAT", "29101010"), (endereco.NomeEndereco, endereco.CEP));
            var cidade = EnderecosDAO.Recuperar(endereco.CodigoEndereco).Cidade;
            // The address keeps the company's own city, not the default city set above.
            Assert.Equal(("Vila Velha", "ES", 3205200), (cidade.NomeCidade, cidade.Estado, cidade.CodigoIBGE));
        }
        finally
        {
            // Always removes the listener, so later tests' Trace output is not written to a
            // disposed writer.
            System.Diagnostics.Trace.Listeners.Remove(ouvinte);
            (Parametros.URL_RECEITA_CNPJ, Parametros.Configuracao.CidadePadrao) = (urlCnpj, cidadePadrao);
        }
    }

    /// <summary>
    /// Each round writes 14 rows, 7 days × 2 shifts, with only today's first shift filled, then
    /// checks whether the store counts as open now.
    /// </summary>
    [Fact]
    public void Horario_de_funcionamento_VellaVik_da_configuracao_abre_a_loja_so_no_horario()
    {
        // DayOfWeek runs from 0 (Sunday) to 6, the same range as the CodigoDiaSemana values
        // written below.
        int hoje = (int)DateTime.Now.DayOfWeek;
        // A window covering the whole day is expected open; a window starting and ending at 00:00
        // is expected closed.
        foreach (var (inicio, termino, aberta) in new[] { ("00:00", "23:59", true), ("00:00", "00:00", false) })
        {
            // ConfiguracoesWindow: os dois turnos de cada dia (hoje só o primeiro), gravados por ConfiguracoesDAO.Gravar
            foreach (var horario in Enumerable.Range(0, 7).SelectMany(d => new[] { 1, 2 }.Select(r => new HorarioFuncionamentoVellaVik
            {
                DiaSemana = new DiaSemana { CodigoDiaSemana = d }, RegistroItem = r,
                HoraInicio = d == hoje && r == 1 ? inicio : string.Empty, HoraTermino = d == hoje && r == 1 ? termino : string.Empty
            })))
                Assert.True(HorariosFuncionamentoVellaVikDAO.Gravar(horario));

            // na próxima abertura (ConfiguracoesDAO.Recuperar) a MainWindow envia os status ao VellaVik só com a loja aberta
            Parametros.Configuracao.HorariosFuncionamentoVellaVik = HorariosFuncionamentoVellaVikDAO.Listar();
            // Single proves the second round replaced today's first-shift row instead of adding
            // another one.
            Assert.Equal(inicio, Parametros.Configuracao.HorariosFuncionamentoVellaVik.Single(h => h.DiaSemana.CodigoDiaSemana == hoje && h.RegistroItem == 1).HoraInicio);
            Assert.Equal(aberta, HorariosFuncionamentoVellaVikDAO.VerificarHorarioFuncionamento());
        }
    }

    [Fact]
    public async Task Licenca_vencida_consulta_o_gerenciador_que_recusa_e_continua_vencida()
    {
        string url = UrlLivre();
        using var gerenciador = new Gerenciador.Servidor.Servidor(url);
        Parametros.URL_API_GERENCIADOR = url + "v1";
        Parametros.URL_PORTAL_PEDIDOS = url.TrimEnd('/');
        // Zero days left forces a call to the license server.
        Parametros.QuantidadeDiasLicenca = 0;
        Parametros.Configuracao.CpfCnpjCliente = "11222333000181";
        // Kept to prove the refusal leaves the expiry date unchanged.
        string expiracao = Parametros.Configuracao.DataExpiracaoLicenca;

        int dias = await new AuthenticationService(Cliente()).VerificarLicenca(false);

        // LoginWindow and LicencaEmergenciaWindow (online): refused, no expiry granted, no DialogResult, the login returns
        Assert.Equal(0, dias);
        Assert.Equal(0, Parametros.QuantidadeDiasLicenca);
        Assert.Equal(expiracao, Parametros.Configuracao.DataExpiracaoLicenca);
        // Exactly one ChecarLicenca request, carrying the CNPJ and a non-empty ListaTabelas.
        var pedido = JObject.Parse(Assert.Single(gerenciador.Recebidos["/v1/geral/ChecarLicenca"]));
        Assert.Equal("11222333000181", (string)pedido["CNPJ"]);
        Assert.NotEmpty(pedido["ListaTabelas"]);

        // a licence with days left does not ask the server again
        Parametros.QuantidadeDiasLicenca = 10;
        Assert.Equal(10, await new AuthenticationService(Cliente()).VerificarLicenca(false));
        // The count is still one, so the 10-day check made no request.
        Assert.Single(gerenciador.Recebidos["/v1/geral/ChecarLicenca"]);
        // Reset so later tests do not start with days left.
        Parametros.QuantidadeDiasLicenca = 0;
    }

    [Fact]
    public async Task Erro_tratado_chega_ao_gerenciador()
    {
        string url = UrlLivre();
        using var gerenciador = new Gerenciador.Servidor.Servidor(url);
        Parametros.URL_API_GERENCIADOR = url + "v1";

        // The outer exception wraps an inner one, and the context "FecharComanda" is passed with
        // it.
        await new ErrorHandler(Cliente()).HandleErrorAsync(new InvalidOperationException("falha ao fechar a comanda", new TimeoutException("banco lento")), "FecharComanda");

        var log = JObject.Parse(Assert.Single(gerenciador.Recebidos["/v1/Geral/EnviarLogErro"]));
        // The Log field is Base64 text decoded with Encoding.Default. The payload must hold both
        // messages and the context.
        string payload = System.Text.Encoding.Default.GetString(Convert.FromBase64String((string)log["Log"]));
        Assert.Contains("falha ao fechar a comanda", payload);
        Assert.Contains("banco lento", payload);
        Assert.Contains("FecharComanda", payload);
    }

    [Fact]
    public void Backup_restaura_o_registro_excluido_depois_dele()
    {
        var forma = new FormaPagamento { NomeFormaPagamento = "VALE BACKUP" };
        Assert.True(FormasPagamentoDAO.Gravar(forma));
        int codigo = Connection.RecuperarAutoIncrement();
        string pasta = Directory.CreateTempSubdirectory("advanced-backup").FullName;

        // The backup writes its .sql file into the new folder; Single below requires exactly one.
        Assert.True(Connection.RealizarBackup(pasta));
        // Deleted with plain SQL so that only the restore can bring the row back.
        DatabaseFixture.Scalar($"DELETE FROM FormasPagamento WHERE CodigoFormaPagamento = {codigo}");
        Assert.Equal(0L, Convert.ToInt64(DatabaseFixture.Scalar($"SELECT COUNT(*) FROM FormasPagamento WHERE CodigoFormaPagamento = {codigo}")));

        Assert.True(Connection.ImportarBackup(Assert.Single(Directory.GetFiles(pasta, "*.sql"))));
        Assert.Equal("VALE BACKUP", DatabaseFixture.Scalar($"SELECT NomeFormaPagamento FROM FormasPagamento WHERE CodigoFormaPagamento = {codigo}"));
        // Restoring also recreates the Mercadorias_Insert trigger in the current schema, exactly
        // once.
        Assert.Equal(1L, Convert.ToInt64(DatabaseFixture.Scalar($"SELECT COUNT(*) FROM information_schema.triggers WHERE TRIGGER_SCHEMA = DATABASE() AND TRIGGER_NAME = 'Mercadorias_Insert'")));
    }

    // PedidoFinalizacaoWindow: a comanda com o pedido de mesa do VellaVik (itens online) é finalizada
    [Fact]
    public void Comanda_com_pedido_de_mesa_VellaVik_tem_o_item_online_e_e_finalizada()
    {
        VendasTests.Cadastro.Garantir();
        // A free comanda number is used as the table number of the online order.
        int mesa = PedidosDAO.RecuperarCodigoComandaLivre();
        PedidosDAO.AceitarDeliveryVellaVik(new Pedido { Mesa = mesa, IsVellaVik = true, Entidade = new Entidade { NomeEntidade = "MESA VELLAVIK" } }, [VendasTests.Item(VendasTests.Cadastro.Pizza, 1, 40m)], false);
        var comanda = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, mesa);
        // The order lands on the comandas table, and its one open item is flagged Online.
        Assert.True(Assert.Single(VendasTests.Abertos(PedidosDAO.NomeTabelaComandas, mesa)).Online);

        VendasTests.FinalizarComanda(comanda, 0m, VendasTests.Pagamento(VendasTests.Cadastro.Dinheiro, "Dinheiro", 40m));
        // After finalizing, Recuperar returns CodigoPedido 0 for this number, meaning no open
        // comanda.
        Assert.Equal(0, PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, mesa).CodigoPedido);
        Assert.Empty(VendasTests.Abertos(PedidosDAO.NomeTabelaComandas, mesa));
    }
}
