/*
 * Exercises the register DAOs against the shared database, and each test takes the same path:
 * build an entity, save it with its Gravar method, take the new key from the connection's
 * auto-increment, read it back through Recuperar or a list, then delete, soft-delete or release
 * it. Before each test the constructor puts user 1 into Parametros.Usuario, and the
 * synchronization and log checks later filter on that same user. Unico adds a random suffix to
 * names so that repeated runs against one database do not clash. Tests that change
 * Parametros.Configuracao or insert fixed keys put things back in finally blocks or closing
 * statements. The Banco collection keeps these tests from running in parallel with the other tests
 * in that collection.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Xunit;

namespace Advanced.Tests;

/// <summary>Each cadastro as its window or the API calls the DAO: record, read back, delete and release.</summary>
[Collection("Banco")]
public class CadastrosTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this runs before every test;
    /// Parametros.Usuario is static shared state, so user 1 stays set for the whole test.
    /// </summary>
    public CadastrosTests()
    {
        Parametros.Usuario = UsuariosDAO.Recuperar(1);
    }

    /// <summary>
    /// Appends the first 8 hex digits of a new GUID ("N" format has no hyphens), so Unico("CAIXA")
    /// gives something like "CAIXA 3f9a01bc" and rows left by earlier runs do not clash by name.
    /// </summary>
    static string Unico(string nome) => $"{nome} {Guid.NewGuid().ToString("N")[..8]}";

    /// <summary>
    /// Asserts that the save succeeded and returns the key the connection just generated. It must
    /// wrap the Gravar call itself, as in Novo(X.Gravar(y)), so that no other insert runs between
    /// the save and the auto-increment read.
    /// </summary>
    static int Novo(bool gravou)
    {
        Assert.True(gravou);
        return Connection.RecuperarAutoIncrement();
    }

    [Fact]
    public void Usuario_com_senha_gravado_excluido_e_liberado()
    {
        // The password is encrypted before saving, and caixa 1 is referenced by its code only; its
        // name comes back on read.
        var usuario = new Usuario { NomeUsuario = Unico("CAIXA"), SenhaUsuario = new Criptografia().Encriptografar("1234"), CaixaPadrao = new CaixaMin { CodigoCaixa = 1 } };
        usuario.CodigoUsuario = Novo(UsuariosDAO.Gravar(usuario));

        var lido = UsuariosDAO.Recuperar(usuario.CodigoUsuario);
        Assert.Equal(usuario.NomeUsuario, lido.NomeUsuario);
        // The stored password round-trips: decrypting what Recuperar returns gives the original
        // 1234.
        Assert.Equal("1234", new Criptografia().Descriptografar(lido.SenhaUsuario));
        // Recuperar fills in the default caixa's name, so this line relies on caixa 1 existing in
        // the database under the name Caixa.
        Assert.Equal("Caixa", lido.CaixaPadrao.NomeCaixa);
        Assert.Contains(UsuariosDAO.ListarMin(), u => u.CodigoUsuario == usuario.CodigoUsuario);

        // Excluir is a soft delete: Recuperar still finds the row with IsExcluido set, while
        // ListarMin leaves it out, and Liberar clears the flag again.
        Assert.True(UsuariosDAO.Excluir(lido));
        Assert.True(UsuariosDAO.Recuperar(usuario.CodigoUsuario).IsExcluido);
        Assert.DoesNotContain(UsuariosDAO.ListarMin(), u => u.CodigoUsuario == usuario.CodigoUsuario);
        Assert.True(UsuariosDAO.Liberar(lido));
        Assert.False(UsuariosDAO.Recuperar(usuario.CodigoUsuario).IsExcluido);
    }

    [Fact]
    public void Entidade_com_endereco_principal()
    {
        // The city is afterwards looked up by its IBGE code rather than through Novo.
        Assert.True(CidadesDAO.Gravar(new Cidade { NomeCidade = "Vitória", Estado = "ES", CodigoIBGE = 3205309 }));
        var cidade = CidadesDAO.RecuperarMinPorCodigoIBGE(3205309);

        var entidade = new Entidade { NomeEntidade = Unico("Cliente"), TipoEntidade = Entidade.Tipo.Cliente, Celular = "27999990000" };
        // The entity is saved first because the address points back to it through Entidade, and
        // the address must exist before it can be made the principal one.
        entidade.CodigoEntidade = Novo(EntidadesDAO.Gravar(entidade));
        entidade.Endereco = new Endereco { NomeEndereco = "Rua Sete", Numero = "10", Bairro = "Centro", Cidade = cidade, Entidade = entidade };
        entidade.Endereco.CodigoEndereco = Novo(EnderecosDAO.Gravar(entidade.Endereco));
        Assert.True(EntidadesDAO.DefinirEnderecoPrincipalEntidade(entidade));

        var lida = EntidadesDAO.Recuperar(entidade.CodigoEntidade);
        Assert.Equal(entidade.NomeEntidade, lida.NomeEntidade);
        // The test never sets DataCadastro, so a value other than the default shows that the save
        // filled it in.
        Assert.NotEqual(DateTime.MinValue, lida.DataCadastro);
        var endereco = Assert.Single(EnderecosDAO.ListarPorEntidade(lida));
        Assert.True(endereco.isPrincipal);
        Assert.Equal("Vitória", endereco.Cidade.NomeCidade);
        // BairroPrincipal in the short list comes from the principal address set above.
        Assert.Equal("Centro", EntidadesDAO.ListarMin(0).Single(e => e.CodigoEntidade == entidade.CodigoEntidade).BairroPrincipal);

        Assert.True(EnderecosDAO.Excluir(endereco));
        Assert.Empty(EnderecosDAO.ListarPorEntidade(lida));
    }

    [Fact]
    public void Entidade_com_cpf_ja_cadastrado_nao_e_gravada()
    {
        var primeira = new Entidade { NomeEntidade = Unico("Fornecedor"), CpfCnpj = "11222333000181", TipoEntidade = Entidade.Tipo.Fornecedor };
        Assert.True(EntidadesDAO.Gravar(primeira));

        // Both entities carry the same CNPJ; the second Gravar returns false, and the count query
        // shows that only one row holds it.
        var segunda = new Entidade { NomeEntidade = Unico("Outro"), CpfCnpj = "11222333000181", TipoEntidade = Entidade.Tipo.Fornecedor };
        Assert.False(EntidadesDAO.Gravar(segunda));
        Assert.Equal(1, Convert.ToInt32(DatabaseFixture.Scalar("SELECT COUNT(*) FROM Entidades WHERE CpfCnpj = '11222333000181'")));
    }

    [Fact]
    public void Tamanho_da_categoria_passa_as_suas_mercadorias()
    {
        var categoria = new Categoria { NomeCategoria = Unico("Pizzas") };
        categoria.CodigoCategoria = Novo(CategoriasDAO.Gravar(categoria));
        var mercadoria = new Mercadoria { NomeMercadoria = Unico("Calabresa"), Categoria = categoria };
        mercadoria.CodigoMercadoria = Novo(MercadoriasDAO.Gravar(mercadoria));

        // The size is attached to the category, not to the mercadoria, yet the mercadoria's size
        // list shows it, so a category size reaches the mercadorias filed under that category.
        var tamanho = new Mercadoria.Tamanho { CodigoTamanho = "G", Indice = 1 };
        Assert.True(CategoriasDAO.GravarCategoriaTamanho(categoria, tamanho));
        Assert.Equal("G", Assert.Single(CategoriasDAO.ListarTamanhosPorCategoria(categoria)).CodigoTamanho);
        Assert.Equal("G", Assert.Single(MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria)).CodigoTamanho);

        // Removing the category size is a soft delete: the single row stays listed for both the
        // category and the mercadoria with IsExcluido set, and Liberar clears it.
        Assert.True(CategoriasDAO.ExcluirCategoriaTamanho(categoria, tamanho));
        Assert.True(Assert.Single(CategoriasDAO.ListarTamanhosPorCategoria(categoria)).IsExcluido);
        Assert.True(Assert.Single(MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria)).IsExcluido);

        Assert.True(CategoriasDAO.LiberarCategoriaTamanho(categoria, tamanho));
        Assert.False(Assert.Single(MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria)).IsExcluido);
        Assert.Contains(CategoriasDAO.Listar(), c => c.CodigoCategoria == categoria.CodigoCategoria);
    }

    [Fact]
    public void Mercadoria_com_tamanho_preco_e_estoque()
    {
        var mercadoria = new Mercadoria { NomeMercadoria = Unico("Refrigerante"), CodigoPesquisa = "77", CodigoBarra = "7891000100103", isControlarEstoque = true };
        mercadoria.CodigoMercadoria = Novo(MercadoriasDAO.Gravar(mercadoria));

        var tamanho = new Mercadoria.Tamanho { CodigoTamanho = "2L", Indice = 1 };
        // One stock row is written for the 2L size and another with an empty size, the same
        // empty-size key that the stock UPDATE in the recipe test uses.
        Assert.True(MercadoriasDAO.GravarEstoque(new MercadoriaEstoque { RegistroMercadoria = mercadoria.CodigoMercadoria, RegistroTamanho = tamanho.CodigoTamanho }));
        Assert.True(MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, tamanho));
        Assert.True(MercadoriasDAO.GravarEstoque(new MercadoriaEstoque { RegistroMercadoria = mercadoria.CodigoMercadoria, RegistroTamanho = "" }));
        mercadoria.TamanhoPadrao = tamanho;
        mercadoria.Preco = 9.5m;
        // Price table 1 receives 9.5 with 2L as the default size, and both are read back below
        // through ListarPrecosPorMercadoria.
        Assert.True(TabelasPrecoDAO.GravarMercadoria(new TabelaPreco { CodigoTabelaPreco = 1 }, mercadoria));

        var lida = MercadoriasDAO.Recuperar(mercadoria.CodigoMercadoria.ToString());
        Assert.Equal(mercadoria.NomeMercadoria, lida.NomeMercadoria);
        Assert.True(lida.isControlarEstoque);
        // The PDV lookups find the same mercadoria by barcode and by search code.
        Assert.Equal(lida.CodigoMercadoria, MercadoriasDAO.RecuperarPDV("7891000100103").CodigoMercadoria);
        Assert.Equal(lida.CodigoMercadoria, MercadoriasDAO.RecuperarPDVCodigoPesquisa("77").CodigoMercadoria);
        Assert.Equal("2L", Assert.Single(MercadoriasDAO.ListarTamanhosPorMercadoria(lida.CodigoMercadoria)).CodigoTamanho);
        var preco = Assert.Single(MercadoriasDAO.ListarPrecosPorMercadoria(lida.CodigoMercadoria, false), p => p.TabelaPreco.CodigoTabelaPreco == 1);
        Assert.Equal(9.5m, preco.Preco);
        Assert.Equal("2L", preco.TamanhoPadrao.CodigoTamanho);
        // Nothing was moved into stock, so the 2L stock reads 0.
        Assert.Equal(0m, MercadoriasDAO.RecuperarEstoquePorMercadoria(lida.CodigoMercadoria, "2L"));
    }

    [Fact]
    public void Ficha_tecnica_e_estoque_previsto()
    {
        var insumo = new Mercadoria { NomeMercadoria = Unico("Queijo"), isInsumo = true };
        insumo.CodigoMercadoria = Novo(MercadoriasDAO.Gravar(insumo));
        var lanche = new Mercadoria { NomeMercadoria = Unico("Misto") };
        lanche.CodigoMercadoria = Novo(MercadoriasDAO.Gravar(lanche));

        // The recipe entry says each Misto uses 0.2 of the Queijo insumo; it is listed with the
        // insumo's name and quantity, and removed again below.
        Assert.True(MercadoriasDAO.GravarMercadoriaInsumo(lanche.CodigoMercadoria, new Mercadoria { CodigoMercadoria = insumo.CodigoMercadoria, Quantidade = 0.2m }));
        var ficha = Assert.Single(MercadoriasDAO.ListarFichaTecnicaPorMercadoria(lanche.CodigoMercadoria, ""));
        Assert.Equal(insumo.NomeMercadoria, ficha.NomeMercadoria);
        Assert.Equal(0.2m, ficha.Quantidade);
        Assert.Contains(MercadoriasDAO.ListarInsumos(), m => m.CodigoMercadoria == insumo.CodigoMercadoria);
        Assert.True(MercadoriasDAO.ExcluirMercadoriaInsumo(lanche.CodigoMercadoria, new Mercadoria { CodigoMercadoria = insumo.CodigoMercadoria }));
        Assert.Empty(MercadoriasDAO.ListarFichaTecnicaPorMercadoria(lanche.CodigoMercadoria, ""));

        // estoque 10 menos 3 lançados numa comanda ainda aberta
        Connection.ExecutarComando($"UPDATE MercadoriasEstoque SET Estoque = 10 WHERE RegistroMercadoria = {lanche.CodigoMercadoria} AND RegistroTamanho = ''");
        // The comanda uses the fixed code 9001, so the DELETE at the end removes it and lets the
        // next run insert the same code.
        Connection.ExecutarComando($"INSERT INTO Comandas (CodigoComanda, RegistroSaida) VALUES (9001, 0)");
        Connection.ExecutarComando($"INSERT INTO ComandasItens (RegistroComanda, RegistroMercadoria, RegistroTamanho, Quantidade) VALUES (9001, {lanche.CodigoMercadoria}, '', 3)");
        // The stored stock gives 10, while the forecast subtracts the 3 units in the open comanda:
        // 10 - 3 = 7.
        Assert.Equal(10m, MercadoriasDAO.RecuperarEstoquePorMercadoria(lanche.CodigoMercadoria));
        Assert.Equal(7m, MercadoriasDAO.RecuperarEstoquePrevisaoPorMercadoria(lanche.CodigoMercadoria));
        Connection.ExecutarComando("DELETE FROM ComandasItens WHERE RegistroComanda = 9001; DELETE FROM Comandas WHERE CodigoComanda = 9001");
    }

    [Fact]
    public void Tipo_de_complemento_com_complementos_na_mercadoria()
    {
        var tipo = new TipoComplemento { NomeTipoComplemento = Unico("Molhos"), QuantidadeMaximaComplementos = 2 };
        tipo.CodigoTipoComplemento = Novo(TiposComplementosDAO.Gravar(tipo));
        var complemento = new Complemento { NomeComplemento = "Barbecue", ValorComplemento = 1.5m, TipoComplemento = tipo };
        complemento.CodigoComplemento = Novo(ComplementosDAO.Gravar(complemento));

        var lido = ComplementosDAO.Recuperar(complemento.CodigoComplemento);
        Assert.Equal(1.5m, lido.ValorComplemento);
        Assert.Equal(tipo.CodigoTipoComplemento, lido.TipoComplemento.CodigoTipoComplemento);
        Assert.Contains(TiposComplementosDAO.ListarMin(), t => t.CodigoTipoComplemento == tipo.CodigoTipoComplemento);

        var mercadoria = new Mercadoria { NomeMercadoria = Unico("Hamburguer") };
        mercadoria.CodigoMercadoria = Novo(MercadoriasDAO.Gravar(mercadoria));
        // The mercadoria is linked to the complement type, with an empty size, and
        // ListarComplementosPorMercadoria reports that type's name in Tipo.
        Assert.True(MercadoriasDAO.GravarComplemento(mercadoria.CodigoMercadoria, "", tipo.CodigoTipoComplemento));
        Assert.Equal(tipo.NomeTipoComplemento, Assert.Single(MercadoriasDAO.ListarComplementosPorMercadoria(mercadoria.CodigoMercadoria, "")).Tipo);
        Assert.True(MercadoriasDAO.ExcluirComplemento(mercadoria.CodigoMercadoria, tipo.CodigoTipoComplemento, ""));
        Assert.Empty(MercadoriasDAO.ListarComplementosPorMercadoria(mercadoria.CodigoMercadoria, ""));
    }

    [Fact]
    public void Observacao_gravada_na_mercadoria()
    {
        var observacao = new Observacao { NomeObservacao = Unico("Sem cebola"), isComercializavelCliente = true };
        observacao.CodigoObservacao = Novo(ObservacoesDAO.Gravar(observacao));

        var lida = ObservacoesDAO.Recuperar(observacao.CodigoObservacao);
        Assert.Equal(observacao.NomeObservacao, lida.NomeObservacao);
        Assert.True(lida.isComercializavelCliente);

        var mercadoria = new Mercadoria { NomeMercadoria = Unico("Pastel") };
        mercadoria.CodigoMercadoria = Novo(MercadoriasDAO.Gravar(mercadoria));
        // The empty string is the size argument, and listing with the same empty size returns the
        // observation's name.
        Assert.True(MercadoriasDAO.GravarOberservacao(mercadoria.CodigoMercadoria, "", observacao.CodigoObservacao));
        Assert.Equal(observacao.NomeObservacao, Assert.Single(MercadoriasDAO.ListarObservacoesPorMercadoria(mercadoria.CodigoMercadoria, "")).Observacao);
    }

    [Fact]
    public void Promocao_vale_somente_nos_dias_marcados()
    {
        var mercadoria = new Mercadoria { NomeMercadoria = Unico("Chopp") };
        mercadoria.CodigoMercadoria = Novo(MercadoriasDAO.Gravar(mercadoria));
        var promocao = new Promocao { Descricao = Unico("2 por 10"), Quantidade = 2, Preco = 10 };
        promocao.CodigoPromocao = Novo(PromocoesDAO.Gravar(promocao));
        PromocoesDAO.GravarMercadoriasEmPromocao(promocao.CodigoPromocao, new[] { new PromocaoMercadoria { Mercadoria = mercadoria, RegistroTamanho = "" } });

        // RecuperarDiaAtual gives today's weekday number. Saving only (hoje + 1) % 7 (so 6 becomes
        // 0) leaves the promotion inactive today, and Recuperar then returns a promotion with code
        // 0.
        int hoje = HorariosFuncionamentoDAO.RecuperarDiaAtual();
        Assert.True(PromocoesDAO.GravarDiasSemana(promocao, new List<DiaSemana> { new() { CodigoDiaSemana = (hoje + 1) % 7 } }));
        Assert.Equal(0, PromocoesDAO.Recuperar(mercadoria.CodigoMercadoria, "").CodigoPromocao);

        // DayOfWeek cast to int runs from Sunday 0 to Saturday 6; once today's number is saved,
        // the promotion is found.
        Assert.True(PromocoesDAO.GravarDiasSemana(promocao, new List<DiaSemana> { new() { CodigoDiaSemana = (int)DateTime.Today.DayOfWeek } }));
        var lida = PromocoesDAO.Recuperar(mercadoria.CodigoMercadoria, "");
        Assert.Equal(promocao.CodigoPromocao, lida.CodigoPromocao);
        Assert.Equal(mercadoria.CodigoMercadoria, Assert.Single(lida.Mercadorias).Mercadoria.CodigoMercadoria);

        // um horário que passa da meia-noite e ainda não terminou segue no dia de ontem (falha só entre 23:58 e 00:00)
        var horarios = Parametros.Configuracao.HorariosFuncionamento;
        // Every day opens at 23:59 and closes at 23:58, so at nearly any time the current shift
        // began the day before, and the expected day is (today + 6) % 7, e.g. Sunday 0 gives 6.
        // The finally block puts the original list back because Parametros.Configuracao is shared
        // by later tests.
        Parametros.Configuracao.HorariosFuncionamento = Enumerable.Range(0, 7)
            .Select(d => new HorarioFuncionamento { DiaSemana = new DiaSemana { CodigoDiaSemana = d }, HoraInicio = "23:59", HoraTermino = "23:58" }).ToList();
        try { Assert.Equal(((int)DateTime.Today.DayOfWeek + 6) % 7, HorariosFuncionamentoDAO.RecuperarDiaAtual()); }
        finally { Parametros.Configuracao.HorariosFuncionamento = horarios; }

        Assert.True(PromocoesDAO.Excluir(lida));
        Assert.Equal(0, PromocoesDAO.Recuperar(mercadoria.CodigoMercadoria, "").CodigoPromocao);
    }

    [Fact]
    public void Gravacao_registra_log_e_sincronizacao_por_usuario()
    {
        var categoria = new Categoria { NomeCategoria = Unico("Bebidas") };
        categoria.CodigoCategoria = Novo(CategoriasDAO.Gravar(categoria));
        // Clearing the sync records for user 1 and this table first means the record checked below
        // comes only from the update that follows.
        Connection.LimparTabelaRegistroSincronizacao(1, CategoriasDAO.NomeTabela);

        categoria.NomeCategoria = Unico("Drinks");
        // This category already has a code, so saving it again is an update, which is why the log
        // event below is Alteração.
        Assert.True(CategoriasDAO.Gravar(categoria));

        // Registros holds codes wrapped in dots, so code 57 is searched as .57. and cannot match
        // 157 or 570.
        Assert.Contains($".{categoria.CodigoCategoria}.", Convert.ToString(DatabaseFixture.Scalar(
            $"SELECT Registros FROM RegistrosSincronizacao WHERE RegistroUsuario = 1 AND NomeTabela = '{CategoriasDAO.NomeTabela}'")));
        // The log is filtered from today to tomorrow, by table and by user 1, and matched on the
        // primary key as text.
        var log = LogSQLDAO.Listar(DateTime.Today, DateTime.Today.AddDays(1), CategoriasDAO.NomeTabela, 1).First(l => l.PrimaryKey == categoria.CodigoCategoria.ToString());
        Assert.Equal(LogSQL.TipoEvento.Alteração, log.TipoEventoLog);
        Assert.Contains(categoria.NomeCategoria, log.Observacao2);

        // Clearing again returns an empty string, and the list for the same user and table is
        // empty afterwards.
        Assert.Equal(string.Empty, Connection.LimparTabelaRegistroSincronizacao(1, CategoriasDAO.NomeTabela));
        Assert.Equal(string.Empty, Connection.ListarRegistrosSincronizacao(1, CategoriasDAO.NomeTabela).Item1);
    }
    [Fact]
    public void Configuracao_grava_licenca_e_permissoes_cifradas_e_libera_os_recursos()
    {
        // Recuperar replaces Parametros.Configuracao, so the original object is kept to be put
        // back in finally.
        var original = Parametros.Configuracao;
        var licenca = DatabaseFixture.Scalar("SELECT DataExpiracaoLicenca FROM Configuracoes"); // restored as stored, so no licence is left behind
        try
        {
            ConfiguracoesDAO.Recuperar();
            var conf = Parametros.Configuracao;
            conf.NomeCliente = string.Empty;
            // An empty NomeCliente makes Gravar throw InvalidOperationException instead of
            // returning false.
            Assert.Throws<InvalidOperationException>(() => ConfiguracoesDAO.Gravar());

            conf.NomeCliente = conf.NomeLicenciado = conf.RazaoSocial = "RESTAURANTE TESTE";
            conf.CidadePadrao = new Cidade { CodigoCidade = 1 };
            // An expiry 10 days ahead makes QuantidadeDiasLicenca equal 10 after the next
            // Recuperar.
            conf.DataExpiracaoLicenca = DateTime.Today.AddDays(10).ToString();
            conf.Permissoes = "Fiscal;Garcom";
            Assert.True(ConfiguracoesDAO.Gravar());
            // The raw column does not contain the word Fiscal, so the permissions are not stored
            // as plain text, yet Recuperar turns them back into the flags checked below.
            Assert.DoesNotContain("Fiscal", Convert.ToString(DatabaseFixture.Scalar("SELECT Permissoes FROM Configuracoes")));

            ConfiguracoesDAO.Recuperar();
            Assert.Equal(10, Parametros.QuantidadeDiasLicenca);
            Assert.Equal("RESTAURANTE TESTE", Parametros.Configuracao.RazaoSocial);
            // Fiscal and Garcom in the list set the two matching flags, and a permission that is
            // not listed stays false.
            Assert.True(Parametros.Configuracao.isPodeUtilizarFiscal);
            Assert.True(Parametros.Configuracao.IsPodeUtilizarComandaGarcom);
            Assert.False(Parametros.Configuracao.IsPodeUtilizarVellaVik);
        }
        finally
        {
            // Even when an assertion failed, this resets the permissions and writes back the
            // stored expiry, quoted when the column held a string and NULL otherwise.
            Connection.ExecutarComando($"UPDATE Configuracoes SET Permissoes = '', DataExpiracaoLicenca = {(licenca is string texto ? $"'{texto}'" : "NULL")}");
            Parametros.Configuracao = original;
        }
    }
}
