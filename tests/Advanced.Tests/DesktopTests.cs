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

        // LoginWindow.AutenticarUsuario: the typed password, encrypted, must match the stored one
        Usuario usuario = UsuariosDAO.Recuperar(usuarioMin.CodigoUsuario);
        Assert.Equal(usuario.SenhaUsuario, new Criptografia().Encriptografar("1234"));
        Assert.NotEqual(usuario.SenhaUsuario, new Criptografia().Encriptografar("4321"));

        Assert.True(UsuariosDAO.GravarUltimoAcesso(usuario));
        Assert.True(ConfiguracoesDAO.AtualizarDataUltimoAcesso());
        ConfiguracoesDAO.Recuperar();

        // the next login refuses when the clock is earlier than the last access: now it is not
        DateTime ultimoAcesso = Auxiliar.IsDate(Parametros.Configuracao.DataHoraUltimoAcesso);
        Assert.True(ultimoAcesso > DateTime.Now.AddMinutes(-5));
        Assert.False(DateTime.Now.AddMinutes(1) < ultimoAcesso);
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
