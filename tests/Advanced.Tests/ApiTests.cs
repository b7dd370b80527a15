/*
 * Tests the API's service routes over HTTP against the shared test database. Data is recorded
 * through the project's DAOs or with raw SQL via DatabaseFixture, and the routes' JSON lists are
 * then checked; for routes that write, the database is checked afterwards. All tests share one
 * ApiServidor fixture, and the Banco collection makes xUnit run them one at a time, so state such
 * as a changed password carries over between tests. VellaVik routes are checked against the
 * in-process VellaVik.Servidor, which the test fills by POSTing to it directly.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Xunit;
using static Advanced.Tests.ApiServidor;

namespace Advanced.Tests;

/// <summary>Each controller of AlveTra.API over HTTP (POST Alimentare/Service/...), on data recorded through the project's DAOs.</summary>
[Collection("Banco")]
public class ApiTests : IClassFixture<ApiServidor>
{
    readonly ApiServidor Api;

    public ApiTests(ApiServidor api)
    {
        // xUnit builds a new instance for each test, so VendasTests.Cadastro.Garantir is called
        // before every test while the fixture stays shared.
        Api = api;
        VendasTests.Cadastro.Garantir();
    }

    static JsonArray Lista(JsonNode resposta, string envelope = null)
    {
        // envelope names the wrapper property that some routes put around erro and lista, such as
        // InserirNovaComandaResult. A non-empty erro fails the test with the service's own message
        // before lista is read.
        var retorno = envelope is null ? resposta : resposta[envelope]!;
        Assert.True((string)retorno["erro"] == "", (string)retorno["erro"]);
        return retorno["lista"]!.AsArray();
    }

    /// <summary>
    /// Body of the list routes. completa 1 asks for the whole list, and 0 asks only for what was
    /// recorded for synchronisation since the last clearing, as the incremental test shows.
    /// </summary>
    static object Sinc(int usuario = 1, int completa = 1, string serial = Serial) => new { serial, registroUsuario = usuario, isSincronizacaoCompleta = completa };

    static int Int(string sql) => Convert.ToInt32(DatabaseFixture.Scalar(sql));

    [Fact]
    public async Task Swagger_lista_as_81_rotas()
    {
        var swagger = JsonNode.Parse(await (await Api.Get("swagger/v1/swagger.json")).Content.ReadAsStringAsync())!;
        // Only paths under /Alimentare/Service/ are counted, so adding or removing a service route
        // changes the 81.
        Assert.Equal(81, swagger["paths"]!.AsObject().Count(p => p.Key.StartsWith("/Alimentare/Service/")));
    }

    [Fact]
    public async Task Serial_errado_e_recusado()
    {
        // ListarCaixas refuses Serial and ListarCategorias refuses SerialCaixa, so each route
        // accepts only its own serial. Routes with an envelope carry the error inside it.
        Assert.Equal("Autenticação inválida!", (string)(await Api.Post("ListarCaixas", Sinc(serial: Serial)))["erro"]);
        Assert.Equal("Autenticação inválida!", (string)(await Api.Post("ListarCategorias", Sinc(serial: SerialCaixa)))["erro"]);
        Assert.Equal("Autenticação inválida!", (string)(await Api.Post("ImprimirTickets", new { serial = "x", itens = "[]", formasPagamento = "[]" }))["erro"]);
        Assert.Equal("Autenticação inválida!", (string)(await Api.Post("InserirNovaComanda", new { serial = "x", registroUsuario = 1 }))["InserirNovaComandaResult"]!["erro"]);
    }

    // Caixa, FormaPagamento, Operadora, TabelaPreco
    [Fact]
    public async Task Caixa_padrao_abertura_e_listas_financeiras()
    {
        // The first call makes caixa 1 user 1's default, and RecuperarCaixaPadraoUsuario then
        // reads it back as "Caixa".
        Assert.Equal(1, (int)Lista(await Api.Post("AlterarRegistroCaixaPadraoUsuario", new { serial = SerialCaixa, registroUsuario = 1, registroCaixa = 1 }))[0]);
        Assert.Equal("Caixa", (string)Lista(await Api.Post("RecuperarCaixaPadraoUsuario", new { serial = SerialCaixa, registroUsuario = 1 }))[0]);

        // AbrirCaixa answers the new CaixasHistorico code. The database must show that this row
        // holds the opening balance and has become user 1's default history.
        int historico = (int)Lista(await Api.Post("AbrirCaixa", new { serial = SerialCaixa, registroUsuario = 1, registroCaixa = 1, saldoInicial = 25.5m }))[0];
        Assert.Equal(25.5m, Convert.ToDecimal(DatabaseFixture.Scalar($"SELECT SaldoInicial FROM CaixasHistorico WHERE CodigoCaixaHistorico = {historico}")));
        Assert.Equal(historico, Int("SELECT RegistroCaixaHistoricoPadrao FROM Usuarios WHERE CodigoUsuario = 1"));
        Assert.True((int)Lista(await Api.Post("VerificarAberturaCaixa", new { serial = SerialCaixa, registroUsuario = 1 }))[0] > 0);

        Assert.Contains(Lista(await Api.Post("ListarCaixas", Sinc(serial: SerialCaixa))), c => (int)c["CodigoCaixa"] == 1);
        Assert.Contains(Lista(await Api.Post("ListarFormasPagamento", Sinc(serial: SerialCaixa))), f => (string)f["NomeFormaPagamento"] == "Dinheiro");
        Assert.Contains(Lista(await Api.Post("ListarTabelasPreco", Sinc(serial: SerialCaixa))), t => (int)t["CodigoTabelaPreco"] == 1);
        // An operator recorded through the DAO must be listed by the API straight away.
        Assert.True(OperadorasDAO.Gravar(new Advanced.Domain.Entities.Financeiro.Operadora { NomeOperadora = "API GETNET", TaxaOperadora = 1.5m }));
        Assert.Contains(Lista(await Api.Post("ListarOperadoras", Sinc(serial: SerialCaixa))), o => (string)o["NomeOperadora"] == "API GETNET");
    }

    // FormaPagamento: a lista incremental traz os pares forma/operadora que o desktop ligou
    [Fact]
    public async Task Formas_da_operadora_na_sincronizacao_incremental()
    {
        Assert.True(OperadorasDAO.Gravar(new Operadora { NomeOperadora = "API CIELO" }));
        int operadora = Int("SELECT CodigoOperadora FROM Operadoras WHERE NomeOperadora = 'API CIELO'");
        // The test expects a link just made by GravarFormasPagamentoOperadoras to appear even in
        // the incremental list (completa 0).
        Assert.True(FormasPagamentoDAO.GravarFormasPagamentoOperadoras([new FormaPagamento { CodigoFormaPagamento = VendasTests.Cadastro.Cartao }], operadora));

        Assert.Contains(Lista(await Api.Post("ListarFormasPagamentoOperadora", Sinc(completa: 0, serial: SerialCaixa))),
            f => (int)f["RegistroOperadora"] == operadora && (int)f["RegistroFormaPagamento"] == VendasTests.Cadastro.Cartao);
    }

    // Caixa: caixas abertos ao mesmo tempo recebem cada um o seu registro
    [Fact]
    public async Task Caixas_abertos_juntos_tem_cada_um_o_seu_historico()
    {
        // Four openings run at once. Answer i must name a history row holding 100 + i, so the
        // first gets 101 and the fourth 104. Two openings sharing or swapping a code would fail
        // the loop.
        var aberturas = await Task.WhenAll(Enumerable.Range(1, 4).Select(i => Api.Post("AbrirCaixa", new { serial = SerialCaixa, registroUsuario = 1, registroCaixa = 1, saldoInicial = 100m + i })));
        for (int i = 0; i < aberturas.Length; i++)
            Assert.Equal(101m + i, Convert.ToDecimal(DatabaseFixture.Scalar($"SELECT SaldoInicial FROM CaixasHistorico WHERE CodigoCaixaHistorico = {(int)Lista(aberturas[i])[0]}")));
    }

    // Categoria, Acesso (limpeza do registro de sincronização): a lista incremental traz só o que o desktop registrou depois
    [Fact]
    public async Task Sincronizacao_incremental_traz_somente_os_registros_alterados()
    {
        // Clearing first leaves no synchronisation records for user 1, so the incremental list
        // afterwards can hold only the category recorded below.
        Lista(await Api.Post("LimparRegistrosSincronizacao", new { serial = Serial, registroUsuario = 1 }));
        Assert.Equal(0, Int("SELECT COUNT(*) FROM RegistrosSincronizacao WHERE RegistroUsuario = 1"));

        CategoriasDAO.Gravar(new Categoria { NomeCategoria = "API LANCHES" });
        int codigo = Int("SELECT CodigoCategoria FROM Categorias WHERE NomeCategoria = 'API LANCHES'");

        var incremental = Lista(await Api.Post("ListarCategorias", Sinc(completa: 0)));
        // The incremental list has exactly that one row, while the full list has more than one.
        Assert.Equal(codigo, (int)Assert.Single(incremental)["CodigoCategoria"]);
        Assert.True(Lista(await Api.Post("ListarCategorias", Sinc())).Count > 1);

        // The named table's records for the user are cleared, leaving a count of 0 for Categorias.
        Lista(await Api.Post("LimparTabelaRegistroSincronizacao", new { serial = Serial, registroUsuario = 1, nomeTabela = "Categorias" }));
        Assert.Equal(0, Int("SELECT COUNT(*) FROM RegistrosSincronizacao WHERE RegistroUsuario = 1 AND NomeTabela = 'Categorias'"));
    }

    // Mercadoria, Complemento, Observacao
    [Fact]
    public async Task Mercadorias_complementos_e_observacoes_cadastrados()
    {
        var mercadoria = new Mercadoria { NomeMercadoria = "API X-BURGUER", Categoria = new Categoria { CodigoCategoria = 1 } };
        // Category 1 and an empty RegistroTamanho are used. GravarEstoque gives the mercadoria a
        // stock row, which ObterEstoqueMercadoria finds with tamanho "".
        Assert.True(MercadoriasDAO.Gravar(mercadoria));
        int codigo = Int("SELECT CodigoMercadoria FROM Mercadorias WHERE NomeMercadoria = 'API X-BURGUER'");
        MercadoriasDAO.GravarEstoque(new MercadoriaEstoque { RegistroMercadoria = codigo, RegistroTamanho = "" });

        Assert.Contains(Lista(await Api.Post("ListarMercadorias", Sinc())), m => (int)m["CodigoMercadoria"] == codigo && (string)m["NomeMercadoria"] == "API X-BURGUER");
        Assert.Equal(codigo, (int)Lista(await Api.Post("ObterEstoqueMercadoria", new { serial = Serial, registroMercadoria = codigo, tamanho = "" }))[0]["RegistroMercadoria"]);

        // BORDA CATUPIRY and SEM CEBOLA are not recorded here; they must already be in the
        // database.
        Assert.Contains(Lista(await Api.Post("ListarComplementos", Sinc())), c => (string)c["NomeComplemento"] == "BORDA CATUPIRY");
        Assert.Contains(Lista(await Api.Post("ListarObservacoes", Sinc())), o => (string)o["NomeObservacao"] == "SEM CEBOLA");
    }

    // Mercadoria: cada tamanho com o seu estoque, a imagem como o desktop a grava (base64), a excluída fora da categoria
    [Fact]
    public async Task Mercadoria_tamanhos_imagem_e_excluida()
    {
        // The image is stored as base64 text, and ObterImagemMercadoria must hand back that same
        // text.
        string imagem = Convert.ToBase64String("imagem da pizza"u8.ToArray());
        var mercadoria = new Mercadoria { NomeMercadoria = "API PIZZA GRANDE", Categoria = new Categoria { CodigoCategoria = 1 }, ImagemMercadoria = imagem };
        Assert.True(MercadoriasDAO.Gravar(mercadoria));
        // The new code is read with RecuperarAutoIncrement straight after Gravar, before the size
        // rows are recorded.
        mercadoria.CodigoMercadoria = Connection.RecuperarAutoIncrement();
        foreach (var (tamanho, estoque) in new[] { ("P", 3), ("M", 5), ("G", 7) })
        {
            Assert.True(MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, new Mercadoria.Tamanho { CodigoTamanho = tamanho }));
            // Stock is set in SQL for each size (P 3, M 5, G 7) so the listing below can be
            // checked row by row.
            DatabaseFixture.Scalar($"UPDATE MercadoriasEstoque SET Estoque = {estoque} WHERE RegistroMercadoria = {mercadoria.CodigoMercadoria} AND RegistroTamanho = '{tamanho}'");
        }

        var tamanhos = Lista(await Api.Post("ListarMercadoriasTamanhos", Sinc())).Where(t => (int)t["RegistroMercadoria"] == mercadoria.CodigoMercadoria);
        // Estoque comes back as a decimal and is cast to int. Sorting the "size stock" strings
        // makes the check independent of the API's row order, giving G 7, M 5, P 3.
        Assert.Equal(["G 7", "M 5", "P 3"], tamanhos.Select(t => $"{t["CodigoTamanho"]} {(int)(decimal)t["Estoque"]}").Order());
        Assert.Equal(imagem, (string)Lista(await Api.Post("ObterImagemMercadoria", new { serial = Serial, registroMercadoria = mercadoria.CodigoMercadoria }))[0]);

        // A price in table 1 is recorded before the category listing is checked. After Excluir,
        // the same listing must leave the mercadoria out.
        TabelasPrecoDAO.GravarMercadoria(new Advanced.Domain.Entities.Financeiro.TabelaPreco { CodigoTabelaPreco = 1 }, new Mercadoria { CodigoMercadoria = mercadoria.CodigoMercadoria, Preco = 50m });
        var categoria = new { serial = Serial, registroCategoria = 1 };
        Assert.Contains(Lista(await Api.Post("ListarMercadoriasPorCategoria", categoria)), m => (int)m["CodigoMercadoria"] == mercadoria.CodigoMercadoria);
        Assert.True(MercadoriasDAO.Excluir(mercadoria));
        Assert.DoesNotContain(Lista(await Api.Post("ListarMercadoriasPorCategoria", categoria)), m => (int)m["CodigoMercadoria"] == mercadoria.CodigoMercadoria);
    }

    // Observacao: a excluída no desktop não é listada
    [Fact]
    public async Task Observacao_excluida_nao_e_listada()
    {
        var observacao = new Observacao { NomeObservacao = "API SEM SAL" };
        Assert.True(ObservacoesDAO.Gravar(observacao));
        // The code comes from RecuperarAutoIncrement right after Gravar and is used for both list
        // checks.
        observacao.CodigoObservacao = Connection.RecuperarAutoIncrement();
        Assert.Contains(Lista(await Api.Post("ListarObservacoes", Sinc())), o => (int)o["CodigoObservacao"] == observacao.CodigoObservacao);
        Assert.True(ObservacoesDAO.Excluir(observacao));
        Assert.DoesNotContain(Lista(await Api.Post("ListarObservacoes", Sinc())), o => (int)o["CodigoObservacao"] == observacao.CodigoObservacao);
    }

    // Cliente, Endereco, Usuario, Bairro (permissão Mobile/Deliverys)
    [Fact]
    public async Task Clientes_enderecos_e_permissao_de_bairros()
    {
        string cliente = JsonSerializer.Serialize(new { NomeEntidade = "API MARIA", Celular = "11999990000" });
        // The cliente travels as a JSON string inside the JSON body, and the first element of the
        // answer is the new CodigoEntidade.
        int entidade = (int)Lista(await Api.Post("GravarCliente", new { serial = Serial, cliente }))[0];
        Assert.Contains(Lista(await Api.Post("ListarClientes", Sinc())), c => (int)c["CodigoEntidade"] == entidade && (string)c["NomeEntidade"] == "API MARIA");

        string endereco = JsonSerializer.Serialize(new { NomeEndereco = "RUA DAS PALMEIRAS", Bairro = "CENTRO", Numero = "12", Complemento = "", RegistroEntidade = entidade, RegistroCidade = 0 });
        int codigoEndereco = (int)Lista(await Api.Post("GravarEndereco", new { serial = Serial, endereco }))[0];
        Assert.Equal("RUA DAS PALMEIRAS", (string)Assert.Single(Lista(await Api.Post("ListarEnderecos", new { serial = Serial, registroEntidade = entidade })))["NomeEndereco"]);
        // Deleting the only address must leave the entity's address list empty again.
        Lista(await Api.Post("ExcluirEndereco", new { serial = Serial, registroEndereco = codigoEndereco }));
        Assert.Empty(Lista(await Api.Post("ListarEnderecos", new { serial = Serial, registroEntidade = entidade })));

        Assert.Contains(Lista(await Api.Post("ListarUsuarios", Sinc())), u => (string)u["NomeUsuario"] == "ADMIN");

        BairrosDAO.Gravar(new Bairro("API JARDIM", 4m, true, new Cidade()));
        // With a Mobile/Deliverys permission row that has isVisualizar 0, ListarBairros must
        // return nothing even though a bairro was just recorded. Setting it to 1 makes that bairro
        // appear.
        DatabaseFixture.Scalar("INSERT INTO PermissoesMenu (RegistroUsuario, NomeModulo, NomeMenu, isVisualizar) VALUES (1, 'Mobile', 'Deliverys', 0)");
        Assert.Empty(Lista(await Api.Post("ListarBairros", Sinc())));
        DatabaseFixture.Scalar("UPDATE PermissoesMenu SET isVisualizar = 1 WHERE RegistroUsuario = 1 AND NomeModulo = 'Mobile' AND NomeMenu = 'Deliverys'");
        Assert.Contains(Lista(await Api.Post("ListarBairros", Sinc())), b => (string)b["NomeBairro"] == "API JARDIM");
    }

    // Cliente: o mesmo CPF é a mesma entidade, com o CPF gravado; a edição (CodigoEntidade) altera a entidade
    [Fact]
    public async Task Cliente_com_CPF_e_um_so_e_a_edicao_altera_o_mesmo()
    {
        // A random 11-digit CPF keeps repeated runs apart in the shared database.
        string cpf = Random.Shared.NextInt64(10_000_000_000, 99_999_999_999).ToString();
        async Task<int> Gravar(object cliente) => (int)Lista(await Api.Post("GravarCliente", new { serial = Serial, cliente = JsonSerializer.Serialize(cliente) }))[0];

        int entidade = await Gravar(new { NomeEntidade = "API JOSE", Celular = "11977770000", CpfCnpj = cpf });
        // Posting the same CPF again must answer the same entity code, and the CPF must be stored
        // on it.
        Assert.Equal(entidade, await Gravar(new { NomeEntidade = "API JOSE", Celular = "11977770000", CpfCnpj = cpf }));
        Assert.Equal(cpf, (string)DatabaseFixture.Scalar($"SELECT CpfCnpj FROM Entidades WHERE CodigoEntidade = {entidade}"));

        int outra = await Gravar(new { NomeEntidade = "API ANA", Celular = "11966660000" });
        // A body with CodigoEntidade edits that entity. The code comes back unchanged, the first
        // entity named like API ANA is that same code, and it now holds the new name.
        Assert.Equal(outra, await Gravar(new { CodigoEntidade = outra, NomeEntidade = "API ANA LIMA", Celular = "11966660000" }));
        Assert.Equal(outra, Int("SELECT CodigoEntidade FROM Entidades WHERE NomeEntidade LIKE 'API ANA%'"));
        Assert.Equal("API ANA LIMA", (string)DatabaseFixture.Scalar($"SELECT NomeEntidade FROM Entidades WHERE CodigoEntidade = {outra}"));
    }

    // Comanda (+ ObterValoresPedido), Impressao
    [Fact]
    public async Task Itens_inseridos_na_comanda_aparecem_e_somam_no_pedido()
    {
        // InserirNovaComanda wraps erro and lista in InserirNovaComandaResult; the first element
        // of the list is the new comanda code.
        int comanda = (int)Lista(await Api.Post("InserirNovaComanda", new { serial = Serial, registroUsuario = 1 }), "InserirNovaComandaResult")[0];
        string cabecalho = JsonSerializer.Serialize(new { CodigoComanda = comanda, RegistroUsuario = 1, NomeCliente = "MESA 4" });
        // The header and the items are JSON strings inside the body. The single item is 3
        // refrigerantes at 6.00.
        string itens = JsonSerializer.Serialize(new[] { new { RegistroComanda = comanda, RegistroMercadoria = VendasTests.Cadastro.Refri, RegistroTamanho = "", Quantidade = 3m, Preco = 6m, RegistroUsuario = 1, NomeCliente = "MESA 4", Observacao = "" } });
        Assert.Single(Lista(await Api.Post("InserirItensComanda", new { serial = Serial, comanda = cabecalho, itens }), "InserirItensComandaResult"));

        // The item is picked by NomeCliente, and Assert.Single fails when none or several match.
        var item = Assert.Single(Lista(await Api.Post("ListarComandasItens", new { serial = Serial, registroComanda = comanda }), "ListarComandasItensResult"), i => (string)i["NomeCliente"] == "MESA 4");
        Assert.Equal("REFRIGERANTE", (string)item["NomeMercadoria"]);
        Assert.Contains(Lista(await Api.Post("ListarComandasAbertas2", new { serial = Serial }), "ListarComandasAbertasResult"), c => (int)c["CodigoComanda"] == comanda);
        // ValorItens is 3 × 6.00 = 18.00.
        Assert.Equal(18m, (decimal)Lista(await Api.Post("ObterValoresPedido", new { serial = Serial, registroComanda = comanda }))[0]["ValorItens"]);

        // a conferência sai na impressora (stand-in) e a comanda seguinte é criada e impressa logo depois
        Api.Configurar("CodigoImpressoraConferencia", ImpressoraStandIn.NovaImpressora("Conferencia"));
        // Both printer settings are written into the settings file that the server rereads, and
        // are set back to 0 below.
        Api.Configurar("CodigoImpressoraComandas", ImpressoraStandIn.NovaImpressora("Caixa"));
        Task<JsonNode> conferencia = null, nova = null;
        // The call runs inside Pagina, and its task is kept so that its answer is awaited only
        // afterwards. The returned text is checked for the comanda number, the item and the
        // totals.
        string pagina = ImpressoraStandIn.Pagina("Conferencia", () => conferencia = Api.Post("ImprimirConferencia2", new { serial = Serial, tipo = "COMANDA", registroPedido = comanda, registroUsuario = 1 }));
        Assert.Equal("", (string)(await conferencia)["erro"]);
        Assert.Contains($"COMANDA {comanda}", pagina);
        Assert.Contains("REFRIGERANTE", pagina);
        // The patterns accept a comma or a dot and two or three decimals, so 18,00 and 18.000 both
        // match.
        Assert.Matches(@"3 X R\$ 6[,.]000? R\$ 18[,.]000?", pagina); // quantidade x preço e a linha; "N" na cultura do servidor
        Assert.Matches(@"TOTAL A PAGAR R\$ 18[,.]000?", pagina);
        // With a comandas printer set, creating a new comanda must print its number.
        pagina = ImpressoraStandIn.Pagina("Caixa", () => nova = Api.Post("InserirNovaComanda", new { serial = Serial, registroUsuario = 1 }));
        Assert.Contains($"COMANDA {(int)Lista(await nova, "InserirNovaComandaResult")[0]}", pagina);
        Api.Configurar("CodigoImpressoraConferencia", 0);
        Api.Configurar("CodigoImpressoraComandas", 0);

        // The CodigoItem from the listing identifies the item; success comes back as a message
        // inside ExcluirItemComandaResult.
        var excluido = await Api.Post("ExcluirItemComanda", new { serial = Serial, registroComanda = comanda, codigoItem = (int)item["CodigoItem"], registroUsuario = 1 });
        Assert.Equal("Excluído com sucesso!", (string)Lista(excluido, "ExcluirItemComandaResult")[0]);
    }

    // Comanda: um item já excluído não é excluído de novo (a hora e o usuário da exclusão ficam)
    [Fact]
    public async Task Item_excluido_nao_e_excluido_de_novo()
    {
        int comanda = (int)Lista(await Api.Post("InserirNovaComanda", new { serial = Serial, registroUsuario = 1 }), "InserirNovaComandaResult")[0];
        string cabecalho = JsonSerializer.Serialize(new { CodigoComanda = comanda, RegistroUsuario = 1, NomeCliente = "MESA 7" });
        string itens = JsonSerializer.Serialize(new[] { new { RegistroComanda = comanda, RegistroMercadoria = VendasTests.Cadastro.Refri, RegistroTamanho = "", Quantidade = 1m, Preco = 6m, RegistroUsuario = 1, NomeCliente = "MESA 7", Observacao = "" } });
        // InserirItensComanda answers the inserted items; the CodigoItem of the first one is
        // deleted next.
        int item = (int)Lista(await Api.Post("InserirItensComanda", new { serial = Serial, comanda = cabecalho, itens }), "InserirItensComandaResult")[0]["CodigoItem"];
        Lista(await Api.Post("ExcluirItemComanda", new { serial = Serial, registroComanda = comanda, codigoItem = item, registroUsuario = 1 }), "ExcluirItemComandaResult");
        // Deletion time and user are read as one string so the second attempt can be compared
        // against them exactly.
        string exclusao = $"SELECT CONCAT(DataHoraExclusao, '|', RegistroUsuarioExclusao) FROM ComandasItens WHERE RegistroComanda = {comanda} AND CodigoItem = {item}";
        string excluido = (string)DatabaseFixture.Scalar(exclusao);

        // A second deletion, now by user 2, must fail and leave the first deletion's time and user
        // in place.
        var denovo = await Api.Post("ExcluirItemComanda", new { serial = Serial, registroComanda = comanda, codigoItem = item, registroUsuario = 2 });
        Assert.Equal("Erro ao excluir item", (string)denovo["ExcluirItemComandaResult"]!["erro"]);
        Assert.Equal(excluido, (string)DatabaseFixture.Scalar(exclusao));
    }

    // Comanda: itens iguais salvo nos complementos são gravados; o reenvio do mesmo pedido não grava de novo
    [Fact]
    public async Task Itens_com_complementos_diferentes_gravados_e_reenvio_nao_duplica()
    {
        DatabaseFixture.Scalar("INSERT INTO Complementos (NomeComplemento, ValorComplemento) VALUES ('API BORDA CHEDDAR', 9)");
        // A new complement is inserted and its code read with MAX. The three pizzas differ only in
        // their complements: Borda, the new one, or both.
        int cheddar = Int("SELECT MAX(CodigoComplemento) FROM Complementos");
        int comanda = (int)Lista(await Api.Post("InserirNovaComanda", new { serial = Serial, registroUsuario = 1 }), "InserirNovaComandaResult")[0];
        string cabecalho = JsonSerializer.Serialize(new { CodigoComanda = comanda, RegistroUsuario = 1, NomeCliente = "MESA 9" });
        // Every pizza carries the same fixed DataHoraItem, which the counts below select on. Each
        // complement is quantity 1 at 8.00.
        object Pizza(params int[] complementos) => new { RegistroComanda = comanda, RegistroMercadoria = VendasTests.Cadastro.Pizza, RegistroTamanho = "", Quantidade = 1m, Preco = 40m, RegistroUsuario = 1, NomeCliente = "MESA 9", Observacao = "", DataHoraItem = "2026-03-01 20:00:00",
            ListaComplementos = complementos.Select(c => new { CodigoComplemento = c, Quantidade = 1, ValorComplemento = 8m }) };
        string itens = JsonSerializer.Serialize(new[] { Pizza(VendasTests.Cadastro.Borda), Pizza(cheddar), Pizza(cheddar, VendasTests.Cadastro.Borda) });

        Lista(await Api.Post("InserirItensComanda", new { serial = Serial, comanda = cabecalho, itens }), "InserirItensComandaResult");
        // All three items are kept even though mercadoria, price and time match, because their
        // complements differ.
        Assert.Equal(3, Int($"SELECT COUNT(*) FROM ComandasItens WHERE RegistroComanda = {comanda} AND DataHoraItem = '2026-03-01 20:00:00'"));
        // Sending the same body again adds nothing, so the count stays 3.
        Lista(await Api.Post("InserirItensComanda", new { serial = Serial, comanda = cabecalho, itens }), "InserirItensComandaResult");
        Assert.Equal(3, Int($"SELECT COUNT(*) FROM ComandasItens WHERE RegistroComanda = {comanda} AND DataHoraItem = '2026-03-01 20:00:00'"));
    }

    // Delivery: o complemento é listado pelo valor gravado com o item, não pelo preço atual do cadastro
    [Fact]
    public async Task Complemento_do_delivery_com_o_valor_gravado()
    {
        // Delivery with RegistroEntidade 0 and no fee. Its one pizza carries Borda charged at
        // 8.00.
        string delivery = JsonSerializer.Serialize(new { RegistroUsuario = 1, RegistroEntidade = 0, NomeEndereco = "RUA C", Bairro = "CENTRO", Numero = "7", Complemento = "", HoraEntrega = "", TaxaEntregaDelivery = 0m });
        string itens = JsonSerializer.Serialize(new[] { new { RegistroMercadoria = VendasTests.Cadastro.Pizza, RegistroTamanho = "", Quantidade = 1m, Preco = 40m, RegistroUsuario = 1, Observacao = "",
            ListaComplementos = new[] { new { CodigoComplemento = VendasTests.Cadastro.Borda, Quantidade = 1, isCobrado = 1, ValorComplemento = 8m } } } });
        Lista(await Api.Post("InserirItensDelivery", new { serial = Serial, delivery, itens }), "InserirItensDeliveryResult");
        int codigo = Int("SELECT MAX(CodigoDelivery) FROM Deliverys");
        // The newest delivery is taken as this test's own. The cadastro price of Borda is then
        // raised to 10 and put back to 8 in the finally block for later tests.
        DatabaseFixture.Scalar($"UPDATE Complementos SET ValorComplemento = 10 WHERE CodigoComplemento = {VendasTests.Cadastro.Borda}");
        try
        {
            // Both listings must still show 8.00, the value stored with the item, and not the 10
            // now in Complementos.
            Assert.Equal(8m, (decimal)Assert.Single(Lista(await Api.Post("ListarDeliverysItensComplementos", new { serial = Serial, registroDelivery = codigo }), "ListarDeliverysItensComplementosResult"))["ValorComplemento"]);
            var item = Assert.Single(Lista(await Api.Post("ListarDeliverysItens", new { serial = Serial, registroDelivery = codigo }), "ListarDeliverysItensResult"));
            Assert.Equal(8m, (decimal)Assert.Single(item["ListaComplementos"]!.AsArray())["ValorComplemento"]);
        }
        finally { DatabaseFixture.Scalar($"UPDATE Complementos SET ValorComplemento = 8 WHERE CodigoComplemento = {VendasTests.Cadastro.Borda}"); }
    }

    // Delivery
    [Fact]
    public async Task Delivery_gravado_aparece_com_os_itens()
    {
        // A delivery fee of 4.00 and one pizza at 40.00 give the Subtotal of 44.00 that is checked
        // below.
        string delivery = JsonSerializer.Serialize(new { RegistroUsuario = 1, RegistroEntidade = 0, NomeEndereco = "RUA B", Bairro = "CENTRO", Numero = "5", Complemento = "", HoraEntrega = "", TaxaEntregaDelivery = 4m });
        string itens = JsonSerializer.Serialize(new[] { new { RegistroMercadoria = VendasTests.Cadastro.Pizza, RegistroTamanho = "", Quantidade = 1m, Preco = 40m, RegistroUsuario = 1, Observacao = "" } });
        Lista(await Api.Post("InserirItensDelivery", new { serial = Serial, delivery, itens }), "InserirItensDeliveryResult");
        int codigo = Int("SELECT MAX(CodigoDelivery) FROM Deliverys");

        var gravado = Lista(await Api.Post("ListarDeliverys", new { serial = Serial }), "ListarDeliverysResult").Single(d => (int)d["CodigoDelivery"] == codigo);
        Assert.Equal(44m, (decimal)gravado["Subtotal"]);
        Assert.Equal(VendasTests.Cadastro.Pizza, (int)Assert.Single(Lista(await Api.Post("ListarDeliverysItens", new { serial = Serial, registroDelivery = codigo }), "ListarDeliverysItensResult"))["RegistroMercadoria"]);

        // GravarDelivery records a delivery from the same header with registroEndereco 0 and
        // answers its code, which must then be listed.
        int novo = (int)Lista(await Api.Post("GravarDelivery", new { serial = Serial, delivery, registroEndereco = 0 }), "GravarDeliveryResult")[0];
        Assert.Contains(Lista(await Api.Post("ListarDeliverys", new { serial = Serial }), "ListarDeliverysResult"), d => (int)d["CodigoDelivery"] == novo);
    }

    // Ticket: a venda de balcão é finalizada (Saídas) pelo próprio PedidosDAO; 20,00 em dinheiro com 8,00 de troco
    [Fact]
    public async Task ImprimirTickets_finaliza_a_venda_e_o_caixa_recebe_sem_o_troco()
    {
        // The Saidas count is taken before the sale so that exactly one added row can be checked.
        int saidas = Int("SELECT COUNT(*) FROM Saidas");
        // Two refrigerantes at 6.00 make 12.00, paid with 20.00 in cash.
        string itens = JsonSerializer.Serialize(new[] { new { Mercadoria = new { CodigoMercadoria = VendasTests.Cadastro.Refri, NomeMercadoria = "REFRIGERANTE" }, Quantidade = 2m, Preco = 6m, Usuario = new { CodigoUsuario = 1 } } });
        string formasPagamento = JsonSerializer.Serialize(new[] { new { CodigoFormaPagamento = VendasTests.Cadastro.Dinheiro, NomeFormaPagamento = "Dinheiro", Valor = 20m } });

        // This route takes SerialCaixa and reports erro at the top level, without an envelope.
        var resposta = await Api.Post("ImprimirTickets", new { serial = SerialCaixa, itens, formasPagamento, valorTroco = 8m, registroCaixaHistoricoPadrao = VendasTests.Cadastro.Historico });
        Assert.Equal("", (string)resposta["erro"]);
        Assert.Equal(saidas + 1, Int("SELECT COUNT(*) FROM Saidas"));
        int saida = VendasTests.UltimaSaida(0, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Outros);
        // The cash movement for the new Saida must be 12.00: the 20.00 received minus the 8.00
        // change.
        Assert.Equal(12m, Assert.Single(CaixasDAO.ListarMovimentacoesPorCaixaHistorico(VendasTests.Cadastro.Historico), m => m.Saida.CodigoSaida == saida).Valor);
    }

    // Acesso, Configuracao
    [Fact]
    public async Task Senha_alterada_autentica_e_configuracoes()
    {
        Assert.Equal(1, (int)Lista(await Api.Post("TestarConexao", new { serial = Serial }))[0]);
        // The new password must authenticate ADMIN while another one is refused. Nothing here sets
        // it back, so it stays changed for the tests that follow.
        Lista(await Api.Post("AlterarSenha", new { serial = Serial, registroUsuario = 1, senhaUsuario = "garcom123" }));
        Assert.Equal("ADMIN", (string)Lista(await Api.Post("AutenticarCliente", new { serial = Serial, nomeUsuario = "ADMIN", senhaUsuario = "garcom123" }))[0]["NomeUsuario"]);
        Assert.Equal("Usuário ou senha inválidos!", (string)(await Api.Post("AutenticarCliente", new { serial = Serial, nomeUsuario = "ADMIN", senhaUsuario = "outra" }))["erro"]);
        // The version sent must be stored in Usuarios.VersaoMobile.
        Lista(await Api.Post("AtualizarDataHoraUltimoAcesso2", new { serial = Serial, registroUsuario = 1, versaoMobile = "3.1" }));
        Assert.Equal("3.1", (string)DatabaseFixture.Scalar("SELECT VersaoMobile FROM Usuarios WHERE CodigoUsuario = 1"));

        // ListarConfiguracoes must give table 1 as the default price table, and
        // ListarHorarioFuncionamento must answer 7 rows.
        Assert.Equal(1, (int)Lista(await Api.Post("ListarConfiguracoes", new { serial = Serial }))[0]["RegistroTabelaPrecoPadrao"]);
        Assert.Equal(7, Lista(await Api.Post("ListarHorarioFuncionamento", new { serial = Serial })).Count);
        Assert.True(PromocoesDAO.Gravar(new Promocao { Descricao = "API 3 POR 20", Quantidade = 3, Preco = 20 }));
        // The promotion code comes from RecuperarAutoIncrement right after Gravar.
        // ListarPromocoes2 answers inside ListarPromocoesResult.
        int promocao = Connection.RecuperarAutoIncrement();
        Assert.Contains(Lista(await Api.Post("ListarPromocoes2", Sinc()), "ListarPromocoesResult"), p => (int)p["CodigoPromocao"] == promocao && (decimal)p["Preco"] == 20m);
    }

    // Acesso: a senha nova vazia é recusada e a vazia não autentica
    [Fact]
    public async Task Senha_vazia_e_recusada()
    {
        // Both refusals come back as a top-level erro with a message, not as an HTTP failure.
        Assert.Equal("Senha não informada.", (string)(await Api.Post("AlterarSenha", new { serial = Serial, registroUsuario = 1, senhaUsuario = "" }))["erro"]);
        Assert.Equal("Usuário ou senha inválidos!", (string)(await Api.Post("AutenticarCliente", new { serial = Serial, nomeUsuario = "ADMIN", senhaUsuario = "" }))["erro"]);
    }

    // VellaVik: pedidos, itens e "vim comer" vêm da plataforma (stand-in, que os recebe como dos clientes), filtrados pela empresa;
    // status, respostas e logs vão a ela; contagens do que ela guarda
    [Fact]
    public async Task VellaVik_lista_pedidos_da_plataforma_e_envia_status()
    {
        Lista(await Api.Post("ListarConfiguracoes", new { serial = Serial })); // o servidor relê a configuração: o código da empresa
        // The company code the API uses is read from Configuracoes. A pedido posted under it and
        // another posted under the next code let the company filter be checked.
        int empresa = Int("SELECT CodigoEmpresaAlimentare FROM Configuracoes WHERE CodigoConfiguracao = 1");
        using var http = new HttpClient { BaseAddress = new Uri(Api.UrlVellaVik + "/api/VellaVik/v1/") };
        // Receber posts straight to VellaVik.Servidor. A Codigo field sent as 0 there gets the
        // next free code, which comes back as plain text, and the query (?empresa=, ?pedido=) is
        // kept with the row for the ListarPor routes to filter on.
        async Task<int> Receber(string rota, string json) => int.Parse(await (await http.PostAsync(rota, new StringContent(json))).Content.ReadAsStringAsync());
        int pedido = await Receber($"Pedido/Cadastrar?empresa={empresa}", """{"CodigoPedido":0,"Status":0}""");
        int outro = await Receber($"Pedido/Cadastrar?empresa={empresa + 1}", """{"CodigoPedido":0,"Status":0}""");
        // The item is stored under ?pedido=, which ties it to the first pedido only.
        await Receber($"PedidoItem/Cadastrar?pedido={pedido}", """{"CodigoItem":0,"Quantidade":2,"Preco":40}""");
        int vimComer = await Receber($"VimComer/Cadastrar?empresa={empresa}", """{"Codigo":0,"NomeCliente":"MESA API","Mesa":3,"Aceito":0}""");

        // Only the pedido posted under this company's code is listed. The one under empresa + 1 is
        // left out, and its item list is empty.
        var pedidos = Lista(await Api.Post("ListarPedidosVellaVik", new { serial = Serial }));
        Assert.Contains(pedidos, p => (int)p["CodigoPedido"] == pedido);
        Assert.DoesNotContain(pedidos, p => (int)p["CodigoPedido"] == outro);
        Assert.Equal(2m, (decimal)Assert.Single(Lista(await Api.Post("ListarItensPedidoVellaVik", new { serial = Serial, registroPedidoZTR = pedido })))["Quantidade"]);
        Assert.Empty(Lista(await Api.Post("ListarItensPedidoVellaVik", new { serial = Serial, registroPedidoZTR = outro })));

        // EnviarStatus writes status 3 into the stored row and answers the pedido code. The
        // waiting count must then drop by one, so 5 becomes 4.
        int aguardando = (int)Lista(await Api.Post("ListarQuantidadePedidosAguardandoVellaVik", new { serial = Serial }))[0];
        Assert.Equal(pedido.ToString(), (string)Lista(await Api.Post("EnviarStatusPedidoVellaVik", new { serial = Serial, registroPedidoZTR = pedido, status = 3, motivo = "" }))[0]);
        Assert.Equal(aguardando - 1, (int)Lista(await Api.Post("ListarQuantidadePedidosAguardandoVellaVik", new { serial = Serial }))[0]);
        // VellaVik.Servidor answers 404 for an unknown pedido, and the API must then report a
        // non-empty erro.
        Assert.NotEqual("", (string)(await Api.Post("EnviarStatusPedidoVellaVik", new { serial = Serial, registroPedidoZTR = 999999, status = 3, motivo = "" }))["erro"]);

        Assert.Contains(Lista(await Api.Post("ListarVimComer", new { serial = Serial })), v => (int)v["Codigo"] == vimComer && (string)v["NomeCliente"] == "MESA API");
        int semResposta = (int)Lista(await Api.Post("ObterQuantidadeVimComer", new { serial = Serial }))[0];
        // Answering the vim comer must lower the count still to answer by one.
        Lista(await Api.Post("ResponderVimComer", new { serial = Serial, codigo = vimComer, aceito = 1 }));
        Assert.Equal(semResposta - 1, (int)Lista(await Api.Post("ObterQuantidadeVimComer", new { serial = Serial }))[0]);

        // The log must reach Log/Gravar. Recebidos keeps every raw body by path, so the text can
        // be found there.
        Lista(await Api.Post("GravarLogIntranet", new { serial = Serial, log = "LOG API VELLAVIK" }));
        Assert.Contains(Api.VellaVik.Recebidos["/api/VellaVik/v1/Log/Gravar"], corpo => corpo.Contains("LOG API VELLAVIK"));
        // The count the API reports for a pedido must equal the number of Deliverys rows that
        // refer to it.
        Assert.Equal(Int($"SELECT COUNT(*) FROM Deliverys WHERE RegistroPedidoZTR = {pedido}"), (int)Lista(await Api.Post("ObterQuantidadePedidosPorRegistroPedidoZTR", new { serial = Serial, registroPedidoZTR = pedido }))[0]);
    }
}
