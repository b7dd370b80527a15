/*
 * Exercises the financial repositories against a shared database. The areas covered are cash
 * register sessions, receivables settled by payment documents, card operators and payment forms,
 * price tables with promotions, and how a finished sale reaches the dashboard, reports, cash
 * conference and receivables. Each test starts after the constructor calls Cadastro.Garantir. The
 * tests reuse the order helpers imported statically from VendasTests, and the Cadastro codes for
 * payment forms, goods and the open history. Rows are created through the DAOs or raw SQL and read
 * back by name or by MAX key with Single, so a lookup fails if that name already exists in the
 * database.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Vendas;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using Xunit;
using static Advanced.Tests.VendasTests;

namespace Advanced.Tests;

/// <summary>
/// xUnit runs test classes of the same collection one after another, so the database state these
/// tests read is not changed by a parallel test in the Banco collection.
/// </summary>
[Collection("Banco")]
public class FinanceiroTests
{
    /// <summary>
    /// xUnit builds a new instance for every test method, so Cadastro.Garantir runs before each
    /// test, ahead of any use of the Cadastro codes.
    /// </summary>
    public FinanceiroTests() => Cadastro.Garantir();

    /// <summary>
    /// Runs an INSERT and returns the new row's key as the highest value of the key column,
    /// discarding Scalar's own result; for example, with Entidades keys up to 7 the call returns 8,
    /// which holds only while keys grow and nothing else inserts into that table in between.
    /// </summary>
    static int Inserir(string sql, string tabela, string chave)
    {
        DatabaseFixture.Scalar(sql);
        return Convert.ToInt32(DatabaseFixture.Scalar($"SELECT MAX({chave}) FROM {tabela}"));
    }

    /// <summary>
    /// Builds an unsaved movement that references the history and the payment form by code only;
    /// the enum is cast because TipoMovimentacao is stored as an int.
    /// </summary>
    static Caixa.Movimentacao Movimento(int historico, int forma, decimal valor, Caixa.Movimentacao.Tipo tipo, string observacao) => new()
    {
        CaixaHistorico = new Caixa.Historico { CodigoCaixaHistorico = historico },
        FormaPagamento = new FormaPagamentoMin { CodigoFormaPagamento = forma },
        Valor = valor,
        TipoMovimentacao = (int)tipo,
        Observacao = observacao
    };

    [Fact]
    public void Caixa_aberto_com_movimentos_e_retirada_fecha_com_os_totais_por_forma_de_pagamento()
    {
        // Gravar does not hand back the new key, so the register is found again by its name.
        Assert.True(CaixasDAO.Gravar(new Caixa { NomeCaixa = "CAIXA BAR" }));
        int caixa = CaixasDAO.ListarMin().Single(c => c.NomeCaixa == "CAIXA BAR").CodigoCaixa;
        // Opening a register is recording a history with the initial balance; the next call must
        // then find that history as the open one.
        Assert.True(CaixasDAO.GravarHistorico(new Caixa.Historico { Caixa = new CaixaMin { CodigoCaixa = caixa }, SaldoInicial = 100m }, false));
        Caixa.Historico historico = CaixasDAO.RecuperarHistoricoCaixaAberto(caixa);
        Assert.Equal(100m, historico.SaldoInicial);

        int h = historico.CodigoCaixaHistorico;
        // Four movements on the open history: receipts of 30 cash and 50 card, then cash outflows
        // of 20 and 5, the 5 being the one deleted below.
        CaixasDAO.GravarMovimentacao(Movimento(h, Cadastro.Dinheiro, 30m, Caixa.Movimentacao.Tipo.Receita, "VENDA BALCAO"));
        CaixasDAO.GravarMovimentacao(Movimento(h, Cadastro.Cartao, 50m, Caixa.Movimentacao.Tipo.Receita, "VENDA BALCAO"));
        CaixasDAO.GravarMovimentacao(Movimento(h, Cadastro.Dinheiro, 20m, Caixa.Movimentacao.Tipo.Despesa, "RETIRADA"));
        CaixasDAO.GravarMovimentacao(Movimento(h, Cadastro.Dinheiro, 5m, Caixa.Movimentacao.Tipo.Despesa, "LANCADO ERRADO"));

        var errado = CaixasDAO.ListarMovimentacoesPorCaixaHistorico(h).Single(m => m.Observacao == "LANCADO ERRADO");
        errado.MotivoExclusao = "DIGITACAO";
        // Deletion needs a reason and keeps the row: the next line still finds it in the listing,
        // flagged IsExcluido.
        Assert.True(CaixasDAO.ExcluirMovimentacao(errado, 1));
        Assert.True(CaixasDAO.ListarMovimentacoesPorCaixaHistorico(h).Single(m => m.Observacao == "LANCADO ERRADO").IsExcluido);

        // Totals are grouped by payment form and filtered by movement type, so receipts and
        // outflows come from separate queries.
        var entradas = CaixasDAO.ListarFormasPagamentoPorCaixaHistoricoEntradas(h, (int)Caixa.Movimentacao.Tipo.Receita);
        var saidas = CaixasDAO.ListarFormasPagamentoPorCaixaHistorico(h, (int)Caixa.Movimentacao.Tipo.Despesa);
        Assert.Equal(30m, entradas.Single(e => e.FormaPagamento.NomeFormaPagamento == "Dinheiro").Valor);
        Assert.Equal(50m, entradas.Single(e => e.FormaPagamento.NomeFormaPagamento == "Cartão de Crédito").Valor);
        // Only the 20 outflow remains because the deleted 5 is left out of the totals.
        Assert.Equal(20m, Assert.Single(saidas).Valor); // a excluída não conta

        // Worked balance: 100 initial + (30 + 50) receipts − 20 outflow = 160, the value checked
        // after closing.
        historico.SaldoFinal = historico.SaldoInicial + entradas.Sum(e => e.Valor) - saidas.Sum(s => s.Valor);
        Assert.True(CaixasDAO.FecharCaixa(historico));

        // With no open session the lookup returns an empty history whose code is 0 rather than
        // null.
        Assert.Equal(0, CaixasDAO.RecuperarHistoricoCaixaAberto(caixa).CodigoCaixaHistorico);
        var fechado = CaixasDAO.ListarHistoricos().Single(x => x.CodigoCaixaHistorico == h);
        Assert.Equal(160m, fechado.SaldoFinal);
        // Shows that closing filled the closing time, since its text is no longer N/A.
        Assert.NotEqual("N/A", fechado.DataHoraFechamentoStr);
    }

    [Fact]
    public void Conta_a_receber_com_documentos_fica_quitada_no_acerto()
    {
        // The client is inserted by raw SQL and its key taken by MAX.
        int cliente = Inserir("INSERT INTO Entidades (NomeEntidade) VALUES ('CLIENTE FIADO')", "Entidades", "CodigoEntidade");
        Assert.True(ContasDAO.Gravar(new Conta
        {
            TipoConta = ContaMin.Tipo.Receber, Entidade = new EntidadeMin { CodigoEntidade = cliente }, Valor = 100m,
            DataConta = DateTime.Today, DataVencimento = DateTime.Today.AddDays(30), NumeroDocumento = "FIADO-1", Observacao = "CONSUMO DO MES"
        }));
        // Listing receivables joins the entity, so the name comes back with the account.
        Conta conta = ContasDAO.Listar((int)ContaMin.Tipo.Receber).Single(c => c.NumeroDocumento == "FIADO-1");
        Assert.Equal("CLIENTE FIADO", conta.Entidade.NomeEntidade);

        // Reads the open receivables of this client for settlement, passing DateTime.MinValue for
        // both dates; an account leaves this list once fully paid.
        List<AcertoConta> Acerto() => ContasDAO.ListarContasAcerto((int)ContaMin.Tipo.Receber, cliente, DateTime.MinValue, DateTime.MinValue, false);
        Assert.Equal(100m, Assert.Single(Acerto()).ValorRestante);

        Conta.Documento Documento(decimal valor) => new()
        {
            Conta = new ContaMin { CodigoConta = conta.CodigoConta }, FormaPagamento = new FormaPagamentoMin { CodigoFormaPagamento = Cadastro.Dinheiro },
            DataHoraDocumento = DateTime.Now, Valor = valor
        };
        // Paying 60 of 100 in cash leaves 40 open.
        Assert.True(ContasDocumentosDAO.Gravar(Documento(60m)));
        Assert.Equal(40m, Assert.Single(Acerto()).ValorRestante);

        // The remaining 40 brings the balance to zero, so the account drops out of the settlement
        // list.
        Assert.True(ContasDocumentosDAO.Gravar(Documento(40m)));
        Assert.Empty(Acerto());
        var documentos = ContasDocumentosDAO.ListarPorConta(conta.CodigoConta);
        Assert.Equal(100m, documentos.Sum(d => d.Valor));
        Assert.All(documentos, d => Assert.Equal("Dinheiro", d.FormaPagamento.NomeFormaPagamento));

        // The order of ListarPorConta is not asserted, so the test checks only that the account is
        // open again, not how much remains.
        Assert.True(ContasDocumentosDAO.Excluir(documentos[0])); // estornar um recibo reabre a conta
        Assert.Single(Acerto());
    }

    [Fact]
    public void Operadora_ligada_a_forma_de_pagamento_e_forma_excluida_sai_das_ativas()
    {
        Assert.True(OperadorasDAO.Gravar(new Operadora { NomeOperadora = "STONE", TaxaOperadora = 2.5m }));
        Operadora operadora = OperadorasDAO.Listar().Single(o => o.NomeOperadora == "STONE");
        Assert.Equal(2.5m, operadora.TaxaOperadora);

        // Links the card payment form to the operator; the two following reads check the link from
        // both sides.
        Assert.True(FormasPagamentoDAO.GravarFormasPagamentoOperadoras([new FormaPagamento { CodigoFormaPagamento = Cadastro.Cartao }], operadora.CodigoOperadora));
        Assert.Equal("STONE", Assert.Single(OperadorasDAO.ListarMinPorFormaPagamento(Cadastro.Cartao)).NomeOperadora);
        Assert.True(FormasPagamentoDAO.ListarFormasPagamentoOperadoras(operadora.CodigoOperadora).Single(f => f.CodigoFormaPagamento == Cadastro.Cartao).IsMarcado);

        // The NF type text is stored and read back as given.
        var pix = new FormaPagamento { NomeFormaPagamento = "Pix", TipoFormaPagamentoNF = "17" };
        Assert.True(FormasPagamentoDAO.Gravar(pix));
        pix = FormasPagamentoDAO.Listar().Single(f => f.NomeFormaPagamento == "Pix");
        Assert.Equal("17", pix.TipoFormaPagamentoNF);
        // Exclusion is a flag: Listar(true) omits the form, while Listar() still returns it with
        // IsExcluido set, and Liberar clears the flag again.
        Assert.True(FormasPagamentoDAO.Excluir(pix));
        Assert.DoesNotContain(FormasPagamentoDAO.Listar(true), f => f.CodigoFormaPagamento == pix.CodigoFormaPagamento);
        Assert.True(FormasPagamentoDAO.Listar().Single(f => f.CodigoFormaPagamento == pix.CodigoFormaPagamento).IsExcluido);
        Assert.True(FormasPagamentoDAO.Liberar(pix));
        Assert.Contains(FormasPagamentoDAO.Listar(true), f => f.CodigoFormaPagamento == pix.CodigoFormaPagamento);
    }

    [Fact]
    public void Tabela_de_preco_copiada_e_promocoes_mudam_o_valor_do_item()
    {
        // Both goods hang under one new category, each key read back by MAX.
        int categoria = Inserir("INSERT INTO Categorias (NomeCategoria) VALUES ('SUCOS')", "Categorias", "CodigoCategoria");
        int uva = Inserir($"INSERT INTO Mercadorias (NomeMercadoria, RegistroCategoria) VALUES ('SUCO DE UVA', {categoria})", "Mercadorias", "CodigoMercadoria");
        int laranja = Inserir($"INSERT INTO Mercadorias (NomeMercadoria, RegistroCategoria) VALUES ('SUCO DE LARANJA', {categoria})", "Mercadorias", "CodigoMercadoria");

        // Creates a price table and returns a fresh object holding only its code and name, found
        // by name because Gravar returns just a bool.
        TabelaPreco Tabela(string nome)
        {
            Assert.True(TabelasPrecoDAO.Gravar(new TabelaPreco { NomeTabelaPreco = nome }));
            int codigo = TabelasPrecoDAO.ListarMin().Single(t => t.NomeTabelaPreco == nome).CodigoTabelaPreco;
            return new TabelaPreco { CodigoTabelaPreco = codigo, NomeTabelaPreco = nome };
        }
        TabelaPreco balcao = Tabela("BALCAO SUCOS"), delivery = Tabela("DELIVERY SUCOS");
        Assert.True(TabelasPrecoDAO.GravarMercadoria(balcao, new Mercadoria { CodigoMercadoria = uva, Preco = 8m, PrecoCusto = 3m }));
        Assert.True(TabelasPrecoDAO.GravarMercadoria(balcao, new Mercadoria { CodigoMercadoria = laranja, Preco = 6m }));
        // Copying carries each good's sale price and cost price to the delivery table, as the
        // three reads that follow check.
        Assert.True(TabelasPrecoDAO.CopiarMercadorias(balcao, delivery));
        Assert.Equal(8m, TabelasPrecoDAO.RecuperarMercadoria(delivery.CodigoTabelaPreco, uva, "").Preco);
        Assert.Equal(3m, TabelasPrecoDAO.RecuperarPrecoCusto(delivery.CodigoTabelaPreco, uva, "", 0m));
        Assert.Equal(6m, TabelasPrecoDAO.ListarMercadorias(delivery.CodigoTabelaPreco).Single(m => m.CodigoMercadoria == laranja).Preco);

        // promoção de quantidade 1: o preço do item passa a ser o da promoção
        Promocao Promocao(string descricao, decimal quantidade, decimal preco, int mercadoria)
        {
            // Promotions are found by description with First, so a leftover promotion with the
            // same description would be picked instead.
            Assert.True(PromocoesDAO.Gravar(new Promocao { Descricao = descricao, Quantidade = quantidade, Preco = preco }));
            var promocao = PromocoesDAO.Listar().First(p => p.Descricao == descricao);
            PromocoesDAO.GravarMercadoriasEmPromocao(promocao.CodigoPromocao, [new PromocaoMercadoria { Mercadoria = new MercadoriaMin { CodigoMercadoria = mercadoria } }]);
            // The only weekday given is today's DayOfWeek cast to int, so the promotion applies on
            // the day the test runs.
            PromocoesDAO.GravarDiasSemana(promocao, [new DiaSemana { CodigoDiaSemana = (int)DateTime.Today.DayOfWeek }]);
            return promocao;
        }
        var suco = Promocao("SUCO DE UVA DO DIA", 1, 6.5m, uva);
        var combo = Promocao("2 SUCOS DE LARANJA POR 10", 2, 10m, laranja);
        // The finally block deletes both promotions even when an assertion fails, which the last
        // check relies on to see the plain price again.
        try
        {
            // Only the promotion-aware lookup returns the promotional 6.5; the plain lookup on the
            // next line keeps the table price 8.
            Assert.Equal(6.5m, TabelasPrecoDAO.RecuperarMercadoriaComPromocao(balcao.CodigoTabelaPreco, uva, "").Preco);
            Assert.Equal(8m, TabelasPrecoDAO.RecuperarMercadoria(balcao.CodigoTabelaPreco, uva, "").Preco);

            // combo: 3 sucos de laranja a 6 = 18; dois saem por 10 e o terceiro por 6
            var comanda = new Pedido { CodigoPedido = PedidosDAO.RecuperarCodigoComandaLivre(), Usuario = new UsuarioMin { CodigoUsuario = 1 } };
            // The comanda takes the first free code and user 1 before the item is recorded against
            // it.
            PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, comanda);
            var item = Item(laranja, 3, 6m);
            item.RegistroPedido = comanda.CodigoPedido;
            PedidosDAO.GravarComandaItem(item);
            var itens = Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
            Assert.True(Assert.Single(itens).EmPromocao);
            // The tuple's middle value is the difference between the other two: 18 at table price
            // minus 16 with the combo gives 2.
            Assert.Equal(Tuple.Create(18m, 2m, 16m), PromocoesDAO.ObterValoresItens(itens));
            DescartarComanda(comanda.CodigoPedido);
        }
        finally
        {
            PromocoesDAO.Excluir(suco);
            PromocoesDAO.Excluir(combo);
        }
        // With both promotions deleted the promotion-aware price is back to the table price 8.
        Assert.Equal(8m, TabelasPrecoDAO.RecuperarMercadoriaComPromocao(balcao.CodigoTabelaPreco, uva, "").Preco);
    }

    [Fact]
    public void Venda_finalizada_entra_no_dashboard_no_relatorio_e_na_conferencia_do_caixa()
    {
        string ano = DateTime.Today.Year.ToString();
        // Each reader totals one place the sale should reach: dashboard cash per year, yearly
        // comanda sales, today's cash report, and the first value of the open cash history's
        // conference.
        decimal Dash() => DashboardDAO.ListarFormasPagamento(ano).Where(d => d.Tipo == Cadastro.Dinheiro.ToString()).Sum(d => d.Valor);
        decimal Comandas() => DashboardDAO.ListarVendasPorAno(1, ano).Where(d => d.Tipo == "Comandas").Sum(d => d.Valor);
        decimal Relatorio() => RelatoriosDAO.GerarRelatorioFormaPagamento(DateTime.Today, DateTime.Today.AddDays(1)).Where(f => f.CodigoFormaPagamento == Cadastro.Dinheiro).Sum(f => f.Valor);
        decimal Conferencia() => CaixasDAO.ListarValoresPorCaixaHistorico(Cadastro.Historico).Item1;
        // Totals are snapshotted first and compared as increments, so data already in the shared
        // database does not affect the result.
        var antes = (Dash(), Comandas(), Relatorio(), Conferencia());

        Pedido comanda = AbrirComanda("DASH");
        FinalizarComanda(comanda, 0m, Pagamento(Cadastro.Dinheiro, "Dinheiro", 60m));

        // A 60 cash sale must add exactly 60 to all four totals at once.
        Assert.Equal((antes.Item1 + 60m, antes.Item2 + 60m, antes.Item3 + 60m, antes.Item4 + 60m), (Dash(), Comandas(), Relatorio(), Conferencia()));
        Assert.Contains(ano, DashboardDAO.ListarAnosFormasPagamento());

        // SaidaItemWindow: the 2 sodas (12,00) taken out of the sale leave the dashboard's sales
        var refri = Repository.Estoque.SaidasDAO.ListarItens(UltimaSaida(comanda.CodigoPedido, Domain.Entities.Enums.Financeiro.TipoSaida.Comanda)).Single(i => i.Mercadoria.CodigoMercadoria == Cadastro.Refri);
        Assert.True(Repository.Estoque.SaidasDAO.ExcluirItem(refri, false));
        // After the item removal only the comanda series is checked again.
        Assert.Equal(antes.Item2 + 48m, Comandas());
    }

    [Fact]
    public void Pagamento_em_convenio_vira_conta_a_receber_no_plano_venda_convenio_e_nao_entra_no_caixa()
    {
        var convenio = new FormaPagamento { NomeFormaPagamento = "Convênio", TipoFormaPagamentoNF = "05", isConvenio = true };
        // The result of Gravar is not asserted; the form is read back by name to get its code and
        // convênio flag.
        FormasPagamentoDAO.Gravar(convenio);
        convenio = FormasPagamentoDAO.Listar().Single(f => f.NomeFormaPagamento == "Convênio");
        Assert.True(convenio.isConvenio);
        int cliente = Inserir("INSERT INTO Entidades (NomeEntidade) VALUES ('EMPRESA CONVENIADA')", "Entidades", "CodigoEntidade");
        // Plans are created only on an empty table, and in this order, so DESPESAS and RECEITAS
        // take codes 1 and 2.
        if (PlanosContasDAO.Listar().Count == 0) // os planos 1 e 2 da instalação (CriarPlanoConvenio põe o novo plano sob o 2, RECEITAS)
        {
            PlanosContasDAO.Gravar(new PlanoConta { NomePlanoConta = "DESPESAS", TipoPlanoConta = PlanoContaMin.Tipo.Despesa });
            PlanosContasDAO.Gravar(new PlanoConta { NomePlanoConta = "RECEITAS", TipoPlanoConta = PlanoContaMin.Tipo.Receita });
        }

        Pedido comanda = AbrirComanda("CONVENIO");
        // The convênio account is opened for the comanda's entity, so the comanda must carry the
        // client.
        comanda.Entidade = new Entidade { CodigoEntidade = cliente };
        // The form's Valor is the amount paid with it, here the whole 60.
        convenio.Valor = 60m;
        var param = new Domain.Entities.Constants.FinalizacaoPedido
        {
            NomeTabela = PedidosDAO.NomeTabelaComandas,
            Texto = $"Comanda {comanda.CodigoPedido}",
            Pedido = comanda,
            Itens = Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido),
            FormasPagamento = [convenio],
            TipoPedido = Domain.Entities.Enums.Vendas.TipoPedido.Comandas
        };
        // The async finalization is waited on synchronously; GetAwaiter().GetResult() rethrows the
        // original exception instead of an AggregateException.
        PedidosDAO.FinalizarPedidoAsync(param, false, false).GetAwaiter().GetResult();
        int saida = UltimaSaida(comanda.CodigoPedido, Domain.Entities.Enums.Financeiro.TipoSaida.Comanda);

        // The receivable is located through the sale's saida code, which ties it to this comanda.
        Conta conta = ContasDAO.Listar((int)ContaMin.Tipo.Receber).Single(c => c.Saida.CodigoSaida == saida);
        Assert.Equal(60m, conta.Valor);
        Assert.Equal("EMPRESA CONVENIADA", conta.Entidade.NomeEntidade);
        Assert.Equal("VENDA CONVÊNIO", conta.PlanoConta.NomePlanoConta);
        // An account created by the sale is read back as not editable.
        Assert.False(conta.isPodeEditar);
        // A convênio payment creates no cash movement for that saida.
        Assert.Empty(CaixasDAO.ListarMovimentacoesPorSaida(saida));
        Assert.Contains(PlanosContasDAO.Listar(), p => p.NomePlanoConta == "VENDA CONVÊNIO");
    }
}
