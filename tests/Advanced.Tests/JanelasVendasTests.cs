/*
 * Exercises the DAOs in the sequences the sales windows use: the front-of-till product list with
 * sizes, an item split between people, configured comandas, a sale landing in the open cash
 * session, waiter fee and cover charge, an accepted VellaVik delivery, a courier's wallet and
 * deliveries, and ticket passwords. Helpers imported from VendasTests build items, comandas and
 * payments and read back the sale (UltimaSaida) and sums (Soma). Most tests delete the comandas or
 * deliveries they open.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Vendas;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using Xunit;
using static Advanced.Tests.VendasTests;

namespace Advanced.Tests;

/// <summary>Chamadas aos DAOs como as janelas de venda as fazem (Frente de Caixa, finalização, entregadores, senhas dos tickets).</summary>
[Collection("Banco")]
public class JanelasVendasTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so the registry check runs before each test.
    /// </summary>
    public JanelasVendasTests() => Cadastro.Garantir();

    [Fact]
    public void Frente_de_caixa_carrega_as_mercadorias_da_tabela_de_preco_com_os_tamanhos()
    {
        // Cadastro: um suco sem tamanhos e uma pizza com P e G, com os preços na tabela 1.
        int Nova(string nome, params (string Tamanho, decimal Preco)[] precos)
        {
            // A six-character suffix from a new Guid keeps names unique between runs.
            var mercadoria = new Mercadoria { NomeMercadoria = $"{nome} {Guid.NewGuid().ToString("N")[..6]}" };
            Assert.True(MercadoriasDAO.Gravar(mercadoria));
            mercadoria.CodigoMercadoria = Connection.RecuperarAutoIncrement();
            foreach (var (tamanho, preco) in precos)
            {
                // An empty size writes no size row; only "P" and "G" are registered for the pizza.
                if (tamanho != "") MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, new Mercadoria.Tamanho { CodigoTamanho = tamanho });
                // Setting TamanhoPadrao before each save gives one price row per size: pizza P=30
                // and G=45, juice 9.
                mercadoria.TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = tamanho };
                mercadoria.Preco = preco;
                Assert.True(TabelasPrecoDAO.GravarMercadoria(new TabelaPreco { CodigoTabelaPreco = 1 }, mercadoria));
            }
            return mercadoria.CodigoMercadoria;
        }
        int suco = Nova("SUCO FC", ("", 9m)), pizza = Nova("PIZZA FC", ("P", 30m), ("G", 45m));
        // Keeps only these two goods and renders each as name, size and price, for example
        // "PIZZAG=45", sorted so the comparison does not depend on list order.
        string Precos(List<Mercadoria> lista) => string.Join(" ", lista.Where(m => m.CodigoMercadoria == suco || m.CodigoMercadoria == pizza)
            .Select(m => $"{(m.CodigoMercadoria == suco ? "SUCO" : "PIZZA")}{m.TamanhoPadrao.CodigoTamanho}={m.Preco:0}").Order());

        // FrenteCaixaWindow.CarregarInformacoesAsync (com os tamanhos) e a pesquisa do PDV (sem eles)
        Assert.Equal("PIZZAG=45 PIZZAP=30 SUCO=9", Precos(MercadoriasDAO.ListarPorTabelaPreco(1, true)));
        // Without sizes the sized pizza is absent and only the juice is listed.
        Assert.Equal("SUCO=9", Precos(MercadoriasDAO.ListarPorTabelaPreco(1, false)));
    }

    [Fact]
    public void Item_rateado_para_3_pessoas_cobra_a_parte_e_o_resto_fica_na_comanda()
    {
        var comanda = new Pedido { CodigoPedido = PedidosDAO.RecuperarCodigoComandaLivre(), NomeCliente = "RATEAR", Usuario = new UsuarioMin { CodigoUsuario = 1 } };
        Assert.True(PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, comanda));
        var pizza = Item(Cadastro.Pizza, 1, 63m);
        pizza.RegistroPedido = comanda.CodigoPedido;
        // Item total 63 + 8 = 71.
        pizza.Acrescimo = 8m;
        PedidosDAO.GravarComandaItem(pizza);

        // FrenteCaixaRatearItemWindow.Confirmar: 71,00 para 3 pessoas
        var item = Assert.Single(Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido));
        item.IsMarcado = true;
        item.QuantidadePessoas = 3;
        // 71 / 3 = 23.666…, set as 23.67, the share one person pays.
        item.SubTotalFinalizacao = 23.67m;
        // PedidoFinalizacaoWindow (parcial): CarregarInformacoesAsync e o total que cobra
        item.CalcularSubTotalParcial();
        Assert.Equal(23.67m, item.Subtotal);
        PedidosDAO.FinalizarPedidoAsync(new FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaComandas,
            Texto = $"Comanda {comanda.CodigoPedido}",
            Pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
            Itens = [item],
            FormasPagamento = [Pagamento(Cadastro.Dinheiro, "Dinheiro", item.Subtotal)],
            TipoPedido = TipoPedido.Comandas
        }, false, false).GetAwaiter().GetResult();

        int saida = UltimaSaida(comanda.CodigoPedido, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Comanda);
        // One third of the quantity is stored as 0.333, and the cash movement is the 23.67 share.
        Assert.Equal(0.333m, Soma($"SELECT Quantidade FROM SaidasItens WHERE RegistroSaida = {saida}"));
        Assert.Equal(23.67m, Soma($"SELECT Valor FROM CaixasMovimentacoes WHERE RegistroSaida = {saida}"));
        // The rest, 71 − 23.67 = 47.33, stays open on the comanda.
        Assert.Equal(47.33m, Assert.Single(Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido)).Subtotal);
        Assert.True(DescartarComanda(comanda.CodigoPedido));
    }

    [Fact]
    public void Frente_de_caixa_lista_as_comandas_cadastradas_nas_configuracoes()
    {
        // The configured list is saved so finally can write it back.
        var antes = ConfiguracoesDAO.ListarComandasCadastradas();
        int livre = PedidosDAO.RecuperarCodigoComandaLivre();
        try
        {
            // ConfiguracoesWindow grava as comandas cadastradas; a tela de pedido abre uma delas
            ConfiguracoesDAO.GravarComandasCadastradas([new Pedido { CodigoPedido = livre }, new Pedido { CodigoPedido = livre + 1 }]);
            Assert.True(PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, new Pedido { CodigoPedido = livre, Usuario = new UsuarioMin { CodigoUsuario = 1 } }));

            // FrenteCaixaWindow.CarregarInformacoesAsync e ExibirComandas
            var cadastradas = ConfiguracoesDAO.ListarComandasCadastradas();
            Assert.Equal([$"{livre}", $"{livre + 1}"], cadastradas.Select(c => c.Exibicao).Order());
            var ocupadas = PedidosDAO.ListarCodigosComandasOcupadas();
            // Only the opened comanda shows as occupied among the configured ones.
            Assert.Equal([livre], cadastradas.Where(c => ocupadas.Contains(c.CodigoPedido)).Select(c => c.CodigoPedido));
        }
        finally
        {
            ConfiguracoesDAO.GravarComandasCadastradas(antes);
            PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, livre, 1);
        }
    }

    [Fact]
    public void Venda_finalizada_depois_de_abrir_o_frente_de_caixa_fica_no_caixa_aberto()
    {
        Assert.True(CaixasDAO.Gravar(new Caixa { NomeCaixa = "CAIXA FRENTE" }));
        var usuario = Parametros.Usuario;
        // The logged user is replaced by one whose default drawer is the new one; finally restores
        // the original user.
        Parametros.Usuario = new Usuario { CodigoUsuario = 1, CaixaPadrao = new CaixaMin { CodigoCaixa = CaixasDAO.ListarMin().Single(c => c.NomeCaixa == "CAIXA FRENTE").CodigoCaixa } };
        try
        {
            // FrenteCaixaWindow.CarregarInformacoesAsync: sem caixa aberto, AbrirCaixa abre o ControleCaixaWindow (Loaded e AbrirCaixa)
            Assert.Equal(0, Parametros.Usuario.CaixaHistoricoPadrao.CodigoCaixaHistorico);
            // No session is open for the new drawer yet.
            Assert.Equal(0, CaixasDAO.RecuperarHistoricoCaixaAberto(Parametros.Usuario.CaixaPadrao.CodigoCaixa).CodigoCaixaHistorico);
            // Opens the session with a starting balance of 10 and reads its code straight after
            // saving.
            var historico = new Caixa.Historico { Caixa = new CaixaMin { CodigoCaixa = Parametros.Usuario.CaixaPadrao.CodigoCaixa }, SaldoInicial = 10m };
            CaixasDAO.GravarHistorico(historico, false);
            historico.CodigoCaixaHistorico = Connection.RecuperarAutoIncrement();
            Parametros.Usuario.CaixaHistoricoPadrao = historico;

            Pedido comanda = AbrirComanda("CAIXA ABERTO");
            FinalizarComanda(comanda, 0m, Pagamento(Cadastro.Dinheiro, "Dinheiro", 60m));

            int saida = UltimaSaida(comanda.CodigoPedido, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Comanda);
            // Exactly one movement of 60 in this session is linked to the sale.
            Assert.Equal(60m, Assert.Single(CaixasDAO.ListarMovimentacoesPorCaixaHistorico(historico.CodigoCaixaHistorico), m => m.Saida.CodigoSaida == saida).Valor);
            Assert.Equal(historico.CodigoCaixaHistorico, CaixasDAO.RecuperarHistoricoCaixaAberto(historico.Caixa.CodigoCaixa).CodigoCaixaHistorico);
            // Closes the session so it does not stay open for later tests.
            Assert.True(CaixasDAO.FecharCaixa(historico));
        }
        finally
        {
            Parametros.Usuario = usuario;
        }
    }

    [Fact]
    public void Finalizacao_da_comanda_com_taxa_do_garcom_e_couvert_leva_os_dois_para_a_saida_e_o_caixa()
    {
        Pedido comanda = AbrirComanda("GARCOM E COUVERT");
        // PedidoFinalizacaoWindow: taxa do garçom 10% sobre 60; couvert de 2 pessoas x 10, gravado na comanda.
        Pedido pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
        // 10% of 60 = 6; cover 2 people × 10 = 20; amount paid 60 + 6 + 20 = 86.
        pedido.TaxaGarcom = 10m;
        pedido.ValorTaxaGarcom = 6m;
        pedido.ValorCouvertArtistico = 20m;
        pedido.QuantidadePessoasMesa = 2;
        PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, pedido, true, false);
        Assert.Equal(20m, PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).ValorCouvertArtistico);

        PedidosDAO.FinalizarPedidoAsync(new FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaComandas,
            Texto = $"Comanda {comanda.CodigoPedido}",
            Pedido = pedido,
            Itens = Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).Where(x => !Advanced.Functions.Auxiliar.IsItemCouvert(x)).ToList(),
            FormasPagamento = [Pagamento(Cadastro.Dinheiro, "Dinheiro", 86m)],
            TipoPedido = TipoPedido.Comandas
        }, false, false).GetAwaiter().GetResult();

        int saida = UltimaSaida(comanda.CodigoPedido, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Comanda);
        Assert.Equal(6m, Soma($"SELECT ValorTaxaGarcom FROM Saidas WHERE CodigoSaida = {saida}"));
        Assert.Equal(20m, Soma($"SELECT CouvertArtistico FROM Saidas WHERE CodigoSaida = {saida}"));
        // The cash movements for the sale add up to the full 86.
        Assert.Equal(86m, Soma($"SELECT SUM(Valor) FROM CaixasMovimentacoes WHERE RegistroSaida = {saida}"));
        PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido, 1);
    }

    [Fact]
    public void Delivery_VellaVik_aceito_no_frente_de_caixa_vira_delivery_local_com_cliente_e_itens()
    {
        // FrenteCaixaWindow.EnviarStatusPedidoVellaVikAsync: o pedido que veio da plataforma, ainda sem registro local.
        var online = new Pedido
        {
            CodigoPedido = 9001,
            RegistroPedidoZTR = 9001,
            IsVellaVik = true,
            StatusOnline = StatusPedido.Confirmado,
            Usuario = new UsuarioMin { CodigoUsuario = 1 },
            Entidade = new Entidade { RegistroClienteZTR = 777, NomeEntidade = "CLIENTE VELLAVIK", Celular = "27988887777" },
            FormaPagamento = new() { CodigoFormaPagamento = Cadastro.Cartao },
            TaxaEntrega = 5m
        };
        // No local delivery has ZTR 9001 before the acceptance.
        Assert.Equal(0, PedidosDAO.RecuperarCodigoDeliveryZTR(online.RegistroPedidoZTR));

        Pedido local = PedidosDAO.AceitarDeliveryVellaVik(online, [Item(Cadastro.Pizza, 1, 40m)], false);

        Assert.True(local.CodigoPedido > 0);
        // The new local delivery is now found by its ZTR number.
        Assert.Equal(local.CodigoPedido, PedidosDAO.RecuperarCodigoDeliveryZTR(9001));
        Pedido gravado = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaDeliverys, local.CodigoPedido);
        Assert.True(gravado.IsVellaVik);
        Assert.Equal("CLIENTE VELLAVIK", gravado.Entidade.NomeEntidade);
        // The customer is stored with the platform's client number 777.
        Assert.Equal(777, EntidadesDAO.Recuperar(gravado.Entidade.CodigoEntidade).RegistroClienteZTR);
        Assert.Equal(40m, Assert.Single(PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, local.CodigoPedido)).Subtotal);
        PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, local.CodigoPedido, 1);
    }

    [Fact]
    public void Entregador_com_valor_inicial_e_suas_entregas_abertas()
    {
        // GerenciarEntregadoresDetalhesWindow: define o valor inicial com o entregador e lista as entregas dele.
        DatabaseFixture.Scalar($"INSERT INTO Entidades (NomeEntidade, TipoEntidade) VALUES ('ENTREGADOR ZE', {(int)Entidade.Tipo.Entregador})");
        var entregador = EntidadesDAO.Recuperar(Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoEntidade) FROM Entidades")));
        entregador.ValorCarteiraEntregador = 30m;
        Assert.True(EntidadesDAO.GravarValorCarteiraEntregador(entregador));
        Assert.Equal(30m, EntidadesDAO.Recuperar(entregador.CodigoEntidade).ValorCarteiraEntregador);

        DatabaseFixture.Scalar("INSERT INTO Entidades (NomeEntidade) VALUES ('CLIENTE DA ENTREGA')");
        var cliente = new Entidade { CodigoEntidade = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoEntidade) FROM Entidades")) };
        var delivery = new Pedido { Usuario = new UsuarioMin { CodigoUsuario = 1 }, Entidade = cliente, Entregador = new EntidadeMin { CodigoEntidade = entregador.CodigoEntidade } };
        // Gravar fills delivery.CodigoPedido, which the listing below is compared with.
        Assert.True(PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, delivery));

        // Filtering by the courier's code returns only this delivery.
        Assert.Equal(delivery.CodigoPedido, Assert.Single(PedidosDAO.ListarDeliverys(entregador.CodigoEntidade)).CodigoPedido);
        PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido, 1);
        Assert.Empty(PedidosDAO.ListarDeliverys(entregador.CodigoEntidade));
    }

    [Fact]
    public void Senha_dos_tickets_programada_e_excluida()
    {
        // SenhasTicketsWindow: programar a senha de uma data, listar e excluir pela coluna X.
        var senha = new SenhaTickets { DataSenha = new DateTime(2031, 1, 15), Senha = "PIZZA15" };
        Assert.True(SenhasTicketsDAO.Gravar(senha));
        Assert.Equal("PIZZA15", SenhasTicketsDAO.Listar().Single(s => s.DataSenha == senha.DataSenha).Senha);
        Assert.Equal("PIZZA15", SenhasTicketsDAO.Recuperar(senha.DataSenha).Senha);

        Assert.True(SenhasTicketsDAO.Excluir(senha));
        // After deletion that date no longer appears in the list.
        Assert.DoesNotContain(SenhasTicketsDAO.Listar(), s => s.DataSenha == senha.DataSenha);
    }
}
