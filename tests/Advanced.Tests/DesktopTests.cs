/*
 * Exercises the data-access calls that the desktop login, main window, settings and dashboard
 * make, against the shared "Banco" database, in the order those windows make them. Each test
 * creates what it needs, such as a fresh user from NovoUsuario or finished orders from Finalizar,
 * then checks the stored result. Tests that change settings keep a snapshot and put the database
 * columns, the settings file and Parametros.Configuracao back in a finally block, because the
 * database and the static Parametros are shared by every test in the collection. Dashboard totals
 * are compared as differences from a baseline, since other tests also write sales.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Vendas;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using Xunit;
using static Advanced.Tests.VendasTests;

namespace Advanced.Tests;

/// <summary>The DAO calls of the desktop's start (LoginWindow, MainWindow) and dashboard, made as the windows make them.</summary>
[Collection("Banco")]
public class DesktopTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so Parametros.Usuario is reset to user 1 before
    /// every test; the favourites test reads that user's menu permissions.
    /// </summary>
    public DesktopTests()
    {
        Parametros.Usuario = UsuariosDAO.Recuperar(1);
    }

    /// <summary>
    /// Creates and stores a login with a unique name (8 hex characters of a GUID) and an encrypted
    /// password, then reads its generated code with Connection.RecuperarAutoIncrement directly
    /// after Gravar, with no other write in between.
    /// </summary>
    static Usuario NovoUsuario(string senha)
    {
        var usuario = new Usuario { NomeUsuario = $"LOGIN {Guid.NewGuid().ToString("N")[..8]}", SenhaUsuario = new Criptografia().Encriptografar(senha), CaixaPadrao = new CaixaMin { CodigoCaixa = 1 } };
        Assert.True(UsuariosDAO.Gravar(usuario));
        usuario.CodigoUsuario = Connection.RecuperarAutoIncrement();
        return usuario;
    }

    [Fact]
    public void Login_confere_a_senha_e_grava_o_ultimo_acesso_que_a_verificacao_do_relogio_le()
    {
        // The password set here is checked, changed to "4321" and then checked again in its
        // encrypted form.
        int codigo = NovoUsuario("1234").CodigoUsuario;
        var usuarioMin = UsuariosDAO.ListarMin().Single(u => u.CodigoUsuario == codigo);

        // AlterarSenhaWindow: confere a senha atual e grava a nova
        Usuario alterar = UsuariosDAO.Recuperar(codigo);
        Assert.Equal("1234", new Criptografia().Descriptografar(alterar.SenhaUsuario));
        alterar.SenhaUsuario = new Criptografia().Encriptografar("4321");
        // Passing true to Gravar rewrites the existing user rather than inserting a new one.
        Assert.True(UsuariosDAO.Gravar(alterar, true));

        // LoginWindow.AutenticarUsuario: o usuário do combo, relido, contra a senha digitada
        Usuario usuario = UsuariosDAO.Recuperar(usuarioMin.CodigoUsuario);
        Assert.Equal(usuarioMin.NomeUsuario, usuario.NomeUsuario);
        // The stored value is compared with a fresh encryption of "4321", so the test relies on
        // Encriptografar giving the same output for the same input.
        Assert.Equal(new Criptografia().Encriptografar("4321"), usuario.SenhaUsuario);

        Assert.True(UsuariosDAO.GravarUltimoAcesso(usuario));
        Assert.True(ConfiguracoesDAO.AtualizarDataUltimoAcesso());
        // Reloads Parametros.Configuracao from the database so that the timestamp written by
        // AtualizarDataUltimoAcesso is the one checked below.
        ConfiguracoesDAO.Recuperar();

        // o último acesso que a próxima abertura compara com o relógio é o desta
        Assert.InRange(Auxiliar.IsDate(Parametros.Configuracao.DataHoraUltimoAcesso), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void Menu_sem_permissao_pede_o_login_de_quem_pode_visualizar()
    {
        var usuario = NovoUsuario("1");
        // This is a SQL fragment passed as is to ListarComPermissao. It matches users who may view
        // Estoque/Entradas.
        string filtro = "NomeMenu = 'Entradas' AND NomeModulo='Estoque' AND isVisualizar = 1";
        var permissao = new PermissaoMenu { NomeModulo = enumModulo.Estoque, NomeMenu = "Entradas", isVisualizar = false };

        // With isVisualizar false, the new user must be absent from the list of users who may open
        // the menu. After the same permission is saved again as true, the user must be in it.
        PermissoesMenuDAO.Gravar([permissao], usuario);
        Assert.False(PermissoesMenuDAO.Listar(usuario).Single(p => p.NomeMenu == "Entradas" && p.NomeModulo == enumModulo.Estoque).isVisualizar);
        Assert.DoesNotContain(UsuariosDAO.ListarComPermissao(filtro), u => u.CodigoUsuario == usuario.CodigoUsuario);

        permissao.isVisualizar = true;
        PermissoesMenuDAO.Gravar([permissao], usuario);
        Assert.True(PermissoesMenuDAO.Listar(usuario).Single(p => p.NomeMenu == "Entradas" && p.NomeModulo == enumModulo.Estoque).isVisualizar);
        Assert.Contains(UsuariosDAO.ListarComPermissao(filtro), u => u.CodigoUsuario == usuario.CodigoUsuario);
    }

    [Fact]
    public void Meu_negocio_soma_as_taxas_por_venda_e_os_dias_somam_o_mes()
    {
        Cadastro.Garantir();
        string ano = DateTime.Today.Year.ToString();
        int mes = DateTime.Today.Month;
        // Sums this month's values of one type label ("Comandas" or "Deliverys") from the yearly
        // dashboard data for type 1.
        decimal Mes(string tipo) => DashboardDAO.ListarVendasPorAno(1, ano).Where(d => d.Mes == mes && d.Tipo == tipo).Sum(d => d.Valor);
        // The database is shared, so the totals are taken before the orders are created and only
        // the increase is checked.
        var antes = (Mes("Comandas"), Mes("Deliverys"));

        // duas comandas de 35,00 com 3,50 de taxa do garçom e dois deliverys de 30,00 com 5,00 de entrega, finalizados
        for (int i = 0; i < 2; i++)
        {
            // RecuperarCodigoComandaLivre picks the code before the order is saved, because a
            // comanda is stored under a given number.
            Finalizar(PedidosDAO.NomeTabelaComandas, new Pedido { CodigoPedido = PedidosDAO.RecuperarCodigoComandaLivre() }, 35m, TipoPedido.Comandas, 3.5m);
            // A delivery needs a customer, so one is inserted and its code is taken as the largest
            // CodigoEntidade.
            DatabaseFixture.Scalar("INSERT INTO Entidades (NomeEntidade) VALUES ('CLIENTE MEU NEGOCIO')");
            var cliente = new Entidade { CodigoEntidade = Convert.ToInt32(DatabaseFixture.Scalar("SELECT MAX(CodigoEntidade) FROM Entidades")) };
            Finalizar(PedidosDAO.NomeTabelaDeliverys, new Pedido { Entidade = cliente, TaxaEntrega = 5m }, 30m, TipoPedido.Deliverys, 0m);
        }

        // Each comanda adds 35 + 3.5 = 38.5, and two of them give 77. Each delivery adds 30 + 5 =
        // 35, and two of them give 70. Fees are therefore counted in the dashboard per sale.
        Assert.Equal((antes.Item1 + 77m, antes.Item2 + 70m), (Mes("Comandas"), Mes("Deliverys")));
        // For dashboard types 0 and 1, the month total in the yearly view must equal the sum of
        // the daily values in the monthly view.
        foreach (int tipo in new[] { 0, 1 })
        {
            decimal totalMes = DashboardDAO.ListarVendasPorAno(tipo, ano).Where(d => d.Mes == mes).Sum(d => d.Valor);
            decimal somaDias = DashboardDAO.ListarVendasPorMes(tipo, mes, ano).Sum(d => d.Valor);
            Assert.Equal(totalMes, somaDias);
        }
    }

    [Fact]
    public void Configuracoes_gravadas_voltam_com_ambiente_CRT_e_aba_e_a_pesquisa_de_hoje_acha_a_alteracao()
    {
        // The settings file named by ADVANCED_SETTINGS is read first so that the finally block can
        // write it back after GravarConfiguracoesRegistro changes it.
        string arquivo = Environment.GetEnvironmentVariable("ADVANCED_SETTINGS")!;
        string conteudo = File.ReadAllText(arquivo);
        // Both the object reference and a copy of AmbienteNF and CRT are kept. The reference
        // restores Parametros.Configuracao and the copy restores the database columns.
        var original = Parametros.Configuracao;
        var antes = ConfiguracaoDaJanela();
        // Takes the first Estoque menu that user 1 may view. Its favourite flag is flipped to
        // cause a logged change in the permissions table, and flipped back in the finally block.
        var favorito = PermissoesMenuDAO.Listar(Parametros.Usuario).First(p => p.NomeModulo == enumModulo.Estoque && p.isVisualizar);
        try
        {
            // GravarConfiguracoes (com um favorito trocado): Homologação (índice 1 de cboAmbiente), 3 - Regime Normal (índice 2 de cboCRT), aba "Deliverys"
            Parametros.Configuracao.AmbienteNF = (Configuracao.Ambiente)(1 + 1);
            Parametros.Configuracao.CRT = 2 + 1;
            Parametros.Configuracao.AbaPadraoFrenteCaixa = "Deliverys";
            favorito.isFavorito = !favorito.isFavorito;
            PermissoesMenuDAO.GravarFavoritos([favorito]);
            Auxiliar.GravarConfiguracoesRegistro();
            Assert.True(ConfiguracoesDAO.Gravar());

            // a janela aberta de novo (LoginWindow já leu com Recuperar)
            ConfiguracoesDAO.Recuperar();
            Assert.Equal((Configuracao.Ambiente.Homologacao, 3, "Deliverys"), (Parametros.Configuracao.AmbienteNF, Parametros.Configuracao.CRT, Parametros.Configuracao.AbaPadraoFrenteCaixa));

            // CarregarConfiguracoesLogs põe hoje nas duas datas; btnPesquisarLogsAlteracoes_Click com "Todas" e nenhum usuário
            Assert.Contains(LogSQLDAO.ListarTabelas(), t => t.NomeTabela == PermissoesMenuDAO.NomeTabela);
            // The log entry must hold the new flag as 1 or 0, matching isFavorito after the flip.
            Assert.Contains(LogSQLDAO.Listar(DateTime.Now, DateTime.Now, "Todas", 0), l => l.NomeTabela == PermissoesMenuDAO.NomeTabela && l.Observacao2.Contains($"isFavorito = {(favorito.isFavorito ? 1 : 0)}"));
        }
        finally
        {
            favorito.isFavorito = !favorito.isFavorito;
            PermissoesMenuDAO.GravarFavoritos([favorito]);
            // Only AmbienteNF and CRT are written back here. The default tab lives in the settings
            // file, which is restored from its saved text.
            Connection.ExecutarComando($"UPDATE Configuracoes SET AmbienteNF = {(int)antes.AmbienteNF}, CRT = {antes.CRT}");
            Parametros.Configuracao = original;
            File.WriteAllText(arquivo, conteudo);
        }
    }

    [Fact]
    public void Meu_negocio_configuracoes_e_avaliacoes_estao_nos_menus_e_sem_permissao_pedem_o_login()
    {
        // UsuarioWindow.GravarRegistro (novo): os menus de RecuperarMenus, sem visualizar
        var usuario = NovoUsuario("1");
        // GravarSemAlterar stores every menu from RecuperarMenus for the new user. The loop checks
        // that each of these four menus has visualizar off.
        PermissoesMenuDAO.GravarSemAlterar(Auxiliar.RecuperarMenus(), usuario);
        var menus = new[] { (enumModulo.Gerenciais, "Meu Negócio"), (enumModulo.Configuracoes, "Configurações"), (enumModulo.VellaVik, "Avaliações VellaVik"), (enumModulo.QRCode, "QRCode") };
        foreach (var (modulo, menu) in menus)
        {
            Assert.False(PermissoesMenuDAO.Listar(usuario).Single(p => p.NomeModulo == modulo && p.NomeMenu == menu).isVisualizar);
            // MainWindow.AbrirJanela: o menu tem permissão; pede o login de quem pode (o administrador)
            Assert.Contains(Auxiliar.RecuperarMenus(), m => m.NomeModulo == modulo && m.NomeMenu == menu);
            // The module enum is put into the filter by its name, as the window builds it.
            var permitidos = UsuariosDAO.ListarComPermissao($"NomeMenu = '{menu}' AND NomeModulo='{modulo}' AND isVisualizar = 1");
            // User 1 is expected to be able to view every one of these menus, so the login prompt
            // has someone to offer.
            Assert.Contains(permitidos, u => u.CodigoUsuario == 1);
            Assert.DoesNotContain(permitidos, u => u.CodigoUsuario == usuario.CodigoUsuario);
        }
    }

    [Fact]
    public void Backup_diario_ao_fechar_a_janela_principal_deixa_o_arquivo_de_hoje_uma_vez()
    {
        var original = Parametros.Configuracao;
        ConfiguracaoDaJanela();
        // A new temporary folder is used so that the single-file check sees only this test's
        // backup.
        string pasta = Directory.CreateTempSubdirectory("advanced-diario").FullName;
        try
        {
            // ConfiguracoesWindow: backup diário na pasta; LoginWindow: Recuperar
            Parametros.Configuracao.isRealizarBackupDiario = true;
            Assert.True(ConfiguracoesDAO.Gravar());
            ConfiguracoesDAO.Recuperar();
            Assert.True(Parametros.Configuracao.isRealizarBackupDiario);
            // The folder is set only in memory, after Recuperar, so the stored backup directory is
            // left unchanged.
            Parametros.Configuracao.DiretorioBackup = pasta;

            // MainWindow.Window_Closing, duas vezes: só a primeira faz o backup
            string backupHoje = Path.Combine(Parametros.Configuracao.DiretorioBackup, $"{Conexao.GetInstance().BancoDados}_{DateTime.Now:yyyy-MM-dd}");
            // The second call on the same day returns false and must not write a second file.
            Assert.True(Connection.RealizarBackupDiario());
            Assert.False(Connection.RealizarBackupDiario());
            Assert.Equal($"{backupHoje}.sql", Assert.Single(Directory.GetFiles(pasta)));
            Assert.Contains("CREATE TABLE", File.ReadAllText($"{backupHoje}.sql"));
        }
        finally
        {
            // Only the daily-backup flag was persisted, so only that column is reset.
            Connection.ExecutarComando("UPDATE Configuracoes SET isRealizarBackupDiario = 0");
            Parametros.Configuracao = original;
        }
    }

    [Fact]
    public void Versao_definida_no_inicio_passa_pelo_login_e_fica_no_ultimo_acesso()
    {
        // App.OnStartup: a versão do programa; LoginWindow: Recuperar, depois GravarUltimoAcesso
        string versao = typeof(Configuracao).Assembly.GetName().Version!.ToString();
        // The version is set before Recuperar, and the check below shows that reloading the
        // settings keeps it.
        Parametros.Configuracao.VersaoSistema = versao;
        ConfiguracoesDAO.Recuperar();
        Assert.Equal(versao, Parametros.Configuracao.VersaoSistema);

        var usuario = NovoUsuario("1");
        Assert.True(UsuariosDAO.GravarUltimoAcesso(usuario));
        // GravarUltimoAcesso also stores the current version on the user's row.
        Assert.Equal(versao, UsuariosDAO.Recuperar(usuario.CodigoUsuario).VersaoSistema);
    }

    /// <summary>A configuração como a ConfiguracoesWindow a carrega, com o que GravarConfiguracoes exige (cliente e cidade).</summary>
    static Configuracao ConfiguracaoDaJanela()
    {
        // Recuperar replaces Parametros.Configuracao, which is then filled with the customer names
        // and city that saving requires.
        ConfiguracoesDAO.Recuperar();
        var conf = Parametros.Configuracao;
        conf.NomeCliente = conf.NomeLicenciado = conf.RazaoSocial = "RESTAURANTE TESTE";
        conf.CidadePadrao = new Cidade { CodigoCidade = 1 };
        // Returns a separate object holding only AmbienteNF and CRT, as a snapshot taken before
        // the test changes them.
        return new Configuracao { AmbienteNF = conf.AmbienteNF, CRT = conf.CRT };
    }

    /// <summary>Grava o pedido com um item, aplica a taxa do garçom como a PedidoFinalizacaoWindow e finaliza.</summary>
    static void Finalizar(string tabela, Pedido pedido, decimal preco, TipoPedido tipo, decimal taxaGarcom)
    {
        // Orders are recorded under user 1, the user that the constructor also loads.
        pedido.Usuario = new UsuarioMin { CodigoUsuario = 1 };
        Assert.True(PedidosDAO.Gravar(tabela, pedido));
        var item = Item(Cadastro.Pizza, 1, preco);
        item.RegistroPedido = pedido.CodigoPedido;
        if (tipo == TipoPedido.Comandas) PedidosDAO.GravarComandaItem(item); else PedidosDAO.GravarDeliveryItem(item);
        // The order is read back so that the fee update and the finalisation work on the stored
        // values.
        Pedido gravado = PedidosDAO.Recuperar(tabela, pedido.CodigoPedido);
        if (taxaGarcom > 0)
        {
            gravado.ValorTaxaGarcom = taxaGarcom;
            // The order is saved again with the waiter's fee. The two flags select an update of
            // the existing order.
            PedidosDAO.Gravar(tabela, gravado, true, false);
        }
        // The single cash payment covers price plus waiter fee plus delivery fee: 35 + 3.5 + 0 =
        // 38.5 for a comanda and 30 + 0 + 5 = 35 for a delivery. The async call is waited on
        // synchronously.
        PedidosDAO.FinalizarPedidoAsync(new FinalizacaoPedido
        {
            NomeTabela = tabela,
            Texto = $"Pedido {pedido.CodigoPedido}",
            Pedido = gravado,
            Itens = Abertos(tabela, pedido.CodigoPedido),
            FormasPagamento = [Pagamento(Cadastro.Dinheiro, "Dinheiro", preco + gravado.ValorTaxaGarcom + gravado.TaxaEntrega)],
            TipoPedido = tipo
        }, false, false).GetAwaiter().GetResult();
        // After finalisation, Excluir is called for the same table and order code.
        PedidosDAO.Excluir(tabela, pedido.CodigoPedido, 1);
    }
}
