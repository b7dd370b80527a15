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
    public DesktopCadastrosTests() => Parametros.Usuario = UsuariosDAO.Recuperar(1);

    static string Unico(string nome) => $"{nome} {Guid.NewGuid().ToString("N")[..6]}";

    static int Novo(bool gravou)
    {
        Assert.True(gravou);
        return Connection.RecuperarAutoIncrement();
    }

    static Categoria NovaCategoria(TipoCobrancaMercadoriasAdicionais cobranca = TipoCobrancaMercadoriasAdicionais.Soma)
    {
        var categoria = new Categoria { NomeCategoria = Unico("Cat"), TipoCobrancaMercadoriasAdicionais = cobranca };
        categoria.CodigoCategoria = Novo(CategoriasDAO.Gravar(categoria));
        return categoria;
    }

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
        grupo.CodigoGrupo = Novo(CategoriasDAO.GravarGrupo(grupo));

        // CategoriaWindow: ExibirRegistro, cboGrupo e ValidarTipoCobrancaGrupo
        Assert.Contains(CategoriasDAO.ListarGrupos(), g => g.CodigoGrupo == grupo.CodigoGrupo && g.NomeGrupo == grupo.NomeGrupo);
        Assert.Equal(TipoCobrancaMercadoriasAdicionais.Maior, CategoriasDAO.ObterGrupoPorCodigo(grupo.CodigoGrupo).TipoCobranca);
        Assert.Empty(CategoriasDAO.ListarCategoriasPorGrupo(grupo.CodigoGrupo));
        var categoria = NovaCategoria(TipoCobrancaMercadoriasAdicionais.Maior);
        categoria.RegistroGrupo = grupo.CodigoGrupo;
        Assert.True(CategoriasDAO.Gravar(categoria));
        var doGrupo = Assert.Single(CategoriasDAO.ListarCategoriasPorGrupo(grupo.CodigoGrupo));
        Assert.Equal(TipoCobrancaMercadoriasAdicionais.Maior, doGrupo.TipoCobrancaMercadoriasAdicionais);
        Assert.Empty(CategoriasDAO.ListarCategoriasPorGrupo(0));
    }

    [Fact]
    public void Categoria_inativada_sai_das_listas_de_escolha_e_a_ordem_de_exibicao_e_gravada()
    {
        var categoria = NovaCategoria();
        Assert.True(CategoriasDAO.Excluir(categoria));
        Assert.DoesNotContain(CategoriasDAO.ListarMin(), c => c.CodigoCategoria == categoria.CodigoCategoria);
        Assert.NotEqual(DateTime.MinValue, CategoriasDAO.Listar().Single(c => c.CodigoCategoria == categoria.CodigoCategoria).DataHoraExclusao);

        // OrdemExibicaoWindow.GravarRegistros: só a ordem muda
        Assert.True(CategoriasDAO.GravarOrdemExibicao(new Categoria { CodigoCategoria = categoria.CodigoCategoria, NomeCategoria = "x", OrdemExibicao = 7 }));
        var lida = CategoriasDAO.Recuperar(categoria.CodigoCategoria);
        Assert.Equal((7, categoria.NomeCategoria), (lida.OrdemExibicao, lida.NomeCategoria));
        var tipo = new TipoComplemento { NomeTipoComplemento = Unico("Molhos") };
        tipo.CodigoTipoComplemento = Novo(TiposComplementosDAO.Gravar(tipo));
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
        Assert.DoesNotContain(categorias, c => c.IsMarcado);
        categorias.Single(c => c.CodigoCategoria == marcada.CodigoCategoria).IsMarcado = true;
        Assert.True(CategoriasDAO.GravarCategoriasTiposComplementos(categorias.Where(c => c.IsMarcado).ToList(), tipo.CodigoTipoComplemento));
        var vinculo = CategoriasDAO.ListarCategoriasTiposComplementos(tipo.CodigoTipoComplemento);
        Assert.True(vinculo.Single(c => c.CodigoCategoria == marcada.CodigoCategoria).IsMarcado);
        Assert.False(vinculo.Single(c => c.CodigoCategoria == outra.CodigoCategoria).IsMarcado);
        Assert.False(CategoriasDAO.GravarCategoriasTiposComplementos(new List<Categoria>(), tipo.CodigoTipoComplemento));
        Assert.DoesNotContain(CategoriasDAO.ListarCategoriasTiposComplementos(tipo.CodigoTipoComplemento), c => c.IsMarcado);

        // ObservacaoWindow
        var observacao = new Observacao { NomeObservacao = Unico("Sem sal") };
        observacao.CodigoObservacao = Novo(ObservacoesDAO.Gravar(observacao));
        Assert.True(CategoriasDAO.GravarCategoriasObservacoes(new List<Categoria> { outra }, observacao.CodigoObservacao));
        var observacoes = CategoriasDAO.ListarCategoriasObservacoes(observacao.CodigoObservacao);
        Assert.Equal(new[] { outra.CodigoCategoria }, observacoes.Where(c => c.IsMarcado).Select(c => c.CodigoCategoria));
        Assert.Contains(ObservacoesDAO.Listar(), o => o.CodigoObservacao == observacao.CodigoObservacao);
    }

    [Fact]
    public void Impressora_da_ImpressoraWindow_serve_as_categorias_e_os_usuarios_marcados()
    {
        var impressora = new Impressora { NomeImpressora = Unico("Bar"), IP = "127.0.0.1" };
        impressora.CodigoImpressora = Novo(ImpressorasDAO.Gravar(impressora));
        var categoria = NovaCategoria();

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
        Assert.True(CategoriasDAO.GravarCategoriasComandasImpressoras(comandas, impressora.CodigoImpressora));
        Assert.DoesNotContain(CategoriasDAO.ListarCategoriasComandasImpressoras(impressora.CodigoImpressora), c => c.IsMarcado);

        var usuarios = UsuariosDAO.ListarUsuariosImpressorasTicket(impressora.CodigoImpressora);
        usuarios.Single(u => u.CodigoUsuario == 1).IsMarcado = true;
        Assert.True(UsuariosDAO.GravarUsuariosImpressorasTicket(usuarios, impressora.CodigoImpressora));
        Assert.True(UsuariosDAO.ListarUsuariosImpressorasTicket(impressora.CodigoImpressora).Single(u => u.CodigoUsuario == 1).IsMarcado);
        Assert.False(UsuariosDAO.ListarUsuariosImpressorasTicket(0).Single(u => u.CodigoUsuario == 1).IsMarcado);
    }

    [Fact]
    public void Mercadoria_recebe_o_fiscal_da_categoria_e_tem_tamanho_e_observacao_removidos()
    {
        var categoria = NovaCategoria();
        var mercadoria = NovaMercadoria(categoria.CodigoCategoria);

        // CategoriaWindow.btnAtualizarFiscalMercadoria_Click
        var daCategoria = Assert.Single(MercadoriasDAO.ListarMinPorCategoria(categoria));
        Assert.True(MercadoriasDAO.GravarConfiguracoesFiscais(daCategoria.CodigoMercadoria,
            new Categoria { CodigoCategoria = categoria.CodigoCategoria, OrigemMercadoria = 2, TipoMercadoria = 4, NCM = "22021000", CEST = "0300700", isBloquearEmissaoNFCe = true }));
        var lida = MercadoriasDAO.Recuperar(mercadoria.CodigoMercadoria.ToString());
        Assert.Equal((2, 4, "22021000", "0300700", true), (lida.OrigemMercadoria, lida.TipoMercadoria, lida.NCM, lida.CEST, lida.isBloquearEmissaoNFCe));
        Assert.Equal(string.Empty, MercadoriasDAO.RecuperarImagem(mercadoria.CodigoMercadoria));

        // btnExcluirTamanho / btnLiberarTamanho
        var tamanho = new Mercadoria.Tamanho { CodigoTamanho = "G", Indice = 5 };
        Assert.True(MercadoriasDAO.GravarMercadoriaTamanho(mercadoria, tamanho));
        Assert.True(MercadoriasDAO.ExcluirMercadoriaTamanho(mercadoria, tamanho));
        Assert.True(Assert.Single(MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria)).IsExcluido);
        Assert.True(MercadoriasDAO.LiberarMercadoriaTamanho(mercadoria, tamanho));
        Assert.False(Assert.Single(MercadoriasDAO.ListarTamanhosPorMercadoria(mercadoria.CodigoMercadoria)).IsExcluido);

        // btnExcluirObs_Click
        var observacao = new Observacao { NomeObservacao = Unico("Bem passado") };
        observacao.CodigoObservacao = Novo(ObservacoesDAO.Gravar(observacao));
        Assert.True(MercadoriasDAO.GravarOberservacao(mercadoria.CodigoMercadoria, "G", observacao.CodigoObservacao));
        Assert.True(MercadoriasDAO.ExcluirObservacao(mercadoria.CodigoMercadoria, observacao.CodigoObservacao, "G"));
        Assert.Empty(MercadoriasDAO.ListarObservacoesPorMercadoria(mercadoria.CodigoMercadoria, "G"));
    }

    [Fact]
    public void Ajuste_de_estoque_da_MercadoriaWindow_gera_a_entrada_listada_na_aba_de_estoque()
    {
        var mercadoria = NovaMercadoria();
        MercadoriasDAO.GravarEstoque(new MercadoriaEstoque { RegistroMercadoria = mercadoria.CodigoMercadoria, RegistroTamanho = "", Estoque = 0 });

        // btnAlterarEstoque_Click: estoque desejado 5 > atual 0
        var entrada = new Entrada { DataHoraEntrada = DateTime.Now, Observacao = "Ajuste de Estoque.", Operacao = Parametros.Configuracao.OperacaoPadraoCompra };
        entrada.CodigoEntrada = Novo(EntradasDAO.Gravar(entrada, true));
        Assert.True(EntradasDAO.GravarItem(new Entrada.Item { Entrada = entrada, Mercadoria = new Mercadoria { CodigoMercadoria = mercadoria.CodigoMercadoria }, RegistroTamanho = "", Quantidade = 5, Preco = 2 }, true));

        var movimento = Assert.Single(MercadoriasDAO.ListarMovimentacoesEstoquePorMercadoria(mercadoria.CodigoMercadoria));
        Assert.Equal((1, entrada.CodigoEntrada, 5m), (movimento.Tipo, movimento.RegistroMercadoria, movimento.Estoque));
        Assert.Equal(5m, MercadoriasDAO.RecuperarEstoquePorMercadoria(mercadoria.CodigoMercadoria));

        // btnAtualizarCFOPEntrada_Click
        EntradasDAO.AtualizarCFOPMercadoria(mercadoria.CodigoMercadoria, 1102);
        Assert.Equal(1102, Assert.Single(MercadoriasDAO.ListarMovimentacoesEstoquePorMercadoria(mercadoria.CodigoMercadoria)).CFOP);
    }

    [Fact]
    public void Usuario_novo_recebe_os_menus_favorita_e_ve_o_painel()
    {
        var usuario = new Usuario { NomeUsuario = Unico("GARCOM"), SenhaUsuario = "x", CaixaPadrao = new CaixaMin { CodigoCaixa = 1 } };
        usuario.CodigoUsuario = Novo(UsuariosDAO.Gravar(usuario));
        Assert.Contains(UsuariosDAO.Listar(), u => u.CodigoUsuario == usuario.CodigoUsuario);
        Assert.Equal(string.Empty, UsuariosDAO.RecuperarDataHoraUltimoPedido(usuario.CodigoUsuario));

        // UsuarioWindow.GravarRegistro (novo): os menus, sem repetir numa segunda vez
        var menus = Auxiliar.RecuperarMenus();
        Assert.True(PermissoesMenuDAO.GravarSemAlterar(menus, usuario));
        Assert.True(PermissoesMenuDAO.GravarSemAlterar(menus, usuario));
        var permissoes = PermissoesMenuDAO.Listar(usuario);
        Assert.Equal(menus.Count, permissoes.Count);

        // ComplementosObservacoesWindow.btnFavoritar_Click, com o usuário logado
        var original = Parametros.Usuario;
        try
        {
            Parametros.Usuario = usuario;
            var menu = permissoes.First();
            menu.isFavorito = true;
            Assert.True(PermissoesMenuDAO.GravarFavorito(menu));
            Assert.True(PermissoesMenuDAO.Listar(usuario).Single(p => p.NomeMenu == menu.NomeMenu && p.NomeModulo == menu.NomeModulo).isFavorito);
        }
        finally
        {
            Parametros.Usuario = original;
        }

        // UsuarioPermissoesWindow.GravarRegistro
        Assert.True(PermissoesMenuDAO.ConcederPermissaoVisualizarPainel(new PermissaoMenu { NomeMenu = "Visualizar Movimentação", isVisualizar = true }, usuario.CodigoUsuario));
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
        Assert.Equal((5, "18:00", "23:00", true), (dia.CodigoDiaSemana, dia.HoraInicioPeriodo1, dia.HoraFimPeriodo1, dia.IsMarcado));

        // btnRemoverMercadoria: a janela liga a mercadoria listada à promoção antes de excluir
        var emPromocao = Assert.Single(PromocoesDAO.ListarMercadoriasEmPromocao(promocao.CodigoPromocao).ToList());
        Assert.Equal(mercadoria.CodigoMercadoria, emPromocao.Mercadoria.CodigoMercadoria);
        emPromocao.Promocao = promocao;
        PromocoesDAO.ExcluirMercadoriaEmPromocao(emPromocao);
        Assert.Empty(PromocoesDAO.ListarMercadoriasEmPromocao(promocao.CodigoPromocao));
    }

    [Fact]
    public void Entidade_achada_pelo_cnpj_e_endereco_reaberto_pela_EnderecoWindow()
    {
        Assert.True(CidadesDAO.Gravar(new Cidade { NomeCidade = "Serra", Estado = "ES", CodigoIBGE = 3205002 }));
        var cidade = CidadesDAO.RecuperarMinPorCodigoIBGE(3205002);
        Assert.Equal("Serra", CidadesDAO.Recuperar(cidade.CodigoCidade).NomeCidade);
        Assert.Contains(CidadesDAO.Listar(), c => c.CodigoCidade == cidade.CodigoCidade);

        var entidade = new Entidade { NomeEntidade = Unico("Fornecedor"), RazaoSocial = "DISTRIBUIDORA LTDA", CpfCnpj = "33000167000101", TipoEntidade = Entidade.Tipo.Fornecedor };
        entidade.CodigoEntidade = Novo(EntidadesDAO.Gravar(entidade));
        var endereco = new Endereco { NomeEndereco = Unico("Rua das Flores"), Numero = "5", Bairro = "Laranjeiras", Cidade = cidade, Entidade = entidade };
        endereco.CodigoEndereco = Novo(EnderecosDAO.Gravar(endereco));

        // PesquisaCNPJWindow.ConfirmarPesquisa e EntidadesWindow.ListarRegistros
        Assert.Equal(entidade.CodigoEntidade, EntidadesDAO.RecuperarPorCpf("33000167000101", "").CodigoEntidade);
        Assert.Equal(0, EntidadesDAO.RecuperarPorCpf("11444777000161", "").CodigoEntidade);
        Assert.Contains(EntidadesDAO.Listar(0), e => e.CodigoEntidade == entidade.CodigoEntidade);
        Assert.DoesNotContain(EntidadesDAO.Listar((int)Entidade.Tipo.Cliente), e => e.CodigoEntidade == entidade.CodigoEntidade);

        // EnderecoWindow: construtor e acbLogradouro
        var lido = EnderecosDAO.Recuperar(endereco.CodigoEndereco);
        Assert.Equal((endereco.NomeEndereco, "Laranjeiras", "Serra"), (lido.NomeEndereco, lido.Bairro, lido.Cidade.NomeCidade));
        Assert.Contains(EnderecosDAO.ListarLogradouros(), e => e.NomeEndereco == endereco.NomeEndereco && e.Bairro == "Laranjeiras");
    }

    [Fact]
    public void Listas_da_RegistrosWindow_trazem_os_registros_que_ela_abre()
    {
        var tabela = new TabelaPreco { NomeTabelaPreco = Unico("Balcão") };
        tabela.CodigoTabelaPreco = Novo(TabelasPrecoDAO.Gravar(tabela));
        Assert.IsType<TabelaPreco>(TabelasPrecoDAO.Listar().Single(t => t.CodigoTabelaPreco == tabela.CodigoTabelaPreco));
        Assert.Contains(CaixasDAO.Listar(), c => c.CodigoCaixa == 1);
        var operacao = new Operacao { NomeOperacao = Unico("Compra") };
        Assert.True(OperacoesDAO.Gravar(operacao));
        var min = OperacoesDAO.ListarMin().Single(o => o.NomeOperacao == operacao.NomeOperacao);
        Assert.Equal(operacao.NomeOperacao, OperacoesDAO.Recuperar(min.CodigoOperacao.ToString()).NomeOperacao);

        // BalancaWindow e CredenciadoraWindow
        var balanca = new Balanca { NomeBalanca = Unico("Balança") };
        balanca.CodigoBalanca = Novo(BalancasDAO.Gravar(balanca));
        Assert.Equal(balanca.NomeBalanca, BalancasDAO.Recuperar(balanca.CodigoBalanca).NomeBalanca);
        var credenciadora = new Credenciadora { NomeEmpresa = Unico("Cielo"), Cnpj = "01027058000191", CodigoAutorizacao = "", Habilitado = true };
        credenciadora.CodigoCredenciadora = Novo(CredenciadorasDAO.Gravar(credenciadora));
        Assert.Contains(CredenciadorasDAO.Listar(), c => c.CodigoCredenciadora == credenciadora.CodigoCredenciadora && !c.isExcluido);
    }
}
