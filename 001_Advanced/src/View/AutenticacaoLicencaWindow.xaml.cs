/*
 * Collects the licensee's identity and database connection details in a WPF window, checks the
 * license and then runs first-use setup before handing over to the login window. The Enter click
 * validates the fields and writes them into the shared static configuration and connection
 * instance. It then awaits AutenticarAsync: a positive license day count leads to
 * GravarConfiguracoesRegistro, a connection test and possibly creating a database user. When
 * connected, ConfiguraPrimeiroUso runs the service and database steps and swaps to LoginWindow. A
 * separate reset action clears stored settings and shuts the application down after a permission
 * check and a confirmation.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Helpers.Logging;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using static Advanced.Domain.Entities.Conexao;
using static Advanced.Domain.Entities.Parametros;
using static Advanced.Functions.Auxiliar;
using static Advanced.Functions.Functions;
using static Advanced.Repository.Connection;

namespace Advanced.View;

public partial class AutenticacaoLicencaWindow : Window
{
    private readonly AuthenticationService _authentticationService;
    private readonly ErrorHandler _errorHandler;
    private readonly ILoggerService _logger;

    /// <summary>
    /// Static, so every instance of this window refers to the same login window reference.
    /// </summary>
    private static LoginWindow? _loginWindow;
    /// <summary>
    /// Set only when the connection test in AutenticarAsync succeeds, and checked afterwards to
    /// choose between the error message and first-use setup.
    /// </summary>
    private bool PossuiConexao { get; set; }
    /// <summary>
    /// Becomes true only after the database steps in ConfiguraPrimeiroUso succeed; it gates the
    /// switch to the login window.
    /// </summary>
    private bool ConfigurouSistema { get; set; }

    public AutenticacaoLicencaWindow(AuthenticationService authenticationService, ErrorHandler errorHandler, ILoggerService logger)
    {
        _authentticationService = authenticationService;
        _errorHandler = errorHandler;
        _logger = logger;

        Serilog.Log.Information("Autenticação Iniciada");

        InitializeComponent();
        DefinirConfiguracoes();
    }
    #region Configurações

    void DefinirConfiguracoes()
    {
        // With no connection instance the fields stay empty and the title keeps its XAML value.
        if (GetInstance() == null)
            return;

        txtCPFCNPJ.Text = Parametros.Configuracao.CpfCnpjCliente;
        txtNomeLicenciado.Text = Parametros.Configuracao.NomeLicenciado;
        txtServidor.Text = GetInstance().Servidor;
        txtBancoDados.Text = GetInstance().BancoDados;
        txtUsuario.Text = GetInstance().Usuario;
        pwdSenha.Password = GetInstance().Senha;
        Title = NOME_SISTEMA;
    }
    #endregion

    #region Eventos

    private async void btnEntrar_Click(object sender, RoutedEventArgs e)
    {
        // Fields are checked in screen order, and whitespace-only text counts as empty; the first
        // failing field gets focus and its message, and nothing else runs.
        if (string.IsNullOrWhiteSpace(txtCPFCNPJ.Text))
        {
            txtCPFCNPJ.Focus();
            ExibirMensagem("CPF/CNPJ não informado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
            return;
        }
        if (string.IsNullOrWhiteSpace(txtNomeLicenciado.Text))
        {
            txtNomeLicenciado.Focus();
            ExibirMensagem("Nome não informado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
            return;
        }
        if (string.IsNullOrWhiteSpace(txtServidor.Text))
        {
            txtServidor.Focus();
            ExibirMensagem("Servidor não informado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
            return;
        }
        if (string.IsNullOrWhiteSpace(txtBancoDados.Text))
        {
            txtBancoDados.Focus();
            ExibirMensagem("Banco de Dados não informado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
            return;
        }
        if (string.IsNullOrWhiteSpace(txtUsuario.Text))
        {
            txtUsuario.Focus();
            ExibirMensagem("Usuário não informado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
            return;
        }
        if (string.IsNullOrWhiteSpace(pwdSenha.Password))
        {
            pwdSenha.Focus();
            ExibirMensagem("Senha não informada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
            return;
        }

        // The typed values go into shared state before the license check, so they stay in memory
        // even when the license or connection later fails.
        Parametros.Configuracao.CpfCnpjCliente = txtCPFCNPJ.Text;
        Parametros.Configuracao.NomeLicenciado = txtNomeLicenciado.Text;
        // Later steps read these values back through the parameterless GetInstance().
        GetInstance(txtServidor.Text, txtBancoDados.Text, txtUsuario.Text, pwdSenha.Password);

        // The loading indicator opened here is closed inside AutenticarAsync, after the license
        // and connection work.
        IniciarLoading("Autenticando Licença...");
        await AutenticarAsync();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    private async Task AutenticarAsync()
    {
        try
        {
            _logger.LogInformation("Verificando licensa...", "Autenticação");

            // The result is kept in the shared QuantidadeDiasLicenca; zero or a negative value is
            // treated as no license and skips all further setup.
            QuantidadeDiasLicenca = await _authentticationService.VerificarLicenca(false);
            _logger.LogInformation("Dias Licensa obtidos: {QuantidadeDiasLicenca}", "Autenticação", QuantidadeDiasLicenca);
            if (QuantidadeDiasLicenca > 0)
            {
                GravarConfiguracoesRegistro();

                AtualizarLoading("Buscando Servidor...");
                if (Connection.TestarConexao(false))
                {
                    PossuiConexao = true;
                    // The user is created only when an instance exists, its database is found, and
                    // VerificarExistenciaUsuario returns false. The password is passed through
                    // EscaparValorSql because it is placed inside a quoted SQL literal.
                    if (GetInstance() != null && VerificarExistenciaBanco(GetInstance().BancoDados) && !VerificarExistenciaUsuario())
                    {
                        ExecutarComando($"CREATE USER 'root'@'%' IDENTIFIED BY '{EscaparValorSql(GetInstance().Senha)}';");
                        ExecutarComando("GRANT ALL PRIVILEGES ON *.* TO 'root'@'%' WITH GRANT OPTION;");
                        ExecutarComando("FLUSH PRIVILEGES;");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The error is reported and then rethrown, so FinalizarLoading and the messages below
            // do not run on this path.
            RecuperarErro(ex);
            throw;
        }

        FinalizarLoading();

        // The branch runs after the loading indicator is closed, so each message appears without
        // it.
        if (QuantidadeDiasLicenca > 0)
        {
            if (!PossuiConexao)
            {
                ExibirMensagem("Não foi possível estabelecer conexão com o banco de dados.", NOME_SISTEMA, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }

            IniciarLoading("Configurando Sistema...");
            ConfiguraPrimeiroUso();
        }
        else
        {
            ExibirMensagem("Licença indisponível.", "Verificação da Licença", MessageBoxTipo.OK, MessageBoxImagem.Erro);
        }
    }

    /// <summary>
    /// Backslashes are doubled and single quotes doubled, e.g. ab'c\d becomes ab''c\\d; null
    /// becomes an empty string.
    /// </summary>
    private static string EscaparValorSql(string? valor)
    {
        return (valor ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
    }

    private void ConfiguraPrimeiroUso()
    {
        _logger.LogInformation("Configurando Firewalls...", "Autenticação");

        // Port, service removal and service creation steps run only when the connection instance
        // reports IsServidor.
        if (GetInstance().IsServidor)
        {
            _logger.LogInformation("IP Servidor: {Servidor}", "Autenticação", GetInstance().Servidor);
            AtualizarLoading("Liberando Portas...");
            LiberarPortasFirewall();

            var executavel = AppDomain.CurrentDomain.BaseDirectory + NOME_EXECUTAVEL_SERVICO;

            // An existing service is always stopped, but it is deleted only when the executable
            // file is present; otherwise it stays stopped until the start step further down.
            if (VerificarExistenciaServico(NOME_SERVICO))
            {
                _logger.LogInformation("Iniciando configuração do Servidor", "Autenticação");
                AtualizarLoading("Excluindo Servidor...");
                PararServico(NOME_SERVICO);

                if (File.Exists(executavel))
                    ExcluirServico();
            }

            AtualizarLoading("Criando Servidor...");
            if (File.Exists(executavel))
                CriarServico();
        }

        // Uses the local TestarConexao, which returns false instead of throwing, so a failed test
        // only leaves ConfigurouSistema false.
        if (TestarConexao() && VerificarBanco(GetInstance().BancoDados))
        {
            GravarConfiguracoesRegistro();
            AtualizarBanco();
            ImportarDados();

            // Restarts the service created or kept above.
            if (VerificarExistenciaServico(NOME_SERVICO))
                IniciarServico(NOME_SERVICO);

            ConfigurouSistema = true;
        }

        FinalizarLoading();

        // When setup did not complete, this window stays open with no extra message.
        if (ConfigurouSistema)
        {
            // The login window is shown only if it is not already loaded, but it is activated in
            // both cases before this window closes.
            _loginWindow = App.GetWindow<LoginWindow>();
            if (!_loginWindow.IsLoaded)
                _loginWindow.Show();

            _loginWindow.Activate();

            Close();
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Closes any open login window, so this window and the login window are not open together.
        if (IsAbertoWindow<LoginWindow>())
            ObterWindow<LoginWindow>().Close();

        FinalizarLoading();
        txtCPFCNPJ.Focus();
    }

    private void btnResetarConfiguracoes_Click(object sender, RoutedEventArgs e)
    {
        ResetarConfiguracoes();
    }

    private bool TestarConexao()
    {
        bool retorno = false;
        try
        {
            if (GetInstance() != null)
            {
                if (Connection.TestarConexao(true))
                    retorno = true;
            }
        }
        catch (Exception ex)
        {
            RecuperarErro(ex);
        }
        return retorno;
    }

    private void ResetarConfiguracoes()
    {
        try
        {
            // User code 1 skips the check; any other user needs ExibirPermissaoLogin to return a
            // nonzero value from the admin list.
            if (Usuario.CodigoUsuario != 1 && ExibirPermissaoLogin("Você não possui permissão para limpar as configurações.", UsuariosDAO.ListarUsuarioAdmin()) == 0)
            {
                ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }

            if (!ExibirMensagem("Confirma resetar as configurações?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                return;

            LimparConfiguracoesRegistro();

            // The application shuts down right after the settings are cleared instead of
            // continuing with the old in-memory values.
            Application.Current.Shutdown();
        }
        catch (Exception ex)
        {
            RecuperarErro(ex);
        }
    }
    #endregion
}
