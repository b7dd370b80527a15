/*
 * Exercises the data-access classes against the shared test database, calling them the way the
 * desktop registration windows do, with one xUnit test per window flow. Every test belongs to the
 * Banco collection, so the database fixture has built the schema before any test runs, and tests
 * run one at a time over the same accumulated data. Records get random name suffixes from Unico
 * and their new keys from Novo, which reads the auto-increment straight after a successful save,
 * so tests can find their own rows among those left by other tests and earlier runs. Two tests
 * load window XAML files from the source tree to check that the combo item order matches the enum
 * values the DAOs store and return.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Xunit;

namespace Advanced.Tests;

/// <summary>Chamadas aos DAOs como as janelas de cadastros as fazem (categorias, grupos, ordem, vínculos, impressoras, mercadorias, usuários, listas).</summary>
[Collection("Banco")]
public class DesktopCadastrosTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with user 1 in the global
    /// Parametros.Usuario. The operation test expects this user as the one who inactivated a
    /// record, and the favorite test swaps it for a while.
    /// </summary>
    public DesktopCadastrosTests() => Parametros.Usuario = UsuariosDAO.Recuperar(1);

    /// <summary>
    /// Appends the first six characters of a dashless GUID, so Unico("Cat") gives something like
    /// "Cat 3f9a1c". Tests that later pick a row with Single by name rely on these names not
    /// repeating across runs against the same database.
    /// </summary>
    static string Unico(string nome) => $"{nome} {Guid.NewGuid().ToString("N")[..6]}";

    /// <summary>
    /// Fails the test when the save returned false. Otherwise it reads the auto-increment and
    /// returns it as the new record's key; every caller passes the Gravar result straight in, so
    /// the read comes right after that insert.
    /// </summary>
    static int Novo(bool gravou)
    {
        Assert.True(gravou);
        return Connection.RecuperarAutoIncrement();
    }

    /// <summary>
    /// Stores the returned key in the object, so a later call that takes the object updates this
    /// row, as the group test does when it saves the category again with RegistroGrupo set.
    /// </summary>
    static Categoria NovaCategoria(TipoCobrancaMercadoriasAdicionais cobranca = TipoCobrancaMercadoriasAdicionais.Soma)
    {
        var categoria = new Categoria { NomeCategoria = Unico("Cat"), TipoCobrancaMercadoriasAdicionais = cobranca };
        categoria.CodigoCategoria = Novo(CategoriasDAO.Gravar(categoria));
        return categoria;
    }

    /// <summary>
    /// With the default, the nested Categoria carries code 0. Tests that depend on category-driven
    /// behaviour pass a code obtained from NovaCategoria.
    /// </summary>
    static Mercadoria NovaMercadoria(int categoria = 0)
    {
        var mercadoria = new Mercadoria { NomeMercadoria = Unico("Merc"), Categoria = new Categoria { CodigoCategoria = categoria } };
        mercadoria.CodigoMercadoria = Novo(MercadoriasDAO.Gravar(mercadoria));
        return mercadoria;
    }

    [Fact]
    public void Grupo_da_GrupoWindow_escolhido_na_categoria_so_aceita_o_mesmo_tipo_de_cobranca()
    {
        // GrupoWindow.GravarRegistro
        var grupo = new CategoriaGrupo { NomeGrupo = Unico("Pizzas"), TipoCobranca = TipoCobrancaMercadoriasAdicionais.Maior, QuantidadeMaximaAdicional = 2 };
        // The group uses charge type Maior with at most 2 additionals. The category saved into it
        // below uses the same charge type, which the test name gives as the window's rule.
        grupo.CodigoGrupo = Novo(CategoriasDAO.GravarGrupo(grupo));

        // CategoriaWindow: ExibirRegistro, cboGrupo e ValidarTipoCobrancaGrupo
        Assert.Contains(CategoriasDAO.ListarGrupos(), g => g.CodigoGrupo == grupo.CodigoGrupo && g.NomeGrupo == grupo.NomeGrupo);
        Assert.Equal(TipoCobrancaMercadoriasAdicionais.Maior, CategoriasDAO.ObterGrupoPorCodigo(grupo.CodigoGrupo).TipoCobranca);
        // A new group lists no categories, which also shows that the listing is filtered by group
        // code rather than returning every category.
        Assert.Empty(CategoriasDAO.ListarCategoriasPorGrupo(grupo.CodigoGrupo));
        var categoria = NovaCategoria(TipoCobrancaMercadoriasAdicionais.Maior);
        categoria.RegistroGrupo = grupo.CodigoGrupo;
        Assert.True(CategoriasDAO.Gravar(categoria));
        var doGrupo = Assert.Single(CategoriasDAO.ListarCategoriasPorGrupo(grupo.CodigoGrupo));
        Assert.Equal(TipoCobrancaMercadoriasAdicionais.Maior, doGrupo.TipoCobrancaMercadoriasAdicionais);
        // Group code 0 returns an empty list, even though other tests create categories without
        // setting a group.
        Assert.Empty(CategoriasDAO.ListarCategoriasPorGrupo(0));
    }

    [Fact]
    public void Categoria_inativada_sai_das_listas_de_escolha_e_a_ordem_de_exibicao_e_gravada()
    {
        var categoria = NovaCategoria();
        // Excluir inactivates rather than deletes. The row stays in Listar with DataHoraExclusao
        // set, while ListarMin, the source for pick lists, leaves it out.
        Assert.True(CategoriasDAO.Excluir(categoria));
        Assert.DoesNotContain(CategoriasDAO.ListarMin(), c => c.CodigoCategoria == categoria.CodigoCategoria);
        Assert.NotEqual(DateTime.MinValue, CategoriasDAO.Listar().Single(c => c.CodigoCategoria == categoria.CodigoCategoria).DataHoraExclusao);

        // OrdemExibicaoWindow.GravarRegistros: só a ordem muda
        Assert.True(CategoriasDAO.GravarOrdemExibicao(new Categoria { CodigoCategoria = categoria.CodigoCategoria, NomeCategoria = "x", OrdemExibicao = 7 }));
        // The name "x" sent with the new order is not written: the reread category keeps its
        // original name and only OrdemExibicao becomes 7.
        var lida = CategoriasDAO.Recuperar(categoria.CodigoCategoria);
        Assert.Equal((7, categoria.NomeCategoria), (lida.OrdemExibicao, lida.NomeCategoria));
        var tipo = new TipoComplemento { NomeTipoComplemento = Unico("Molhos") };
        tipo.CodigoTipoComplemento = Novo(TiposComplementosDAO.Gravar(tipo));
        // Complement types get the same order-only save, with just the code and order 3 filled in.
        Assert.True(TiposComplementosDAO.GravarOrdemExibicao(new TipoComplemento { CodigoTipoComplemento = tipo.CodigoTipoComplemento, OrdemExibicao = 3 }));
        Assert.Equal(3, TiposComplementosDAO.Listar().Single(t => t.CodigoTipoComplemento == tipo.CodigoTipoComplemento).OrdemExibicao);
    }

    [Fact]
    public void Tipo_de_complemento_e_observacao_vinculados_as_categorias_marcadas()
    {
        var marcada = NovaCategoria();
        var outra = NovaCategoria();
        var tipo = new TipoComplemento { NomeTipoComplemento = Unico("Bordas") };
        tipo.CodigoTipoComplemento = Novo(TiposComplementosDAO.Gravar(tipo));

        // TipoComplementoWindow: lista com IsMarcado, grava as marcadas
        var categorias = CategoriasDAO.ListarCategoriasTiposComplementos(0);
        // Type code 0 lists every category unmarked. The window marks rows in memory and sends
        // only the marked ones to the save call.
        Assert.DoesNotContain(categorias, c => c.IsMarcado);
        categorias.Single(c => c.CodigoCategoria == marcada.CodigoCategoria).IsMarcado = true;
        Assert.True(CategoriasDAO.GravarCategoriasTiposComplementos(categorias.Where(c => c.IsMarcado).ToList(), tipo.CodigoTipoComplemento));
        var vinculo = CategoriasDAO.ListarCategoriasTiposComplementos(tipo.CodigoTipoComplemento);
        Assert.True(vinculo.Single(c => c.CodigoCategoria == marcada.CodigoCategoria).IsMarcado);
        Assert.False(vinculo.Single(c => c.CodigoCategoria == outra.CodigoCategoria).IsMarcado);
        // Saving an empty list returns false, yet afterwards no category is linked to this type
        // any more. The earlier link is gone even though the call reports failure.
        Assert.False(CategoriasDAO.GravarCategoriasTiposComplementos(new List<Categoria>(), tipo.CodigoTipoComplemento));
        Assert.DoesNotContain(CategoriasDAO.ListarCategoriasTiposComplementos(tipo.CodigoTipoComplemento), c => c.IsMarcado);

        // ObservacaoWindow
        var observacao = new Observacao { NomeObservacao = Unico("Sem sal") };
        observacao.CodigoObservacao = Novo(ObservacoesDAO.Gravar(observacao));
        Assert.True(CategoriasDAO.GravarCategoriasObservacoes(new List<Categoria> { outra }, observacao.CodigoObservacao));
        var observacoes = CategoriasDAO.ListarCategoriasObservacoes(observacao.CodigoObservacao);
        // Only the category passed in ends up marked for the observation, and the category marked
        // for the complement type stays unmarked here.
        Assert.Equal(new[] { outra.CodigoCategoria }, observacoes.Where(c => c.IsMarcado).Select(c => c.CodigoCategoria));
        Assert.Contains(ObservacoesDAO.Listar(), o => o.CodigoObservacao == observacao.CodigoObservacao);
    }

    [Fact]
    public void Impressora_da_ImpressoraWindow_serve_as_categorias_e_os_usuarios_marcados()
    {
        var impressora = new Impressora { NomeImpressora = Unico("Bar"), IP = "127.0.0.1" };
        impressora.CodigoImpressora = Novo(ImpressorasDAO.Gravar(impressora));
        var categoria = NovaCategoria();

        // Comanda and delivery links are separate lists for the same printer. Each list is read,
        // one category is marked, and the whole list is written back, as the window does.
        var comandas = CategoriasDAO.ListarCategoriasComandasImpressoras(impressora.CodigoImpressora);
        comandas.Single(c => c.CodigoCategoria == categoria.CodigoCategoria).IsMarcado = true;
        Assert.True(CategoriasDAO.GravarCategoriasComandasImpressoras(comandas, impressora.CodigoImpressora));
        var deliverys = CategoriasDAO.ListarCategoriasDeliverysImpressoras(impressora.CodigoImpressora);
        deliverys.Single(c => c.CodigoCategoria == categoria.CodigoCategoria).IsMarcado = true;
        Assert.True(CategoriasDAO.GravarCategoriasDeliverysImpressoras(deliverys, impressora.CodigoImpressora));
        Assert.Equal(new[] { categoria.CodigoCategoria }, CategoriasDAO.ListarCategoriasComandasImpressoras(impressora.CodigoImpressora).Where(c => c.IsMarcado).Select(c => c.CodigoCategoria));
        Assert.Equal(new[] { categoria.CodigoCategoria }, CategoriasDAO.ListarCategoriasDeliverysImpressoras(impressora.CodigoImpressora).Where(c => c.IsMarcado).Select(c => c.CodigoCategoria));

        // desmarcada, a categoria deixa esta impressora
        comandas.ForEach(c => c.IsMarcado = false);
        // Writing the full list back with every row unmarked removes the earlier link, so the save
        // sets the printer's categories to the marked rows instead of only adding them.
        Assert.True(CategoriasDAO.GravarCategoriasComandasImpressoras(comandas, impressora.CodigoImpressora));
        Assert.DoesNotContain(CategoriasDAO.ListarCategoriasComandasImpressoras(impressora.CodigoImpressora), c => c.IsMarcado);

        var usuarios = UsuariosDAO.ListarUsuariosImpressorasTicket(impressora.CodigoImpressora);
        usuarios.Single(u => u.CodigoUsuario == 1).IsMarcado = true;
        Assert.True(UsuariosDAO.GravarUsuariosImpressorasTicket(usuarios, impressora.CodigoImpressora));
        Assert.True(UsuariosDAO.ListarUsuariosImpressorasTicket(impressora.CodigoImpressora).Single(u => u.CodigoUsuario == 1).IsMarcado);
        // Printer code 0 shows user 1 unmarked, so the ticket mark saved above belongs to this
        // printer's code only.
        Assert.False(UsuariosDAO.ListarUsuariosImpressorasTicket(0).Single(u => u.CodigoUsuario == 1).IsMarcado);
    }

    [Fact]
    public void Mercadoria_recebe_o_fiscal_da_categoria_e_tem_tamanho_e_observacao_removidos()
    {
        var categoria = NovaCategoria();
        var mercadoria = NovaMercadoria(categoria.CodigoCategoria);

        // CategoriaWindow.btnAtualizarFiscalMercadoria_Click
        var daCategoria = Assert.Single(MercadoriasDAO.ListarMinPorCategoria(categoria));
        // The fiscal values come from a category object built here, not from the saved category.
        // They are written to the one merchandise listed for the real category, and rereading it
        // returns all five values.
        Assert.True(MercadoriasDAO.GravarConfiguracoesFiscais(daCategoria.CodigoMercadoria,
            new Categoria { CodigoCategoria = categoria.CodigoCategoria, OrigemMercadoria = 2, TipoMercadoria = 4, NCM = "22021000", CEST = "0300700", isBloquearEmissaoNFCe = true }));
        var lida = MercadoriasDAO.Recuperar(mercadoria.CodigoMercadoria.ToString());
        Assert.Equal((2, 4, "22021000", "0300700", true), (lida.OrigemMercadoria, lida.TipoMercadoria, lida.NCM, lida.CEST, lida.isBloquearEmissaoNFCe));
        // A merchandise saved without an image returns an empty string, not null.
        Assert.Equal(string.Empty, MercadoriasDAO.RecuperarImagem(mercadoria.CodigoMercadoria));

        // btnExcluirTamanho / btnLiberarTamanho
        var tamanho = new Mercadoria.Tamanho { CodigoTamanho = "G", Indice = 5 };
        Assert.True(MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, tamanho));
        // Excluir on a size sets IsExcluido instead of removing the row, and Liberar clears it.
        // The listing keeps exactly one row for G through both calls.
        Assert.True(MercadoriasDAO.ExcluirMercadoriaTamanho(mercadoria, tamanho));
        Assert.True(Assert.Single(MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria)).IsExcluido);
        Assert.True(MercadoriasDAO.LiberarMercadoriaTamanho(mercadoria, tamanho));
        Assert.False(Assert.Single(MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria)).IsExcluido);

        // btnExcluirObs_Click
        var observacao = new Observacao { NomeObservacao = Unico("Bem passado") };
        observacao.CodigoObservacao = Novo(ObservacoesDAO.Gravar(observacao));
        // Linking and removing both take the size code G. After removal, the observation list for
        // that merchandise and size is empty.
        Assert.True(MercadoriasDAO.GravarOberservacao(mercadoria.CodigoMercadoria, "G", observacao.CodigoObservacao));
        Assert.True(MercadoriasDAO.ExcluirObservacao(mercadoria.CodigoMercadoria, observacao.CodigoObservacao, "G"));
        Assert.Empty(MercadoriasDAO.ListarObservacoesPorMercadoria(mercadoria.CodigoMercadoria, "G"));
    }

    [Fact]
    public void Ajuste_de_estoque_da_MercadoriaWindow_gera_a_entrada_listada_na_aba_de_estoque()
    {
        var mercadoria = NovaMercadoria();
        // An initial stock row of 0 for the sizeless entry (empty size code) matches the window's
        // case of desired stock 5 against current stock 0.
        MercadoriasDAO.GravarEstoque(new MercadoriaEstoque { RegistroMercadoria = mercadoria.CodigoMercadoria, RegistroTamanho = "", Estoque = 0 });

        // btnAlterarEstoque_Click: estoque desejado 5 > atual 0
        var entrada = new Entrada { DataHoraEntrada = DateTime.Now, Observacao = "Ajuste de Estoque.", Operacao = Parametros.Configuracao.OperacaoPadraoCompra };
        entrada.CodigoEntrada = Novo(EntradasDAO.Gravar(entrada, true));
        // Quantity 5 is the difference 5 − 0 between desired and current stock, at price 2, saved
        // on the entry just created.
        Assert.True(EntradasDAO.GravarItem(new Entrada.Item { Entrada = entrada, Mercadoria = new Mercadoria { CodigoMercadoria = mercadoria.CodigoMercadoria }, RegistroTamanho = "", Quantidade = 5, Preco = 2 }, true));

        var movimento = Assert.Single(MercadoriasDAO.ListarMovimentacoesEstoquePorMercadoria(mercadoria.CodigoMercadoria));
        // The entry gives exactly one movement row. The assert expects Tipo 1, the entry's code in
        // RegistroMercadoria and 5 in Estoque, and the merchandise's stock total becomes 5.
        Assert.Equal((1, entrada.CodigoEntrada, 5m), (movimento.Tipo, movimento.RegistroMercadoria, movimento.Estoque));
        Assert.Equal(5m, MercadoriasDAO.RecuperarEstoquePorMercadoria(mercadoria.CodigoMercadoria));

        // btnAtualizarCFOPEntrada_Click
        EntradasDAO.AtualizarCFOPMercadoria(mercadoria.CodigoMercadoria, 1102);
        // CFOP 1102, set for this merchandise's entry items, appears on the same single movement
        // row.
        Assert.Equal(1102, Assert.Single(MercadoriasDAO.ListarMovimentacoesEstoquePorMercadoria(mercadoria.CodigoMercadoria)).CFOP);
    }

    [Fact]
    public void Usuario_novo_recebe_os_menus_favorita_e_ve_o_painel()
    {
        // Default cash register 1 is the one the RegistrosWindow test expects to find named
        // "Caixa".
        var usuario = new Usuario { NomeUsuario = Unico("GARCOM"), SenhaUsuario = "x", CaixaPadrao = new CaixaMin { CodigoCaixa = 1 } };
        usuario.CodigoUsuario = Novo(UsuariosDAO.Gravar(usuario));
        Assert.Contains(UsuariosDAO.Listar(), u => u.CodigoUsuario == usuario.CodigoUsuario);
        // A user with no orders returns an empty string for the last order time.
        Assert.Equal(string.Empty, UsuariosDAO.RecuperarDataHoraUltimoPedido(usuario.CodigoUsuario));

        // UsuarioWindow.GravarRegistro (novo): os menus, sem repetir numa segunda vez
        var menus = Auxiliar.RecuperarMenus();
        Assert.True(PermissoesMenuDAO.GravarSemAlterar(menus, usuario));
        Assert.True(PermissoesMenuDAO.GravarSemAlterar(menus, usuario));
        var permissoes = PermissoesMenuDAO.Listar(usuario);
        // GravarSemAlterar ran twice with the same menus, yet the permission count equals the menu
        // count, so the second call added no duplicate rows.
        Assert.Equal(menus.Count, permissoes.Count);

        // ComplementosObservacoesWindow.btnFavoritar_Click, com o usuário logado
        var original = Parametros.Usuario;
        // Parametros.Usuario is global state read by every test in the collection, so it is
        // restored in finally even when an assertion fails. The favorite is saved while the new
        // user is the logged-in one, as in the window.
        try
        {
            Parametros.Usuario = usuario;
            var menu = permissoes.First();
            menu.isFavorito = true;
            Assert.True(PermissoesMenuDAO.GravarFavorito(menu));
            // The reread row is matched by menu name and module name to check that the favorite
            // flag was stored for this user.
            Assert.True(PermissoesMenuDAO.Listar(usuario).Single(p => p.NomeMenu == menu.NomeMenu && p.NomeModulo == menu.NomeModulo).isFavorito);
        }
        finally
        {
            Parametros.Usuario = original;
        }

        // UsuarioPermissoesWindow.GravarRegistro
        Assert.True(PermissoesMenuDAO.ConcederPermissaoVisualizarPainel(new PermissaoMenu { NomeMenu = "Visualizar Movimentação", isVisualizar = true }, usuario.CodigoUsuario));
        // Granting with isVisualizar true sets VisualizarPainel on every permission row of the
        // user, not only on the named menu. The next call, with isVisualizar left false, clears it
        // on every row.
        Assert.All(PermissoesMenuDAO.Listar(usuario), p => Assert.True(p.VisualizarPainel));
        Assert.True(PermissoesMenuDAO.ConcederPermissaoVisualizarPainel(new PermissaoMenu { NomeMenu = "Visualizar Movimentação" }, usuario.CodigoUsuario));
        Assert.All(PermissoesMenuDAO.Listar(usuario), p => Assert.False(p.VisualizarPainel));
    }

    [Fact]
    public void Promocao_aberta_pela_PromocaoWindow_mostra_dias_e_mercadorias_e_remove_a_mercadoria()
    {
        var mercadoria = NovaMercadoria();
        var promocao = new Promocao { Descricao = Unico("Combo"), Quantidade = 2, Preco = 15 };
        promocao.CodigoPromocao = Novo(PromocoesDAO.Gravar(promocao));
        PromocoesDAO.GravarMercadoriasEmPromocao(promocao.CodigoPromocao, new[] { new PromocaoMercadoria { Mercadoria = mercadoria, RegistroTamanho = "" } });
        PromocoesDAO.GravarDiasSemana(promocao, new List<DiaSemana> { new() { CodigoDiaSemana = 5, HoraInicioPeriodo1 = "18:00", HoraFimPeriodo1 = "23:00" } });

        var dia = Assert.Single(PromocoesDAO.ListarDiasPorPromocao(promocao));
        // The saved weekday comes back marked (IsMarcado true), with its 18:00–23:00 period
        // unchanged.
        Assert.Equal((5, "18:00", "23:00", true), (dia.CodigoDiaSemana, dia.HoraInicioPeriodo1, dia.HoraFimPeriodo1, dia.IsMarcado));

        // btnRemoverMercadoria: a janela liga a mercadoria listada à promoção antes de excluir
        var emPromocao = Assert.Single(PromocoesDAO.ListarMercadoriasEmPromocao(promocao.CodigoPromocao).ToList());
        Assert.Equal(mercadoria.CodigoMercadoria, emPromocao.Mercadoria.CodigoMercadoria);
        // The promotion is assigned to the listed item before the delete, as the window does.
        // Afterwards the promotion lists no merchandise.
        emPromocao.Promocao = promocao;
        PromocoesDAO.ExcluirMercadoriaEmPromocao(emPromocao);
        Assert.Empty(PromocoesDAO.ListarMercadoriasEmPromocao(promocao.CodigoPromocao));
    }

    [Fact]
    public void Entidade_achada_pelo_cnpj_e_endereco_reaberto_pela_EnderecoWindow()
    {
        Assert.True(CidadesDAO.Gravar(new Cidade { NomeCidade = "Serra", Estado = "ES", CodigoIBGE = 3205002 }));
        // The city's key is looked up by its IBGE code rather than read with Novo. Recuperar by
        // that key then returns the saved name.
        var cidade = CidadesDAO.RecuperarMinPorCodigoIBGE(3205002);
        Assert.Equal("Serra", CidadesDAO.Recuperar(cidade.CodigoCidade).NomeCidade);
        Assert.Contains(CidadesDAO.Listar(), c => c.CodigoCidade == cidade.CodigoCidade);

        var entidade = new Entidade { NomeEntidade = Unico("Fornecedor"), RazaoSocial = "DISTRIBUIDORA LTDA", CpfCnpj = "33000167000101", TipoEntidade = Entidade.Tipo.Fornecedor };
        entidade.CodigoEntidade = Novo(EntidadesDAO.Gravar(entidade));
        var endereco = new Endereco { NomeEndereco = Unico("Rua das Flores"), Numero = "5", Bairro = "Laranjeiras", Cidade = cidade, Entidade = entidade };
        endereco.CodigoEndereco = Novo(EnderecosDAO.Gravar(endereco));

        // PesquisaCNPJWindow.ConfirmarPesquisa e EntidadesWindow.ListarRegistros
        Assert.Equal(entidade.CodigoEntidade, EntidadesDAO.RecuperarPorCpf("33000167000101", "").CodigoEntidade);
        // A CNPJ with no matching entity returns an object with code 0 rather than null, which is
        // why CodigoEntidade can be read directly.
        Assert.Equal(0, EntidadesDAO.RecuperarPorCpf("11444777000161", "").CodigoEntidade);
        Assert.Contains(EntidadesDAO.Listar(0), e => e.CodigoEntidade == entidade.CodigoEntidade);
        // Filter 0 includes the supplier, while filtering by the Cliente type leaves it out.
        Assert.DoesNotContain(EntidadesDAO.Listar((int)Entidade.Tipo.Cliente), e => e.CodigoEntidade == entidade.CodigoEntidade);

        // EnderecoWindow: construtor e acbLogradouro
        var lido = EnderecosDAO.Recuperar(endereco.CodigoEndereco);
        Assert.Equal((endereco.NomeEndereco, "Laranjeiras", "Serra"), (lido.NomeEndereco, lido.Bairro, lido.Cidade.NomeCidade));
        Assert.Equal(entidade.CodigoEntidade, lido.Entidade.CodigoEntidade); // not the principal address: EnderecoWindow saves it back under its owner
        // The street list used by the autocomplete includes this address's name together with its
        // neighbourhood.
        Assert.Contains(EnderecosDAO.ListarLogradouros(), e => e.NomeEndereco == endereco.NomeEndereco && e.Bairro == "Laranjeiras");
    }

    [Fact]
    public void Listas_da_RegistrosWindow_trazem_os_registros_que_ela_abre()
    {
        // RegistrosWindow: as tabelas de preço (TabelasPrecoDAO.Listar) e os caixas (CaixasDAO.Listar), o criado pela instalação também
        var tabela = new TabelaPreco { NomeTabelaPreco = Unico("Balcão") };
        tabela.CodigoTabelaPreco = Novo(TabelasPrecoDAO.Gravar(tabela));
        Assert.Equal(tabela.NomeTabelaPreco, TabelasPrecoDAO.Listar().Single(t => t.CodigoTabelaPreco == tabela.CodigoTabelaPreco).NomeTabelaPreco);
        // No test here creates a cash register, so caixa 1 named "Caixa" must already exist from
        // the database setup.
        Assert.Equal("Caixa", CaixasDAO.Listar().Single(c => c.CodigoCaixa == 1).NomeCaixa);

        // o combo de operações da ConfiguracoesWindow e da EntradaWindow (OperacoesDAO.ListarMin)
        var operacao = new Operacao { NomeOperacao = Unico("Compra") };
        // The key is not read here; the operation is found in ListarMin by its unique name
        // instead.
        Assert.True(OperacoesDAO.Gravar(operacao));
        Assert.Contains(OperacoesDAO.ListarMin(), o => o.NomeOperacao == operacao.NomeOperacao);
    }

    [Fact]
    public void Balanca_gravada_com_os_itens_da_BalancaWindow_volta_com_modelo_paridade_bits_e_baud()
    {
        // BalancaWindow.xaml: os itens de cada combo, na ordem em que GravarRegistro e ExibirRegistro os leem
        string raiz = AppContext.BaseDirectory;
        // Walks up from the test binary folder until a folder containing 001_Advanced is reached,
        // so the XAML is read from the source tree. At the filesystem root, GetDirectoryName
        // returns null and Path.Combine throws rather than looping forever.
        while (!Directory.Exists(Path.Combine(raiz, "001_Advanced")))
            raiz = Path.GetDirectoryName(raiz)!;
        var xaml = System.Xml.Linq.XDocument.Load(Path.Combine(raiz, "001_Advanced/src/View/BalancaWindow.xaml"));
        // Picks the single element whose x:Name equals the combo name and returns each child
        // item's Content in document order, which is the index order the window uses.
        List<string> Itens(string combo) => xaml.Descendants().Single(e => (string)e.Attribute(System.Xml.Linq.XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml")) == combo)
            .Elements().Select(e => (string)e.Attribute("Content")).ToList();
        var (modelo, paridade, bits, baud) = (Itens("cboModelo"), Itens("cboParidade"), Itens("cboBits"), Itens("cboBaudRate"));

        // GravarRegistro com Elgin SA110, Par, 8 bits, 9600
        var balanca = new Balanca
        {
            NomeBalanca = Unico("ELGIN"),
            PortaBalanca = "COM3",
            ModeloBalanca = (Balanca.Modelo)modelo.IndexOf("Elgin SA110") + 1,
            ParidadeBalanca = (Balanca.Paridade)paridade.IndexOf("Par"),
            BitsBalanca = (Balanca.Bits)bits.IndexOf("8") + 1,
            BaudRateBalanca = Auxiliar.IsInt(baud.Single(b => b == "9600"))
        };
        // The values above convert combo indexes the way GravarRegistro does. Model and bits add 1
        // to the index, parity uses the index as it is, and the baud text is parsed to an int. For
        // example, an item at index 0 becomes model value 1 but parity value 0.
        Assert.True(BalancasDAO.Gravar(balanca));

        // ConfiguracoesWindow.ListarBalancas e ExibirRegistro
        var gravada = BalancasDAO.Listar().Single(b => b.NomeBalanca == balanca.NomeBalanca);
        Assert.Equal((Balanca.Modelo.ElginSA110, Balanca.Paridade.Par, Balanca.Bits.OitoBits, 9600), (gravada.ModeloBalanca, gravada.ParidadeBalanca, gravada.BitsBalanca, gravada.BaudRateBalanca));
        // Maps the stored enums back to combo text with the reverse offsets, as ExibirRegistro
        // does. Reordering the XAML items or the enum members makes this check fail.
        Assert.Equal(("Elgin SA110", "Par", "8"), (modelo[(int)gravada.ModeloBalanca - 1], paridade[(int)gravada.ParidadeBalanca], bits[(int)gravada.BitsBalanca - 1]));
    }

    [Fact]
    public void Tamanhos_novos_recebem_preco_em_cada_tabela_e_o_Gravar_da_MercadoriaWindow_os_mantem()
    {
        var tabela = new TabelaPreco { NomeTabelaPreco = Unico("Delivery") };
        tabela.CodigoTabelaPreco = Novo(TabelasPrecoDAO.Gravar(tabela));
        // ListarMin is read after the new table is saved, so the loops below cover this table
        // along with every table already in the database.
        var tabelas = TabelasPrecoDAO.ListarMin();
        var categoria = NovaCategoria();
        var mercadoria = NovaMercadoria(categoria.CodigoCategoria);

        // GravarRegistro de um registro novo, sem tamanhos: a grade tem a linha sem tamanho de cada tabela
        foreach (var min in tabelas)
            Assert.True(TabelasPrecoDAO.GravarMercadoria(new TabelaPreco { CodigoTabelaPreco = min.CodigoTabelaPreco },
                new Mercadoria { CodigoMercadoria = mercadoria.CodigoMercadoria, TabelaPreco = min, Preco = 12.5m }, true));

        // btnCriarTamanho_Click (P e G) e CategoriaWindow: tamanho M gravado na categoria e levado às mercadorias
        foreach (string codigo in new[] { "P", "G" })
            Assert.True(MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, new Mercadoria.Tamanho { CodigoTamanho = codigo, Indice = 5 }));
        // Size M is saved on the category, not on the merchandise. The final listing still has
        // three sizes per table, so a category size is carried to that category's merchandise.
        Assert.True(CategoriasDAO.GravarCategoriaTamanho(categoria, new Mercadoria.Tamanho { CodigoTamanho = "M", Indice = 6 }));

        // ListarPrecos e GravarRegistro do registro com tamanhos: exclui a linha sem tamanho e grava a grade dos tamanhos
        var grade = MercadoriasDAO.ListarPrecosPorMercadoria(mercadoria.CodigoMercadoria);
        // Deleting each table's row for this merchandise removes the sizeless price line saved at
        // 12.5 above.
        foreach (var min in tabelas)
            Assert.True(TabelasPrecoDAO.ExcluirMercadoria(new TabelaPreco { CodigoTabelaPreco = min.CodigoTabelaPreco }, new Mercadoria { CodigoMercadoria = mercadoria.CodigoMercadoria }));
        // Each active size is saved again, as the window's Gravar does, and the count below shows
        // the sizes survive this.
        foreach (var tamanho in MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria).Where(t => !t.IsExcluido))
            Assert.True(MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, tamanho));
        // Only rows with a size code are written, each under its own table, with the merchandise
        // code set on the row first.
        foreach (var preco in grade.Where(p => p.TamanhoPadrao.CodigoTamanho != string.Empty))
        {
            preco.CodigoMercadoria = mercadoria.CodigoMercadoria;
            Assert.True(TabelasPrecoDAO.GravarMercadoria(new TabelaPreco { CodigoTabelaPreco = preco.TabelaPreco.CodigoTabelaPreco }, preco, true));
        }

        var precos = MercadoriasDAO.ListarPrecosPorMercadoria(mercadoria.CodigoMercadoria);
        // Three sizes (P, G and M) times the number of tables. For example, with 2 tables the
        // merchandise has 6 price rows, each with the 12.5 first saved on the sizeless row.
        Assert.Equal(tabelas.Count * 3, precos.Count);
        Assert.All(precos, p => Assert.Equal(12.5m, p.Preco));
        // Ordering by size code makes the expected sequence alphabetical (G, M, P), not the order
        // in which the sizes were created.
        Assert.Equal(new[] { ("G", 12.5m), ("M", 12.5m), ("P", 12.5m) }, TabelasPrecoDAO.ListarMercadorias(tabela.CodigoTabelaPreco)
            .Where(m => m.CodigoMercadoria == mercadoria.CodigoMercadoria).Select(m => (m.TamanhoPadrao.CodigoTamanho, m.Preco)).OrderBy(t => t.CodigoTamanho));
    }

    [Fact]
    public void Complementos_do_tamanho_servem_a_venda_do_tamanho()
    {
        var mercadoria = NovaMercadoria();

        // CarregarCompsObs: cboTamanhos começa no primeiro tamanho ativo; o complemento gravado para G serve a venda de G
        Assert.True(MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, new Mercadoria.Tamanho { CodigoTamanho = "P", Indice = 5 }));
        Assert.True(MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, new Mercadoria.Tamanho { CodigoTamanho = "G", Indice = 9 }));
        // P (index 5) and G (index 9) are both active, and the first active size listed is P, the
        // one the window selects first.
        Assert.Equal("P", MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria).FirstOrDefault(t => !t.IsExcluido)?.CodigoTamanho);
        // The size listing across all merchandise returns P before G for this item.
        Assert.Equal(new[] { "P", "G" }, MercadoriasDAO.ListarMercadoriasTamanhos().Where(m => m.CodigoMercadoria == mercadoria.CodigoMercadoria).Select(m => m.CodigoTamanho));
        var tipo = new TipoComplemento { NomeTipoComplemento = Unico("Adicionais") };
        tipo.CodigoTipoComplemento = Novo(TiposComplementosDAO.Gravar(tipo));
        var complemento = new Complemento { NomeComplemento = Unico("Limão"), ValorComplemento = 1m, TipoComplemento = tipo };
        complemento.CodigoComplemento = Novo(ComplementosDAO.Gravar(complemento));
        // The link joins the merchandise, size G and the complement type, not the complement
        // itself. Listing complements for G returns the complement through its type.
        Assert.True(MercadoriasDAO.GravarComplemento(mercadoria.CodigoMercadoria, "G", tipo.CodigoTipoComplemento));
        Assert.Contains(ComplementosDAO.ListarPorMercadoria(mercadoria.CodigoMercadoria, "G"), c => c.CodigoComplemento == complemento.CodigoComplemento);
        // The empty size code returns nothing, so a complement linked only to G is not offered for
        // a sizeless sale.
        Assert.Empty(ComplementosDAO.ListarPorMercadoria(mercadoria.CodigoMercadoria, string.Empty));
    }

    [Fact]
    public void Mercadoria_inativada_continua_na_MercadoriasWindow_para_ser_liberada()
    {
        var mercadoria = NovaMercadoria();
        Assert.True(MercadoriasDAO.Excluir(mercadoria));
        Assert.DoesNotContain(MercadoriasDAO.ListarMin(true, true), m => m.CodigoMercadoria == mercadoria.CodigoMercadoria);
        // A third argument of true also returns inactivated merchandise, which the list window
        // needs so the record can be released. Liberar then brings it back into the default
        // listing.
        Assert.Contains(MercadoriasDAO.ListarMin(true, true, true), m => m.CodigoMercadoria == mercadoria.CodigoMercadoria);
        Assert.True(MercadoriasDAO.Liberar(mercadoria));
        Assert.Contains(MercadoriasDAO.ListarMin(true, true), m => m.CodigoMercadoria == mercadoria.CodigoMercadoria);
    }

    [Fact]
    public void Cada_tipo_do_combo_da_EntidadeWindow_grava_e_volta_como_ele_mesmo_e_o_entregador_e_oferecido()
    {
        // cboTipoEntidade (EntidadeWindow.xaml): GravarRegistro grava o Tag do item; ExibirRegistro seleciona o item do tipo lido
        string xaml = Path.Combine(Raiz(), "001_Advanced/src/View/Cadastros/EntidadeWindow.xaml");
        // Reads each cboTipoEntidade item's Content and its Tag parsed as an int.
        var itens = System.Xml.Linq.XDocument.Load(xaml).Descendants().Single(e => (string)e.Attribute("{http://schemas.microsoft.com/winfx/2006/xaml}Name") == "cboTipoEntidade")
            .Elements().Select(i => ((string)i.Attribute("Content"), Auxiliar.IsInt((string)i.Attribute("Tag")))).ToList();
        // Fails if the items and the enum members differ in count, order or spelling.
        Assert.Equal(Enum.GetNames<Entidade.Tipo>(), itens.Select(i => i.Item1));
        foreach (var (nome, tag) in itens)
        {
            var entidade = new Entidade { NomeEntidade = Unico(nome), TipoEntidade = (Entidade.Tipo)tag };
            entidade.CodigoEntidade = Novo(EntidadesDAO.Gravar(entidade, true, false));
            // Reading back and turning the stored type into text must give the item's own Content,
            // so every Tag must cast to the enum member with that name.
            Assert.Equal(nome, EntidadesDAO.Recuperar(entidade.CodigoEntidade).TipoEntidade.ToString());
        }

        // a venda oferece os entregadores (EntidadesDAO.Listar(5))
        Assert.Contains(EntidadesDAO.Listar((int)Entidade.Tipo.Entregador), e => e.NomeEntidade.StartsWith("Entregador "));
    }

    /// <summary>
    /// Finds the repository root by walking up from this source file's path, filled in by
    /// CallerFilePath at build time, until Advanced.slnx is found. It depends on that recorded
    /// path, not on where the binaries run.
    /// </summary>
    internal static string Raiz([System.Runtime.CompilerServices.CallerFilePath] string arquivo = "")
    {
        string raiz = Path.GetDirectoryName(arquivo)!;
        while (!File.Exists(Path.Combine(raiz, "Advanced.slnx"))) raiz = Path.GetDirectoryName(raiz)!;
        return raiz;
    }

    [Fact]
    public void Credenciadora_nova_fica_na_lista_das_Configuracoes_e_a_seguinte_nao_a_sobrescreve()
    {
        // CredenciadoraWindow: Gravar (nova começa desabilitada), Novo (objeto novo) e Gravar de novo
        var stone = new Credenciadora { NomeEmpresa = Unico("STONE"), Cnpj = "16501555000157" };
        // Each company is saved as a new object with its own Novo call, so the second save creates
        // a second row instead of overwriting the first.
        stone.CodigoCredenciadora = Novo(CredenciadorasDAO.Gravar(stone, true));
        var rede = new Credenciadora { NomeEmpresa = Unico("REDE"), Cnpj = "01425787000104" };
        rede.CodigoCredenciadora = Novo(CredenciadorasDAO.Gravar(rede, true));

        // ConfiguracoesWindow.ListarCredenciadoras: todas, desabilitadas e inativadas também
        Assert.True(CredenciadorasDAO.Excluir(rede));
        // Listar(true) also returns disabled and inactivated rows. Without the flag, neither
        // company appears: STONE is disabled on creation and REDE has been inactivated.
        var lista = CredenciadorasDAO.Listar(true);
        Assert.Equal(stone.NomeEmpresa, lista.Single(c => c.CodigoCredenciadora == stone.CodigoCredenciadora).NomeEmpresa);
        Assert.Equal(rede.NomeEmpresa, lista.Single(c => c.CodigoCredenciadora == rede.CodigoCredenciadora).NomeEmpresa);
        Assert.DoesNotContain(CredenciadorasDAO.Listar(), c => c.CodigoCredenciadora == stone.CodigoCredenciadora || c.CodigoCredenciadora == rede.CodigoCredenciadora);
    }

    [Fact]
    public void OperacaoWindow_grava_cada_tipo_e_a_lista_traz_a_excluida_com_quem_a_excluiu_para_liberar()
    {
        // cboTipoOperacao e cboFinalidadeNF: índice + 1 = valor do enum
        var gravadas = new List<Operacao>();
        // On each pass TipoOperacao gets indice + 1 and FinalidadeNF gets indice + 2; on the first
        // pass these are type 1 and finalidade 2. The assert subtracts 1 from each and expects
        // indice and indice + 1.
        for (int indice = 0; indice < 3; indice++)
        {
            var operacao = new Operacao { NomeOperacao = Unico("Operação"), TipoOperacao = (Operacao.Tipo)(indice + 1), FinalidadeNF = (Operacao.Finalidade)(indice + 2) };
            // A new Operacao already has a CFOP object, since its code is set directly.
            operacao.CFOP.CodigoCFOP = 5102;
            operacao.CodigoOperacao = Novo(OperacoesDAO.Gravar(operacao));
            var recuperada = OperacoesDAO.Recuperar(operacao.CodigoOperacao.ToString());
            Assert.Equal((indice, indice + 1), ((int)recuperada.TipoOperacao - 1, (int)recuperada.FinalidadeNF - 1));
            gravadas.Add(recuperada);
        }

        Assert.True(OperacoesDAO.Excluir(gravadas[0]));
        // After Excluir, Listar still returns the operation, with IsExcluido set and the user who
        // inactivated it.
        var excluida = Assert.Single(OperacoesDAO.Listar(), o => o.CodigoOperacao == gravadas[0].CodigoOperacao);
        Assert.True(excluida.IsExcluido);
        Assert.Equal(Parametros.Usuario.NomeUsuario, excluida.UsuarioExclusao.NomeUsuario); // quem excluiu, o usuário do login
        // Liberar clears the exclusion flag, as the reread by code shows.
        Assert.True(OperacoesDAO.Liberar(excluida));
        Assert.False(OperacoesDAO.Recuperar(excluida.CodigoOperacao.ToString()).IsExcluido);
    }
}
