using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Vendas;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using Xunit;

namespace Advanced.Tests;

[Collection("Banco")]
public class VendasTests
{
    /// <summary>Cadastros que as telas de venda supõem: categoria, mercadorias, complemento, observação, formas de pagamento, caixa aberto.</summary>
    internal static class Cadastro
    {
        static bool pronto;
        public static int Pizza, Refri, Borda, SemCebola, Dinheiro, Cartao, Historico;

        public static void Garantir()
        {
            if (pronto) return;
            DatabaseFixture.Scalar("INSERT INTO Categorias (NomeCategoria) VALUES ('PIZZAS')");
            int categoria = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoCategoria) FROM Categorias"));
            Pizza = Mercadoria("PIZZA CALABRESA", categoria, 40m);
            Refri = Mercadoria("REFRIGERANTE", categoria, 6m);
            DatabaseFixture.Scalar("INSERT INTO Complementos (NomeComplemento, ValorComplemento) VALUES ('BORDA CATUPIRY', 8)");
            Borda = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoComplemento) FROM Complementos"));
            DatabaseFixture.Scalar("INSERT INTO Observacoes (NomeObservacao) VALUES ('SEM CEBOLA')");
            SemCebola = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoObservacao) FROM Observacoes"));
            Dinheiro = FormaPagamento("Dinheiro", "01");
            Cartao = FormaPagamento("Cartão de Crédito", "03");
            Historico = AbrirCaixa(50m);
            Parametros.Usuario.CodigoUsuario = 1;
            Parametros.Usuario.CaixaHistoricoPadrao.CodigoCaixaHistorico = Historico;
            pronto = true;
        }

        static int Mercadoria(string nome, int categoria, decimal preco)
        {
            DatabaseFixture.Scalar($"INSERT INTO Mercadorias (NomeMercadoria, RegistroCategoria, Preco) VALUES ('{nome}', {categoria}, {preco.ToString(System.Globalization.CultureInfo.InvariantCulture)})");
            return Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoMercadoria) FROM Mercadorias"));
        }

        static int FormaPagamento(string nome, string tipoNF)
        {
            FormasPagamentoDAO.Gravar(new FormaPagamento { NomeFormaPagamento = nome, TipoFormaPagamentoNF = tipoNF });
            return FormasPagamentoDAO.Listar().Single(f => f.NomeFormaPagamento == nome).CodigoFormaPagamento;
        }

        internal static int AbrirCaixa(decimal saldoInicial)
        {
            CaixasDAO.GravarHistorico(new Caixa.Historico { Caixa = new CaixaMin { CodigoCaixa = 1 }, SaldoInicial = saldoInicial });
            return CaixasDAO.RecuperarHistoricoCaixaAberto(1).CodigoCaixaHistorico;
        }
    }

    public VendasTests() => Cadastro.Garantir();

    internal static Pedido.Item Item(int mercadoria, decimal quantidade, decimal preco) => new()
    {
        Mercadoria = new Mercadoria { CodigoMercadoria = mercadoria },
        Quantidade = quantidade,
        Preco = preco,
        Usuario = new UsuarioMin { CodigoUsuario = 1 },
    };

    /// <summary>Abre uma comanda com uma pizza (borda + sem cebola) e dois refrigerantes, como a tela de pedido.</summary>
    internal static Pedido AbrirComanda(string cliente)
    {
        var comanda = new Pedido { CodigoPedido = PedidosDAO.RecuperarCodigoComandaLivre(), NomeCliente = cliente, Usuario = new UsuarioMin { CodigoUsuario = 1 } };
        Assert.True(PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, comanda));

        var pizza = Item(Cadastro.Pizza, 1, 40m);
        pizza.RegistroPedido = comanda.CodigoPedido;
        pizza.Acrescimo = 8m;
        pizza.Complementos.Add(new Complemento { CodigoComplemento = Cadastro.Borda, Quantidade = 1, ValorComplemento = 8m, isCobrado = true });
        pizza.Observacoes.Add(new Observacao { CodigoObservacao = Cadastro.SemCebola });
        PedidosDAO.GravarComandaItem(pizza);

        var refri = Item(Cadastro.Refri, 2, 6m);
        refri.RegistroPedido = comanda.CodigoPedido;
        PedidosDAO.GravarComandaItem(refri);
        return comanda;
    }

    [Fact]
    public void Comanda_gravada_com_itens_complemento_e_observacao_e_um_item_excluido()
    {
        Pedido comanda = AbrirComanda("MESA 5");

        var itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
        Assert.Equal(2, itens.Count);
        var pizza = itens.Single(i => i.Mercadoria.CodigoMercadoria == Cadastro.Pizza);
        Assert.Equal("BORDA CATUPIRY", Assert.Single(pizza.Complementos).NomeComplemento);
        Assert.Equal("SEM CEBOLA", Assert.Single(pizza.Observacoes).NomeObservacao);
        Assert.Equal(48m, pizza.Subtotal);
        Assert.Contains(PedidosDAO.ListarComandas(), c => c.CodigoPedido == comanda.CodigoPedido && c.NomeCliente == "MESA 5");

        var refri = itens.Single(i => i.Mercadoria.CodigoMercadoria == Cadastro.Refri);
        Assert.True(PedidosDAO.ExcluirItem(PedidosDAO.NomeTabelaComandas, refri));

        itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
        Assert.True(itens.Single(i => i.CodigoItem == refri.CodigoItem).IsExcluido);
        Assert.False(itens.Single(i => i.CodigoItem == pizza.CodigoItem).IsExcluido);
    }

    internal static FormaPagamento Pagamento(int codigo, string nome, decimal valor) => new() { CodigoFormaPagamento = codigo, NomeFormaPagamento = nome, Valor = valor };

    /// <summary>Finaliza como a PedidoFinalizacaoWindow (comanda) e fecha a comanda como ela faz em seguida.</summary>
    internal static Tuple<int, string, int> FinalizarComanda(Pedido comanda, decimal troco, params FormaPagamento[] pagamentos)
    {
        var param = new FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaComandas,
            Texto = $"Comanda {comanda.CodigoPedido}",
            Pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
            Itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
            FormasPagamento = pagamentos.ToList(),
            ValorTroco = troco,
            TipoPedido = TipoPedido.Comandas
        };
        var retorno = PedidosDAO.FinalizarPedidoAsync(param, false, false).GetAwaiter().GetResult();
        PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido, 1);
        AbatimentosDAO.ExcluirPorPedido(comanda.CodigoPedido);
        return retorno;
    }

    internal static decimal Soma(string sql) => Convert.ToDecimal(DatabaseFixture.Scalar(sql));

    [Fact]
    public void Venda_finalizada_com_dois_pagamentos_e_abatimento_gera_saida_e_movimentos_de_caixa()
    {
        Pedido comanda = AbrirComanda("JOAO");
        Assert.True(AbatimentosDAO.Gravar(new Abatimento
        {
            RegistroFinalizacao = comanda.CodigoPedido, DataHoraAbatimento = DateTime.Now, NomeCliente = "JOAO", ValorAbatido = 20m, ValorTotalPedido = 60m,
            FormaPagamento = new() { CodigoFormaPagamento = Cadastro.Cartao }, Usuario = new() { CodigoUsuario = 1 }, TipoFinalizacao = TipoFinalizacao.Comanda
        }));
        Assert.Equal(20m, AbatimentosDAO.ListaAbatimentos(comanda.CodigoPedido, TipoFinalizacao.Comanda).Sum(a => a.ValorAbatido));

        var retorno = FinalizarComanda(comanda, 10m, Pagamento(Cadastro.Cartao, "Cartão de Crédito", 20m), Pagamento(Cadastro.Dinheiro, "Dinheiro", 50m));

        Assert.Equal(Tuple.Create(0, string.Empty, 0), retorno); // sem NFC-e
        int saida = Convert.ToInt32(DatabaseFixture.Scalar($"SELECT CodigoSaida FROM Saidas WHERE RegistroPedido = {comanda.CodigoPedido} AND TipoSaida = {(int)Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Comanda}"));
        Assert.Equal(60m, Soma($"SELECT SUM(Quantidade * Preco + Acrescimo) FROM SaidasItens WHERE RegistroSaida = {saida}"));
        var movimentos = CaixasDAO.ListarMovimentacoesPorCaixaHistorico(Cadastro.Historico).Where(m => m.Saida.CodigoSaida == saida).ToList();
        Assert.Equal(20m, movimentos.Single(m => m.FormaPagamento.CodigoFormaPagamento == Cadastro.Cartao).Valor);
        Assert.Equal(40m, movimentos.Single(m => m.FormaPagamento.CodigoFormaPagamento == Cadastro.Dinheiro).Valor); // 50 - troco 10
        Assert.All(movimentos, m => Assert.Equal((int)Caixa.Movimentacao.Tipo.Receita, m.TipoMovimentacao));

        Assert.Equal(0, PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).CodigoPedido);
        Assert.DoesNotContain(PedidosDAO.ListarCodigosComandasOcupadas(), c => c == comanda.CodigoPedido);
        Assert.Empty(AbatimentosDAO.ListaAbatimentos(comanda.CodigoPedido, TipoFinalizacao.Comanda));
    }
}
