using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Vendas;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using Xunit;
using static Advanced.Tests.VendasTests;

namespace Advanced.Tests;

/// <summary>Chamadas aos DAOs como as janelas de venda as fazem (Frente de Caixa, finalização, entregadores, senhas dos tickets).</summary>
[Collection("Banco")]
public class JanelasVendasTests
{
    public JanelasVendasTests() => Cadastro.Garantir();

    [Fact]
    public void Finalizacao_da_comanda_com_taxa_do_garcom_e_couvert_leva_os_dois_para_a_saida_e_o_caixa()
    {
        Pedido comanda = AbrirComanda("GARCOM E COUVERT");
        // PedidoFinalizacaoWindow: taxa do garçom 10% sobre 60; couvert de 2 pessoas x 10, gravado na comanda.
        Pedido pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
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
        Assert.Equal(0, PedidosDAO.RecuperarCodigoDeliveryZTR(online.RegistroPedidoZTR));

        Pedido local = PedidosDAO.AceitarDeliveryVellaVik(online, [Item(Cadastro.Pizza, 1, 40m)], false);

        Assert.True(local.CodigoPedido > 0);
        Assert.Equal(local.CodigoPedido, PedidosDAO.RecuperarCodigoDeliveryZTR(9001));
        Pedido gravado = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaDeliverys, local.CodigoPedido);
        Assert.True(gravado.IsVellaVik);
        Assert.Equal("CLIENTE VELLAVIK", gravado.Entidade.NomeEntidade);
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
        Assert.True(PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, delivery));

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
        Assert.DoesNotContain(SenhasTicketsDAO.Listar(), s => s.DataSenha == senha.DataSenha);
    }
}
