using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Xunit;

namespace Advanced.Tests;

/// <summary>The DAO calls of the desktop's start (LoginWindow, MainWindow) and dashboard, made as the windows make them.</summary>
[Collection("Banco")]
public class DesktopTests
{
    public DesktopTests()
    {
        Parametros.Usuario = UsuariosDAO.Recuperar(1);
    }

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
        int codigo = NovoUsuario("1234").CodigoUsuario;
        var usuarioMin = UsuariosDAO.ListarMin().Single(u => u.CodigoUsuario == codigo);

        // AlterarSenhaWindow: confere a senha atual e grava a nova
        Usuario alterar = UsuariosDAO.Recuperar(codigo);
        Assert.Equal("1234", new Criptografia().Descriptografar(alterar.SenhaUsuario));
        alterar.SenhaUsuario = new Criptografia().Encriptografar("4321");
        Assert.True(UsuariosDAO.Gravar(alterar, true));

        // LoginWindow.AutenticarUsuario: o usuário do combo, relido, contra a senha digitada
        Usuario usuario = UsuariosDAO.Recuperar(usuarioMin.CodigoUsuario);
        Assert.Equal(usuarioMin.NomeUsuario, usuario.NomeUsuario);
        Assert.Equal(new Criptografia().Encriptografar("4321"), usuario.SenhaUsuario);

        Assert.True(UsuariosDAO.GravarUltimoAcesso(usuario));
        Assert.True(ConfiguracoesDAO.AtualizarDataUltimoAcesso());
        ConfiguracoesDAO.Recuperar();

        // o último acesso que a próxima abertura compara com o relógio é o desta
        Assert.InRange(Auxiliar.IsDate(Parametros.Configuracao.DataHoraUltimoAcesso), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void Menu_sem_permissao_pede_o_login_de_quem_pode_visualizar()
    {
        var usuario = NovoUsuario("1");
        string filtro = "NomeMenu = 'Entradas' AND NomeModulo='Estoque' AND isVisualizar = 1";
        var permissao = new PermissaoMenu { NomeModulo = enumModulo.Estoque, NomeMenu = "Entradas", isVisualizar = false };

        PermissoesMenuDAO.Gravar([permissao], usuario);
        Assert.False(PermissoesMenuDAO.Listar(usuario).Single(p => p.NomeMenu == "Entradas" && p.NomeModulo == enumModulo.Estoque).isVisualizar);
        Assert.DoesNotContain(UsuariosDAO.ListarComPermissao(filtro), u => u.CodigoUsuario == usuario.CodigoUsuario);

        permissao.isVisualizar = true;
        PermissoesMenuDAO.Gravar([permissao], usuario);
        Assert.True(PermissoesMenuDAO.Listar(usuario).Single(p => p.NomeMenu == "Entradas" && p.NomeModulo == enumModulo.Estoque).isVisualizar);
        Assert.Contains(UsuariosDAO.ListarComPermissao(filtro), u => u.CodigoUsuario == usuario.CodigoUsuario);
    }

    [Fact]
    public void Meu_negocio_os_dias_de_um_mes_somam_o_total_do_mes_no_ano()
    {
        string ano = DateTime.Today.Year.ToString();
        int mes = DateTime.Today.Month;
        foreach (int tipo in new[] { 0, 1 })
        {
            decimal totalMes = DashboardDAO.ListarVendasPorAno(tipo, ano).Where(d => d.Mes == mes).Sum(d => d.Valor);
            decimal somaDias = DashboardDAO.ListarVendasPorMes(tipo, mes, ano).Sum(d => d.Valor);
            Assert.Equal(totalMes, somaDias);
        }
    }
}
