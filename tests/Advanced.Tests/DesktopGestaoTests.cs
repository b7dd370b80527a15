/*
 * Exercises the data-access classes the way the desktop management screens call them, with each
 * test running the same sequence of DAO calls a window would and then checking the database. The
 * tests reopen a finished sale as a comma, open and close a cash register, record a stock loss,
 * build and edit an invoice, read purchase entries, lock a parent account plan and edit payment
 * forms. They share one database through the "Banco" xUnit collection, so they do not run in
 * parallel with other tests in that collection. They rely on helpers from VendasTests,
 * EstoqueTests and FiscalTests, and on seed records referenced through Cadastro.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Vendas;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Vendas;
using Xunit;
using static Advanced.Tests.VendasTests;
using TipoSaida = Advanced.Domain.Entities.Enums.Financeiro.TipoSaida;

namespace Advanced.Tests;

/// <summary>Chamadas aos DAOs como as janelas de financeiro, estoque e fiscal as fazem (saída, controle do caixa, perda de estoque, notas, entradas).</summary>
[Collection("Banco")]
public class DesktopGestaoTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so Cadastro.Garantir runs before every test, not
    /// once per class.
    /// </summary>
    public DesktopGestaoTests() => Cadastro.Garantir();

    /// <summary>
    /// Looks for the sale in today's listing, passing 0 as the third argument, which is how the
    /// tests check whether a sale counts as part of the sales history.
    /// </summary>
    static bool NoHistoricoDeVendas(int saida) => SaidasDAO.ListarPorPeriodo(DateTime.Today, DateTime.Today, 0).Any(s => s.CodigoSaida == saida);

    [Fact]
    public void Saida_reaberta_volta_a_ser_a_comanda_com_os_itens_e_sai_do_historico_e_do_caixa()
    {
        // Builds the starting state: a comma paid with 60 in cash, whose resulting sale is then
        // loaded by its code.
        Pedido comanda = AbrirComanda("REABRIR");
        FinalizarComanda(comanda, 0m, Pagamento(Cadastro.Dinheiro, "Dinheiro", 60m));
        var saida = SaidasDAO.Recuperar(UltimaSaida(comanda.CodigoPedido, TipoSaida.Comanda));

        // HistoricoVendasWindow e SaidaWindow (total, abatimento, pagamentos da impressão)
        Assert.Equal(60m, SaidasDAO.ListarPorPeriodo(DateTime.Today, DateTime.Today, 0).Single(s => s.CodigoSaida == saida.CodigoSaida).ValorTotal);
        // The test expects a CodigoAbatimento of 0 here, which is what this call returns for a
        // sale with no abatement.
        Assert.Equal(0, AbatimentosDAO.ListaAbatimentoPorSaida(saida.CodigoSaida).CodigoAbatimento);
        Assert.Equal(60m, Assert.Single(SaidasDAO.ListarPagamentosPorSaida(saida.CodigoSaida)).Valor);

        // SaidaWindow.ReabrirRegistro
        var listaMovimentacao = CaixasDAO.ListarMovimentacoesPorSaida(saida.CodigoSaida);
        var listaItens = SaidasDAO.ListarItens(saida.CodigoSaida);
        var endereco = EnderecosDAO.RecuperarPrincipalPorEntidade(saida.Entidade.CodigoEntidade);
        // The new comma reuses the sale's RegistroPedido as its code, which is why the check
        // further down finds the items under the original comma.CodigoPedido.
        var pedido = new Pedido { CodigoPedido = saida.RegistroPedido, DataHoraPedido = DateTime.Now, Usuario = Parametros.Usuario, Endereco = new Endereco { NomeEndereco = endereco.NomeEndereco } };
        PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, pedido);
        // Only items whose RegistroItem is 0 are copied back as comma lines, but every item in
        // listaItens is deleted further down.
        foreach (var item in listaItens.Where(i => i.RegistroItem == 0))
        {
            var item_r = new Pedido.Item
            {
                RegistroPedido = pedido.CodigoPedido,
                Mercadoria = new Mercadoria { CodigoMercadoria = item.Mercadoria.CodigoMercadoria, TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = item.RegistroTamanho } },
                Quantidade = item.Quantidade, Preco = item.Preco, Acrescimo = item.Acrescimo,
                Observacoes = SaidasDAO.ListarObservacoesPorItem(item), Complementos = SaidasDAO.ListarComplementosPorItem(item),
                DataHoraImpressao = DateTime.Now, Usuario = new UsuarioMin { CodigoUsuario = 1 }
            };
            // The item is written first and only then confirmed as printed, with false as the last
            // argument.
            PedidosDAO.GravarComandaItem(item_r);
            PedidosDAO.ConfirmarImpressaoItem(PedidosDAO.NomeTabelaComandas, item_r, false);
        }
        // Accounts and cash movements tied to the sale are removed before its items and the sale
        // row, and the abatement is removed last by order number, not by sale code.
        ContasDAO.ExcluirPorSaida(saida);
        foreach (var movimentacao in listaMovimentacao)
            CaixasDAO.ExcluirMovimentacaoReal(movimentacao);
        foreach (var item in listaItens)
        {
            // Each listed item gets the sale reference assigned before the ExcluirItem call, and
            // its complements, observations and goods rows are deleted after it.
            item.Saida = saida;
            SaidasDAO.ExcluirItem(item, true);
            SaidasDAO.ExcluirItensComplementos(item);
            SaidasDAO.ExcluirItensObservacoes(item);
            SaidasDAO.ExcluirItensMercadorias(item);
        }
        SaidasDAO.Excluir(saida, true);
        AbatimentosDAO.ExcluirPorPedido(saida.RegistroPedido);

        // The reopened comma must hold both items again, with the pizza keeping exactly one
        // complement and one observation.
        var itens = Abertos(PedidosDAO.NomeTabelaComandas, comanda.CodigoPedido);
        Assert.Equal(2, itens.Count);
        var pizza = itens.Single(i => i.Mercadoria.CodigoMercadoria == Cadastro.Pizza);
        Assert.Equal(("BORDA CATUPIRY", "SEM CEBOLA"), (Assert.Single(pizza.Complementos).NomeComplemento, Assert.Single(pizza.Observacoes).NomeObservacao));
        // The COUNT query through Soma returns 0 only when the sale row is gone.
        Assert.Equal(0m, Soma($"SELECT COUNT(*) FROM Saidas WHERE CodigoSaida = {saida.CodigoSaida}"));
        Assert.Empty(CaixasDAO.ListarMovimentacoesPorSaida(saida.CodigoSaida));
        Assert.False(NoHistoricoDeVendas(saida.CodigoSaida));
        // Removes the reopened comma so later tests do not see it.
        DescartarComanda(comanda.CodigoPedido);
    }

    [Fact]
    public void Controle_do_caixa_liga_o_historico_aos_usuarios_do_caixa()
    {
        // Creates a register and a user whose default register is that one; RecuperarAutoIncrement
        // must be called right after the user insert to return that user's code.
        Assert.True(CaixasDAO.Gravar(new Caixa { NomeCaixa = "CAIXA GESTAO" }));
        int caixa = CaixasDAO.ListarMin().Single(c => c.NomeCaixa == "CAIXA GESTAO").CodigoCaixa;
        Assert.True(UsuariosDAO.Gravar(new Usuario { NomeUsuario = "OPERADOR GESTAO", CaixaPadrao = new CaixaMin { CodigoCaixa = caixa } }));
        int usuario = Connection.RecuperarAutoIncrement();
        // Reads the user's default history column straight from the table, returning it as a
        // decimal so it can be compared with the history code.
        decimal HistoricoDoUsuario() => Soma($"SELECT RegistroCaixaHistoricoPadrao FROM Usuarios WHERE CodigoUsuario = {usuario}");

        // AbrirCaixa
        var historico = new Caixa.Historico { Caixa = new CaixaMin { CodigoCaixa = caixa }, SaldoInicial = 100m };
        // Opening the register means writing a history with a starting balance of 100, taking its
        // new code, and then linking it by register code, which updates the user whose default
        // register this is.
        CaixasDAO.GravarHistorico(historico, false);
        historico.CodigoCaixaHistorico = Connection.RecuperarAutoIncrement();
        UsuariosDAO.GravarRegistrosHistoricoCaixaPadrao(caixa, historico.CodigoCaixaHistorico);
        Assert.Equal(historico.CodigoCaixaHistorico, HistoricoDoUsuario());

        // FecharCaixa
        Assert.True(CaixasDAO.FecharCaixa(historico));
        // Closing writes 0 into the same link, so the user no longer points at any history.
        UsuariosDAO.GravarRegistrosHistoricoCaixaPadrao(caixa, 0);
        Assert.Equal(0m, HistoricoDoUsuario());

        // MetroWindow_Loaded com o caixa aberto grava o histórico nas configurações do usuário
        var operador = UsuariosDAO.Recuperar(usuario);
        // Setting the history on the loaded user object and saving its settings writes the same
        // column by user instead of by register.
        operador.CaixaHistoricoPadrao.CodigoCaixaHistorico = historico.CodigoCaixaHistorico;
        Assert.True(UsuariosDAO.GravarConfiguracoes(operador));
        Assert.Equal(historico.CodigoCaixaHistorico, HistoricoDoUsuario());
    }

    [Fact]
    public void Perda_de_estoque_grava_uma_saida_que_baixa_o_estoque_fora_do_historico_de_vendas()
    {
        FiscalTests.ConfigurarEmitente();
        // Imports 24 units at 2 each, so stock starts at 24 before the loss.
        Entrada entrada = EstoqueTests.ImportarEntrada(9301, "IOGURTE NATURAL", 24, 2m);
        int mercadoria = EntradasDAO.ListarItens(entrada.CodigoEntrada)[0].Mercadoria.CodigoMercadoria;
        // Takes the first goods and size row for the imported product, whose size code is then
        // used for the price lookup and the loss item.
        var escolhida = MercadoriasDAO.ListarMercadoriasTamanhos().First(m => m.CodigoMercadoria == mercadoria);

        // PerdaEstoqueProdutosWindow.GravarRegistro
        var saida = new Saida { DataHoraSaida = DateTime.Now, Observacao = $"Perda de Estoque. VENCIDOS Vencimento: {DateTime.Today:dd/MM/yyyy}" };
        Assert.True(SaidasDAO.Gravar(saida, true));
        saida.CodigoSaida = Connection.RecuperarAutoIncrement();
        // Price and cost come from the default price table for that goods and size, so the loss
        // item is valued the same way a sale would be.
        var preco = TabelasPrecoDAO.RecuperarMercadoria(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, escolhida.CodigoMercadoria, escolhida.CodigoTamanho);
        Assert.True(SaidasDAO.GravarItem(new Saida.Item
        {
            Saida = saida, Mercadoria = new Mercadoria { CodigoMercadoria = escolhida.CodigoMercadoria }, RegistroTamanho = escolhida.CodigoTamanho,
            Quantidade = 4, Preco = preco.Preco, PrecoCusto = preco.PrecoCusto, Usuario = Parametros.Usuario
        }, true));

        // Stock goes from 24 to 20 once the 4-unit item is written.
        Assert.Equal(20, EstoqueTests.Estoque(mercadoria));
        Assert.Equal(TipoSaida.Livre, SaidasDAO.Recuperar(saida.CodigoSaida).TipoSaida);
        Assert.False(NoHistoricoDeVendas(saida.CodigoSaida));

        // ExcluirRegistro
        Assert.True(SaidasDAO.Excluir(saida));
        // Deleting the sale puts the 4 units back, so stock returns to 24.
        Assert.Equal(24, EstoqueTests.Estoque(mercadoria));
    }

    [Fact]
    public void Nota_fiscal_lista_itens_e_pagamentos_e_o_valor_emitido_do_dia_soma_as_autorizadas()
    {
        // A fixed past day is used, and the total emitted before the test is read first so notes
        // already stored for that day do not affect the check.
        var dia = new DateTime(2001, 1, 15);
        // The range runs from midnight to the last tick of the day, so a note emitted at noon
        // falls inside it.
        decimal Emitido() => NotasFiscaisDAO.RecuperarValorEmitidoPorData(dia, dia.AddDays(1).AddTicks(-1));
        decimal antes = Emitido();

        // The number comes from IncrementarNumeroNfe for series "9", model 55, and the invoice
        // code from the insert that follows.
        var nota = new NotaFiscal { Modelo = 55, Serie = "9", Numero = NotasFiscaisDAO.IncrementarNumeroNfe("9", 55), ValorTotal = 30m, ValorMercadorias = 30m, DataHoraCadastro = dia };
        Assert.True(NotasFiscaisDAO.Gravar(nota));
        nota.CodigoNotaFiscal = Connection.RecuperarAutoIncrement();
        NotasFiscaisDAO.GravarDataEmissao(55, "9", nota.Numero, dia.AddHours(12));
        // Status 100 with the authorization message is what lets the note count in the emitted
        // total, which must rise by exactly 30.
        NotasFiscaisDAO.GravarStatusMensagem(nota.CodigoNotaFiscal, 100, "Autorizado o uso da NF-e");
        // Two items of 15 each add up to the note's total of 30.
        for (int i = 1; i <= 2; i++)
        {
            var item = new NotaFiscal.Item { RegistroNotaFiscal = nota.CodigoNotaFiscal, CodigoItem = i, Quantidade = 1, Preco = 15m, Subtotal = 15m };
            item.Mercadoria.CodigoMercadoria = Cadastro.Refri;
            Assert.True(NotasFiscaisDAO.GravarItem(item));
        }
        var pagamento = new NotaFiscal.Pagamento { RegistroNotaFiscal = nota.CodigoNotaFiscal, Valor = 30m };
        pagamento.FormaPagamento.CodigoFormaPagamento = Cadastro.Dinheiro;
        Assert.True(NotasFiscaisDAO.GravarPagamento(pagamento));

        // NotasFiscaisWindow, ControleCaixaWindow.ExibirValorFiscal, FormaPagamentoWindow.VerificarExistenciaNFEmitida
        Assert.Contains(NotasFiscaisDAO.ListarPorPeriodo(dia, dia, true), n => n.CodigoNotaFiscal == nota.CodigoNotaFiscal);
        Assert.Equal(antes + 30m, Emitido());
        // Checked with >= because other notes may also use the cash payment form.
        Assert.True(FormasPagamentoDAO.VerificarQuantidadeExistenteNF(Cadastro.Dinheiro) >= 1);

        // NotaFiscalWindow.ListarItens com o item excluído e liberado (NotaFiscalItemWindow); pagamento excluído (NotaFiscalPagamentoWindow)
        var segundo = NotasFiscaisDAO.ListarItensPorNotaFiscal(nota.CodigoNotaFiscal).Single(i => i.CodigoItem == 2);
        // ExcluirItem hides the item from the listing and LiberarItem makes it appear again, so
        // the count goes 2, 1, 2.
        Assert.True(NotasFiscaisDAO.ExcluirItem(segundo));
        Assert.Single(NotasFiscaisDAO.ListarItensPorNotaFiscal(nota.CodigoNotaFiscal));
        Assert.True(NotasFiscaisDAO.LiberarItem(segundo));
        Assert.Equal(2, NotasFiscaisDAO.ListarItensPorNotaFiscal(nota.CodigoNotaFiscal).Count);

        // The payment is read back with the name of its form joined in, then deleted, leaving the
        // note with no payments.
        var gravado = Assert.Single(NotasFiscaisDAO.ListarPagamentosPorNotaFiscal(nota.CodigoNotaFiscal));
        Assert.Equal(("Dinheiro", 30m), (gravado.FormaPagamento.NomeFormaPagamento, gravado.Valor));
        Assert.True(NotasFiscaisDAO.ExcluirPagamento(gravado));
        Assert.Empty(NotasFiscaisDAO.ListarPagamentosPorNotaFiscal(nota.CodigoNotaFiscal));
    }

    [Fact]
    public void Entradas_do_dia_exportam_o_xml_e_a_entrada_soma_so_os_itens_ativos()
    {
        FiscalTests.ConfigurarEmitente();
        // Imports 5 units at 30, so the goods total of the entry is 150.
        Entrada entrada = EstoqueTests.ImportarEntrada(9302, "QUEIJO MUSSARELA KG", 5, 30m);

        // EntradasWindow: exportação das notas de entrada e itens dos XMLs do período
        Assert.Contains(entrada.NF.Chave, EntradasDAO.ListarNotasEntradas(DateTime.Today, DateTime.Today).Keys);
        Assert.Contains("QUEIJO MUSSARELA KG", EntradasDAO.ObterXmls(DateTime.Today, DateTime.Today.AddDays(1))[entrada.CodigoEntrada]);

        // EntradaWindow.ExibirRegistro e EntradaItemWindow (excluir e liberar o item)
        Entrada valores = EntradasDAO.RecuperarValoresEntrada(EntradasDAO.Recuperar(entrada.CodigoEntrada));
        Assert.Equal(150m, valores.NF.ValorMercadorias);
        Parametros.Configuracao.CRT = 3; // regime normal: o ICMS já está no valor dos produtos, o total é o vNF da nota
        // CRT is set back to 1 in finally so a failed assertion does not leave the changed regime
        // for later tests.
        try { Assert.Equal(150m, EntradasDAO.RecuperarValoresEntrada(EntradasDAO.Recuperar(entrada.CodigoEntrada)).NF.ValorTotal); }
        finally { Parametros.Configuracao.CRT = 1; }
        var item = Assert.Single(EntradasDAO.ListarItens(entrada.CodigoEntrada));
        // The listed item gets its entry reference assigned before the ExcluirItem and LiberarItem
        // calls.
        item.Entrada = entrada;
        Assert.True(EntradasDAO.ExcluirItem(item));
        // With its only item excluded, the entry's goods total drops to 0; releasing the item
        // brings it back to 150.
        Assert.Equal(0m, EntradasDAO.RecuperarValoresEntrada(EntradasDAO.Recuperar(entrada.CodigoEntrada)).NF.ValorMercadorias);
        Assert.True(EntradasDAO.LiberarItem(item));
        Assert.Equal(150m, EntradasDAO.RecuperarValoresEntrada(EntradasDAO.Recuperar(entrada.CodigoEntrada)).NF.ValorMercadorias);
    }

    [Fact]
    public void Plano_de_conta_pai_fica_travado_e_mercadoria_zerada_sai_da_tabela_de_preco()
    {
        // PlanoContaWindow.ExibirRegistro: um plano com filhos não muda de pai
        Assert.True(PlanosContasDAO.Gravar(new PlanoConta { NomePlanoConta = "DESPESAS FIXAS", TipoPlanoConta = PlanoContaMin.Tipo.Despesa }));
        int pai = PlanosContasDAO.Listar().Single(p => p.NomePlanoConta == "DESPESAS FIXAS").CodigoPlanoConta;
        // The plan has no children yet, so VerificarPai returns false; after ALUGUEL is saved
        // under it, it returns true.
        Assert.False(PlanosContasDAO.VerificarPai(pai));
        Assert.True(PlanosContasDAO.Gravar(new PlanoConta { NomePlanoConta = "ALUGUEL", TipoPlanoConta = PlanoContaMin.Tipo.Despesa, PlanoContaPai = new PlanoContaMin { CodigoPlanoConta = pai } }));
        Assert.True(PlanosContasDAO.VerificarPai(pai));

        // TabelaPrecoWindow: ao gravar, a mercadoria com preço e custo zerados é excluída da tabela
        Assert.True(TabelasPrecoDAO.Gravar(new TabelaPreco { NomeTabelaPreco = "GESTAO" }));
        var tabela = new TabelaPreco { CodigoTabelaPreco = TabelasPrecoDAO.ListarMin().Single(t => t.NomeTabelaPreco == "GESTAO").CodigoTabelaPreco };
        // The soft drink enters the new table at 7 and is then zeroed in memory before
        // ExcluirMercadoria.
        Assert.True(TabelasPrecoDAO.GravarMercadoria(tabela, new Mercadoria { CodigoMercadoria = Cadastro.Refri, Preco = 7m }));
        var zerada = TabelasPrecoDAO.ListarMercadorias(tabela.CodigoTabelaPreco).Single(m => m.CodigoMercadoria == Cadastro.Refri);
        zerada.Preco = zerada.PrecoCusto = 0;
        Assert.True(TabelasPrecoDAO.ExcluirMercadoria(tabela, zerada));
        // Looked up with an empty size code, the removed goods comes back with a price of 0.
        Assert.Equal(0m, TabelasPrecoDAO.RecuperarMercadoria(tabela.CodigoTabelaPreco, Cadastro.Refri, "").Preco);
    }

    // EditarPagamentoWindow: só o pagamento trocado muda, na movimentação dele (linhas e movimentações na ordem das movimentações)
    [Fact]
    public void Editar_pagamentos_troca_so_a_forma_da_movimentacao_do_pagamento_trocado()
    {
        // A payment form is created and then found by name to get its code.
        FormasPagamentoDAO.Gravar(new FormaPagamento { NomeFormaPagamento = "PIX EDITAR", TipoFormaPagamentoNF = "17" });
        int pix = FormasPagamentoDAO.Listar().Single(f => f.NomeFormaPagamento == "PIX EDITAR").CodigoFormaPagamento;
        Pedido comanda = AbrirComanda("EDITAR UM PAGAMENTO");
        // The comma is paid with 20 by card and 40 in cash, giving two payments and their cash
        // movements.
        FinalizarComanda(comanda, 0m, Pagamento(Cadastro.Cartao, "Cartão de Crédito", 20m), Pagamento(Cadastro.Dinheiro, "Dinheiro", 40m));
        int saida = UltimaSaida(comanda.CodigoPedido, TipoSaida.Comanda);

        var pagamentos = SaidasDAO.ListarPagamentosPorSaida(saida);
        // Only the in-memory card payment is switched to the new form; the database changes only
        // through the movement updates below.
        pagamentos.Single(p => p.CodigoFormaPagamento == Cadastro.Cartao).CodigoFormaPagamento = pix;
        var movimentacoes = CaixasDAO.ListarMovimentacoesPorSaida(saida);
        // Movements and payments are paired by index, up to the shorter list, so the card movement
        // must be at the same position as the card payment.
        for (int i = 0; i < movimentacoes.Count && i < pagamentos.Count; i++)
        {
            movimentacoes[i].FormaPagamento.CodigoFormaPagamento = pagamentos[i].CodigoFormaPagamento;
            CaixasDAO.AtualizarMovimentacao(movimentacoes[i]);
        }

        // Payments are read again after only movements were updated, and ordered by value to get
        // 20 then 40, expecting the new form on the 20 and cash still on the 40.
        Assert.Equal(new[] { (pix, 20m), (Cadastro.Dinheiro, 40m) }, SaidasDAO.ListarPagamentosPorSaida(saida).Select(p => (p.CodigoFormaPagamento, p.Valor)).OrderBy(p => p.Valor));
    }
}
