/*
 * Exercises the sales flows against the shared database. Comandas are built with items,
 * complements and observations, items are deleted and transferred, and deliveries carry an address
 * and a fee. Finalization runs through PedidosDAO.FinalizarPedidoAsync into Saidas, SaidasItens
 * and caixa movements. Cadastro seeds a category, goods, payment forms and an open caixa once per
 * process, and the constructor calls it before each test. AbrirComanda, FinalizarComanda, Abertos
 * and DescartarComanda are internal static helpers that build the same calls the screens make.
 * Comanda numbers are reused, so tests find their output through the newest Saidas row and ignore
 * items marked as deleted.
 */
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

/// <summary>
/// Same collection as SchemaTests: xUnit does not run these tests in parallel with it, and they
/// share its database fixture.
/// </summary>
[Collection("Banco")]
public class VendasTests
{
    /// <summary>Cadastros que as telas de venda supõem: categoria, mercadorias, complemento, observação, formas de pagamento, caixa aberto.</summary>
    internal static class Cadastro
    {
        /// <summary>
        /// Static, so seeding happens once per process even though xUnit creates a new VendasTests
        /// instance for each test.
        /// </summary>
        static bool pronto;
        /// <summary>
        /// Codes of the seeded rows. Each is read back with MAX(...) right after its insert.
        /// Historico is the open caixa history that finalizations book their movements into.
        /// </summary>
        public static int Pizza, Refri, Borda, SemCebola, Dinheiro, Cartao, Historico;

        public static void Garantir()
        {
            if (pronto) return;
            DatabaseFixture.Scalar("INSERT INTO Categorias (NomeCategoria) VALUES ('PIZZAS')");
            int categoria = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoCategoria) FROM Categorias"));
            // PIZZA at 40 and REFRIGERANTE at 6 are the prices behind the totals the tests assert:
            // 48 for a pizza with border and 60 for a full comanda.
            Pizza = Mercadoria("PIZZA CALABRESA", categoria, 40m);
            Refri = Mercadoria("REFRIGERANTE", categoria, 6m);
            DatabaseFixture.Scalar("INSERT INTO Complementos (NomeComplemento, ValorComplemento) VALUES ('BORDA CATUPIRY', 8)");
            Borda = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoComplemento) FROM Complementos"));
            DatabaseFixture.Scalar("INSERT INTO Observacoes (NomeObservacao) VALUES ('SEM CEBOLA')");
            SemCebola = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoObservacao) FROM Observacoes"));
            Dinheiro = FormaPagamento("Dinheiro", "01");
            Cartao = FormaPagamento("Cartão de Crédito", "03");
            // Opens caixa 1 with an initial balance of 50. The global user and its default caixa
            // history are then set, so later finalizations record under user 1 and this history.
            Historico = AbrirCaixa(50m);
            Parametros.Usuario.CodigoUsuario = 1;
            Parametros.Usuario.CaixaHistoricoPadrao.CodigoCaixaHistorico = Historico;
            pronto = true;
        }

        static int Mercadoria(string nome, int categoria, decimal preco)
        {
            // Uses invariant culture so the decimal is written with a dot separator in the SQL
            // literal whatever the machine culture is.
            DatabaseFixture.Scalar($"INSERT INTO Mercadorias (NomeMercadoria, RegistroCategoria, Preco) VALUES ('{nome}', {categoria}, {preco.ToString(System.Globalization.CultureInfo.InvariantCulture)})");
            return Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoMercadoria) FROM Mercadorias"));
        }

        static int FormaPagamento(string nome, string tipoNF)
        {
            FormasPagamentoDAO.Gravar(new FormaPagamento { NomeFormaPagamento = nome, TipoFormaPagamentoNF = tipoNF });
            // The new code is read back by name with Single, so a second row with the same name
            // would throw; the pronto flag avoids that within one process.
            return FormasPagamentoDAO.Listar().Single(f => f.NomeFormaPagamento == nome).CodigoFormaPagamento;
        }

        internal static int AbrirCaixa(decimal saldoInicial)
        {
            // Writes a history for caixa 1 with the given initial balance, then asks for the open
            // history of caixa 1 to get its generated code.
            CaixasDAO.GravarHistorico(new Caixa.Historico { Caixa = new CaixaMin { CodigoCaixa = 1 }, SaldoInicial = saldoInicial });
            return CaixasDAO.RecuperarHistoricoCaixaAberto(1).CodigoCaixaHistorico;
        }
    }

    public VendasTests() => Cadastro.Garantir();

    /// <summary>
    /// Builds an item from the mercadoria code, quantity and unit price, always for user 1, the
    /// master user the schema seeds.
    /// </summary>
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
        // Takes a comanda number that is not in use. The comanda row is written before its items,
        // which point to it through RegistroPedido.
        var comanda = new Pedido { CodigoPedido = PedidosDAO.RecuperarCodigoComandaLivre(), NomeCliente = cliente, Usuario = new UsuarioMin { CodigoUsuario = 1 } };
        Assert.True(PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, comanda));

        var pizza = Item(Cadastro.Pizza, 1, 40m);
        pizza.RegistroPedido = comanda.CodigoPedido;
        // The acréscimo equals the charged border complement, so the pizza subtotal is 40 + 8 = 48
        // and the comanda totals 48 + 2 × 6 = 60.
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

        // Reloads from the database, so complement and observation names come from their own
        // tables rather than from the objects written.
        var itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
        Assert.Equal(2, itens.Count);
        var pizza = itens.Single(i => i.Mercadoria.CodigoMercadoria == Cadastro.Pizza);
        Assert.Equal("BORDA CATUPIRY", Assert.Single(pizza.Complementos).NomeComplemento);
        Assert.Equal("SEM CEBOLA", Assert.Single(pizza.Observacoes).NomeObservacao);
        // 1 × 40 plus the acréscimo of 8 gives 48.
        Assert.Equal(48m, pizza.Subtotal);
        Assert.Contains(PedidosDAO.ListarComandas(), c => c.CodigoPedido == comanda.CodigoPedido && c.NomeCliente == "MESA 5");

        var refri = itens.Single(i => i.Mercadoria.CodigoMercadoria == Cadastro.Refri);
        // ExcluirItem only marks the item: it still comes back from ListarItensPorPedido, with
        // IsExcluido set.
        Assert.True(PedidosDAO.ExcluirItem(PedidosDAO.NomeTabelaComandas, refri));

        itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
        Assert.True(itens.Single(i => i.CodigoItem == refri.CodigoItem).IsExcluido);
        Assert.False(itens.Single(i => i.CodigoItem == pizza.CodigoItem).IsExcluido);
    }

    [Fact]
    public void Itens_enviados_de_novo_sem_complementos_nao_sao_gravados_outra_vez()
    {
        // A comanda with no client name, written only through GravarItensComanda.
        var comanda = new Pedido { CodigoPedido = PedidosDAO.RecuperarCodigoComandaLivre(), Usuario = new UsuarioMin { CodigoUsuario = 1 } };
        var refri = Item(Cadastro.Refri, 2, 6m);
        // A fixed time, so the same item object goes through both calls unchanged.
        refri.DataHoraItem = DateTime.Today.AddHours(12);

        // The same item is sent twice, first with the third argument true and then false. Only one
        // open item may result.
        PedidosDAO.GravarItensComanda(comanda, [refri], true, 1);
        PedidosDAO.GravarItensComanda(comanda, [refri], false, 1);

        Assert.Single(Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido));
        // Cleans up so the reused number does not carry this item into a later test.
        Assert.True(DescartarComanda(comanda.CodigoPedido));
    }

    /// <summary>Itens não excluídos (o número de uma comanda fechada volta a ser usado e os itens excluídos dela continuam na tabela).</summary>
    internal static List<Pedido.Item> Abertos(string tabela, int codigo) => PedidosDAO.ListarItensPorPedido(tabela, codigo).Where(i => !i.IsExcluido).ToList();

    /// <summary>Apaga os itens e a comanda (sem isso os itens ficariam para a próxima comanda com o mesmo número).</summary>
    internal static bool DescartarComanda(int codigo)
    {
        // Each open item is deleted, with the extra true argument, before the comanda row itself.
        // This keeps items from staying under a number that RecuperarCodigoComandaLivre hands out
        // again.
        foreach (var item in Abertos(PedidosDAO.NomeTabelaComandas, codigo))
            PedidosDAO.ExcluirItem(PedidosDAO.NomeTabelaComandas, item, true);
        return PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, codigo, 1);
    }

    /// <summary>
    /// Payment line with the amount taken for one payment form in a finalization.
    /// </summary>
    internal static FormaPagamento Pagamento(int codigo, string nome, decimal valor) => new() { CodigoFormaPagamento = codigo, NomeFormaPagamento = nome, Valor = valor };

    /// <summary>Finaliza como a PedidoFinalizacaoWindow (comanda) e fecha a comanda como ela faz em seguida (os abatimentos a finalização apaga).</summary>
    internal static Tuple<int, string, int> FinalizarComanda(Pedido comanda, decimal troco, params FormaPagamento[] pagamentos)
    {
        // Same parameters the finalization screen builds: the pedido reloaded from the database
        // and only the items not marked as deleted.
        var param = new FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaComandas,
            Texto = $"Comanda {comanda.CodigoPedido}",
            Pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
            Itens = Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
            FormasPagamento = pagamentos.ToList(),
            ValorTroco = troco,
            TipoPedido = TipoPedido.Comandas
        };
        // Blocks on the async finalization with both flags false. The tests below expect (0, "",
        // 0) when no NFC-e is issued.
        var retorno = PedidosDAO.FinalizarPedidoAsync(param, false, false).GetAwaiter().GetResult();
        // Deleting the comanda right after finalization frees its number, as the screen does next.
        PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido, 1);
        return retorno;
    }

    /// <summary>A saída que a finalização acabou de gravar (números de comanda se repetem; a saída é nova).</summary>
    internal static int UltimaSaida(int pedido, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida tipo)
    {
        // Newest Saidas row. The assertion checks that it belongs to this pedido and type, since
        // older sales may carry the same comanda number.
        int saida = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoSaida) FROM Saidas"));
        Assert.Equal(pedido, Convert.ToInt32(DatabaseFixture.Scalar($"SELECT RegistroPedido FROM Saidas WHERE CodigoSaida = {saida} AND TipoSaida = {(int)tipo}")));
        return saida;
    }

    /// <summary>
    /// Reads one aggregate value as decimal for direct comparison with money amounts.
    /// </summary>
    internal static decimal Soma(string sql) => Convert.ToDecimal(DatabaseFixture.Scalar(sql));

    [Fact]
    public void Venda_finalizada_com_dois_pagamentos_e_abatimento_gera_saida_e_movimentos_de_caixa()
    {
        Pedido comanda = AbrirComanda("JOAO");
        // A partial payment of 20 by card on a 60 total, recorded before finalization.
        Assert.True(AbatimentosDAO.Gravar(new Abatimento
        {
            RegistroFinalizacao = comanda.CodigoPedido, DataHoraAbatimento = DateTime.Now, NomeCliente = "JOAO", ValorAbatido = 20m, ValorTotalPedido = 60m,
            FormaPagamento = new() { CodigoFormaPagamento = Cadastro.Cartao }, Usuario = new() { CodigoUsuario = 1 }, TipoFinalizacao = TipoFinalizacao.Comanda
        }));
        Assert.Equal(20m, AbatimentosDAO.ListaAbatimentos(comanda.CodigoPedido, TipoFinalizacao.Comanda).Sum(a => a.ValorAbatido));

        // Card 20 plus cash 50 minus change 10 equals the 60 total; the card amount matches the
        // abatimento already recorded.
        var retorno = FinalizarComanda(comanda, 10m, Pagamento(Cadastro.Cartao, "Cartão de Crédito", 20m), Pagamento(Cadastro.Dinheiro, "Dinheiro", 50m));

        Assert.Equal(Tuple.Create(0, string.Empty, 0), retorno); // sem NFC-e
        int saida = UltimaSaida(comanda.CodigoPedido, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Comanda);
        // Pizza 1 × 40 + 8 plus refri 2 × 6 + 0 gives 60; the acréscimo is carried into
        // SaidasItens.
        Assert.Equal(60m, Soma($"SELECT SUM(Quantidade * Preco + Acrescimo) FROM SaidasItens WHERE RegistroSaida = {saida}"));
        // Filtered by the new Saidas code, because the shared caixa history holds movements from
        // other tests.
        var movimentos = CaixasDAO.ListarMovimentacoesPorCaixaHistorico(Cadastro.Historico).Where(m => m.Saida.CodigoSaida == saida).ToList();
        Assert.Equal(20m, movimentos.Single(m => m.FormaPagamento.CodigoFormaPagamento == Cadastro.Cartao).Valor);
        Assert.Equal(40m, movimentos.Single(m => m.FormaPagamento.CodigoFormaPagamento == Cadastro.Dinheiro).Valor); // 50 - troco 10
        Assert.All(movimentos, m => Assert.Equal((int)Caixa.Movimentacao.Tipo.Receita, m.TipoMovimentacao));

        // Once the row is gone, Recuperar returns a pedido whose code is 0.
        Assert.Equal(0, PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).CodigoPedido);
        Assert.DoesNotContain(PedidosDAO.ListarCodigosComandasOcupadas(), c => c == comanda.CodigoPedido);
        // Finalizing the comanda removes its abatimentos, so a later comanda with this number
        // starts with none.
        Assert.Empty(AbatimentosDAO.ListaAbatimentos(comanda.CodigoPedido, TipoFinalizacao.Comanda));
    }

    [Fact]
    public void Item_transferido_vai_com_o_complemento_para_a_outra_comanda()
    {
        Pedido origem = AbrirComanda("MESA 7");
        int destino = PedidosDAO.RecuperarCodigoComandaLivre();
        // The destination comanda is created empty, so after the transfer it must hold only the
        // pizza.
        PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, new Pedido { CodigoPedido = destino, Usuario = new UsuarioMin { CodigoUsuario = 1 } });
        var pizza = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, origem.CodigoPedido).Single(i => i.Mercadoria.CodigoMercadoria == Cadastro.Pizza);

        Assert.True(PedidosDAO.TransferirItem(origem.CodigoPedido, pizza, destino));

        Assert.DoesNotContain(PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, origem.CodigoPedido), i => i.Mercadoria.CodigoMercadoria == Cadastro.Pizza);
        var transferido = Assert.Single(Abertos(PedidosDAO.NomeTabelaComandas, destino));
        // The transferred item records its source comanda and a transfer time.
        Assert.Equal(origem.CodigoPedido, transferido.ComandaTransferencia.CodigoPedido);
        Assert.NotEqual(DateTime.MinValue, transferido.DataHoraTransferencia);
        // The complement moves with the item and keeps its code.
        Assert.Equal(Cadastro.Borda, Assert.Single(transferido.Complementos).CodigoComplemento);
    }

    [Fact]
    public void Delivery_gravado_com_endereco_e_taxa_e_finalizado_leva_a_taxa_para_a_saida()
    {
        DatabaseFixture.Scalar("INSERT INTO Entidades (NomeEntidade, Celular) VALUES ('MARIA SOUZA', '27999990000')");
        int cliente = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoEntidade) FROM Entidades"));
        var delivery = new Pedido
        {
            Usuario = new UsuarioMin { CodigoUsuario = 1 },
            Entidade = new Entidade { CodigoEntidade = cliente },
            Endereco = new Endereco { NomeEndereco = "RUA DAS PALMEIRAS", Numero = "45", Bairro = "PRAIA DO CANTO", CEP = "29055000" },
            FormaPagamento = new FormaPagamentoMin { CodigoFormaPagamento = Cadastro.Dinheiro },
            TaxaEntrega = 7m,
            Troco = 100m
        };
        // The delivery is written with CodigoPedido 0, and Gravar fills in the generated code.
        Assert.True(PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, delivery));
        Assert.True(delivery.CodigoPedido > 0);
        var item = Item(Cadastro.Pizza, 2, 40m);
        item.RegistroPedido = delivery.CodigoPedido;
        // Written after the delivery row, with RegistroPedido set from the generated code.
        PedidosDAO.GravarDeliveryItem(item);

        Pedido gravado = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido);
        Assert.Equal("MARIA SOUZA", gravado.Entidade.NomeEntidade);
        Assert.Equal("RUA DAS PALMEIRAS", gravado.Endereco.NomeEndereco);
        Assert.Equal("PRAIA DO CANTO", gravado.Endereco.Bairro);
        Assert.Equal(7m, gravado.TaxaEntrega);
        Assert.Equal("Dinheiro", gravado.FormaPagamento.NomeFormaPagamento);
        Assert.Contains(PedidosDAO.ListarDeliverys(), d => d.CodigoPedido == delivery.CodigoPedido);
        // 2 × 40 = 80; the delivery fee is not part of the item subtotals.
        Assert.Equal(80m, PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido).Sum(i => i.Subtotal));

        // Cash 100 with change 13 leaves 87, which is the 80 in items plus the 7 fee.
        PedidosDAO.FinalizarPedidoAsync(new FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaDeliverys,
            Texto = $"Delivery {delivery.CodigoPedido}",
            Pedido = gravado,
            Itens = Abertos(PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido),
            FormasPagamento = [Pagamento(Cadastro.Dinheiro, "Dinheiro", 100m)],
            ValorTroco = 13m,
            TipoPedido = TipoPedido.Deliverys
        }, false, false).GetAwaiter().GetResult();
        PedidosDAO.Excluir(PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido, 1);

        int saida = UltimaSaida(delivery.CodigoPedido, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Delivery);
        // The fee is stored on the Saidas row itself.
        Assert.Equal(7m, Soma($"SELECT TaxaEntrega FROM Saidas WHERE CodigoSaida = {saida}"));
        Assert.Equal(87m, Soma($"SELECT Valor FROM CaixasMovimentacoes WHERE RegistroSaida = {saida}")); // 100 - troco 13
        Assert.Equal(0, PedidosDAO.Recuperar(PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido).CodigoPedido);
        var entrega = Assert.Single(PedidosDAO.ListarEntregas(), e => e.CodigoDelivery == delivery.CodigoPedido);
        // The entrega's value is the 80 in items, without the fee.
        Assert.Equal(80m, entrega.ValorDelivery);
    }

    [Fact]
    public void Desconto_da_finalizacao_e_rateado_pelos_itens_e_o_ultimo_fica_com_o_resto()
    {
        Pedido comanda = AbrirComanda("RATEIO");
        // Items are sorted by CodigoItem, so the pizza, written first, comes before the refri and
        // the refri is the last item, which takes the remainder. Paying 53 covers 60 minus the
        // discount of 7.
        var param = new FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaComandas,
            Texto = $"Comanda {comanda.CodigoPedido}",
            Pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
            Itens = Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).OrderBy(i => i.CodigoItem).ToList(),
            FormasPagamento = [Pagamento(Cadastro.Cartao, "Cartão de Crédito", 53m)],
            ValorDesconto = 7m,
            TipoPedido = TipoPedido.Comandas
        };
        // No Excluir follows, so the last assertion shows that finalization alone leaves no open
        // items.
        PedidosDAO.FinalizarPedidoAsync(param, false, false).GetAwaiter().GetResult();

        // Shared prefix; each assertion adds a mercadoria filter.
        string itens = $"SELECT Desconto FROM SaidasItens WHERE RegistroSaida = {UltimaSaida(comanda.CodigoPedido, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Comanda)}";
        Assert.Equal(5.6m, Soma(itens + $" AND RegistroMercadoria = {Cadastro.Pizza}")); // 7 * 48/60
        // 7 − 5.6 = 1.4, the remainder assigned to the last item.
        Assert.Equal(1.4m, Soma(itens + $" AND RegistroMercadoria = {Cadastro.Refri}")); // o resto
        Assert.Empty(Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido));
    }

    [Fact]
    public void Desconto_com_item_excluido_na_lista_vai_todo_para_os_itens_validos()
    {
        Pedido comanda = AbrirComanda("RATEIO EXCLUIDO");
        // With the pizza deleted only the refri counts: 12 minus a discount of 7 is the 5 paid in
        // cash.
        Assert.True(PedidosDAO.ExcluirItem(PedidosDAO.NomeTabelaComandas, Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).Single(i => i.Mercadoria.CodigoMercadoria == Cadastro.Pizza)));
        // The list passed in still includes the deleted pizza, so the whole discount of 7 must
        // land on the refri.
        PedidosDAO.FinalizarPedidoAsync(new FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaComandas,
            Texto = $"Comanda {comanda.CodigoPedido}",
            Pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
            Itens = PedidosDAO.ListarItensPorPedido(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).OrderBy(i => i.CodigoItem).ToList(), // a tela passa os excluídos também
            FormasPagamento = [Pagamento(Cadastro.Dinheiro, "Dinheiro", 5m)],
            ValorDesconto = 7m,
            TipoPedido = TipoPedido.Comandas
        }, false, false).GetAwaiter().GetResult();
        PedidosDAO.Excluir(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido, 1);

        int saida = UltimaSaida(comanda.CodigoPedido, Advanced.Domain.Entities.Enums.Financeiro.TipoSaida.Comanda);
        // The full 7 is on the refri's row.
        Assert.Equal(7m, Soma($"SELECT SUM(Desconto) FROM SaidasItens WHERE RegistroSaida = {saida} AND RegistroMercadoria = {Cadastro.Refri}"));
    }

    [Fact]
    public void Comanda_so_com_couvert_finalizada_sem_itens_nao_gera_saida_e_o_couvert_e_apagado()
    {
        // A couvert mercadoria with no category.
        DatabaseFixture.Scalar("INSERT INTO Mercadorias (NomeMercadoria, Preco) VALUES ('COUVERT ARTISTICO', 10)");
        int couvert = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoMercadoria) FROM Mercadorias"));
        // Configured as the couvert so that Auxiliar.IsItemCouvert recognizes the item. It is
        // reset in finally so other tests see no couvert mercadoria.
        Parametros.Configuracao.MercadoriaCouvertArtistico = new Mercadoria { CodigoMercadoria = couvert };
        try
        {
            // ValorCouvertArtistico of 20 equals the 2 × 10 couvert item added below.
            var comanda = new Pedido { CodigoPedido = PedidosDAO.RecuperarCodigoComandaLivre(), Usuario = new UsuarioMin { CodigoUsuario = 1 }, ValorCouvertArtistico = 20m };
            PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, comanda);
            var item = Item(couvert, 2, 10m);
            item.RegistroPedido = comanda.CodigoPedido;
            PedidosDAO.GravarComandaItem(item);
            Assert.Equal(20m, PedidosDAO.ObterTotalCouvertArtistico(comanda.CodigoPedido));

            // Every open item is couvert, so the filtered Itens list passed to finalization is
            // empty.
            var itens = Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
            Assert.True(itens.All(Advanced.Functions.Auxiliar.IsItemCouvert));
            // Saidas count before finalization. It must be unchanged afterwards, because a
            // finalization with no items writes no sale.
            object saidas = DatabaseFixture.Scalar("SELECT COUNT(*) FROM Saidas");
            var retorno = PedidosDAO.FinalizarPedidoAsync(new FinalizacaoPedido
            {
                NomeTabela = PedidosDAO.NomeTabelaComandas,
                Texto = $"Comanda {comanda.CodigoPedido}",
                Pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
                Itens = itens.Where(x => !Advanced.Functions.Auxiliar.IsItemCouvert(x)).ToList(),
                TipoPedido = TipoPedido.Comandas
            }, false, false).GetAwaiter().GetResult();
            // Removes the couvert items; finalization did not touch them because they were
            // filtered out.
            PedidosDAO.ExcluirCouvertArtistico(comanda.CodigoPedido);

            Assert.Equal(Tuple.Create(0, string.Empty, 0), retorno);
            Assert.Equal(saidas, DatabaseFixture.Scalar("SELECT COUNT(*) FROM Saidas"));
            Assert.Empty(Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido));
        }
        finally
        {
            Parametros.Configuracao.MercadoriaCouvertArtistico = new Mercadoria();
        }
    }

    [Fact]
    public void Conferencia_impressa_bloqueia_a_comanda_e_comanda_cadastrada_nao_e_excluida()
    {
        Pedido comanda = AbrirComanda("CONFERENCIA");
        // Confirming the printed check sets isBloqueado on the comanda, and unconfirming clears
        // it.
        Assert.True(PedidosDAO.ConfirmarImpressaoConferenciaComanda(comanda.CodigoPedido));
        Assert.True(PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).isBloqueado);
        Assert.True(PedidosDAO.DesconfirmarImpressaoConferenciaComanda(comanda.CodigoPedido));
        Assert.False(PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).isBloqueado);

        // Setting ComandaFinal to this comanda's number puts it inside the range of registered
        // comandas.
        Parametros.Configuracao.ComandaFinal = comanda.CodigoPedido;
        try
        {
            // The two-argument Excluir refuses to delete a registered comanda, and
            // RecuperarCodigoComandaLivre returns a number above the range.
            Assert.False(PedidosDAO.Excluir(comanda.CodigoPedido, 1)); // dentro da faixa de comandas cadastradas
            Assert.True(PedidosDAO.RecuperarCodigoComandaLivre() > comanda.CodigoPedido);
        }
        finally
        {
            // Reset in finally, so other tests see no registered-comanda range.
            Parametros.Configuracao.ComandaFinal = 0;
        }
        // With the range cleared, the comanda is discarded through the table-name overload and no
        // row remains.
        Assert.True(DescartarComanda(comanda.CodigoPedido));
        Assert.Equal(0, PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido).CodigoPedido);
    }

    // comanda e delivery com o mesmo número, cada um com o seu pagamento parcial: finalizar a comanda apaga só o da comanda
    [Fact]
    public void Finalizar_a_comanda_guarda_o_abatimento_do_delivery_de_mesmo_numero()
    {
        Pedido comanda = AbrirComanda("ABATIMENTOS");
        // One abatimento of 4 for each finalization type, both under the comanda's number.
        foreach (var tipo in new[] { TipoFinalizacao.Comanda, TipoFinalizacao.Delivery })
            Assert.True(AbatimentosDAO.Gravar(new Abatimento
            {
                RegistroFinalizacao = comanda.CodigoPedido, DataHoraAbatimento = DateTime.Now, NomeCliente = "ABATIMENTOS", ValorAbatido = 4m, ValorTotalPedido = 60m,
                FormaPagamento = new() { CodigoFormaPagamento = Cadastro.Dinheiro }, Usuario = new() { CodigoUsuario = 1 }, TipoFinalizacao = tipo
            }));

        // 60 minus the 4 already abated leaves 56, paid in cash.
        FinalizarComanda(comanda, 0m, Pagamento(Cadastro.Dinheiro, "Dinheiro", 56m));

        Assert.Empty(AbatimentosDAO.ListaAbatimentos(comanda.CodigoPedido, TipoFinalizacao.Comanda));
        Assert.Equal(4m, Assert.Single(AbatimentosDAO.ListaAbatimentos(comanda.CodigoPedido, TipoFinalizacao.Delivery)).ValorAbatido);
        // Removes the delivery's abatimento, so a later delivery with this number does not start
        // with it.
        AbatimentosDAO.Excluir(comanda.CodigoPedido, (int)TipoFinalizacao.Delivery);
    }
}
