/*
 * Runs the login screen: it fills the user list when built, restores any remembered user and
 * password when loaded, and checks a login in a fixed order. That order is a clock-rollback check,
 * then a license-days check, then a password match. Only after these does it save the remember-me
 * choice, record the access, load menu permissions and show the optional review, contingency and
 * invoice prompts before opening the main window. Every step reads and writes the shared static
 * Parametros settings, so the order in AutenticarUsuario decides which values each later step
 * sees.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Advanced.Fiscal;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Services;
using Advanced.Helpers.Logging;
using Advanced.View.VellaVikOnline;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly HttpClientService _httpClientService;
        private readonly AuthenticationService _authenticationService;
        /// <summary>
        /// Static, so it outlives this window instance; it is replaced each time the settings
        /// button is clicked.
        /// </summary>
        private static AutenticacaoLicencaWindow _autenticacaoLicencaWindow;
        private readonly ILoggerService _logger;

        #region Propriedades

        /// <summary>
        /// Starts as an empty list so Count can be read before any reply arrives;
        /// ObterAvaliacoesAsync replaces it only when the request returns no error message.
        /// </summary>
        private List<PedidoFinalizadoVellaVik> Avaliacoes { get; set; } = new List<PedidoFinalizadoVellaVik>();

        #endregion

        public LoginWindow(AuthenticationService authenticationService, HttpClientService httpClientService, ILoggerService logger)
        {
            _httpClientService = httpClientService;
            _authenticationService = authenticationService;
            _logger = logger;
            Log.Information("Login Iniciado");
            // InitializeComponent must run before cboUsuario is used, because the named controls
            // are created inside it.
            InitializeComponent();
            Title = Parametros.NOME_SISTEMA;
            cboUsuario.ItemsSource = UsuariosDAO.ListarMin();
        }

        /// <summary>
        /// Declared async void to match the WPF click handler signature, and awaits the whole login
        /// sequence.
        /// </summary>
        private async void btnEntrar_Click(object sender, RoutedEventArgs e)
        {
            await AutenticarUsuario();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // RecuperarInformacoes runs here rather than in the constructor, after the user list
            // is bound, so the saved user can be found among the combo items.
            Auxiliar.FinalizarLoading();

            RecuperarInformacoes();

            cboUsuario.Focus();
        }

        private void btnConfiguracoes_Click(object sender, RoutedEventArgs e)
        {
            _autenticacaoLicencaWindow = App.GetWindow<AutenticacaoLicencaWindow>();
            // The license dialog is modal, and this login window closes when it returns, whatever
            // its result.
            _autenticacaoLicencaWindow.ShowDialog();
            this.Close();
        }

        private void btnAreaDoClienteLogin_Click(object sender, RoutedEventArgs e)
        {
            // Substring(0, 4) needs the stored document number to have at least four characters.
            Auxiliar.StartProcess($"{Parametros.URL_PORTAL_PEDIDOS}/Login?cnpj={Parametros.Configuracao.CpfCnpjCliente}&pass={Parametros.Configuracao.CpfCnpjCliente.Substring(0,4)}"); 
        }

        #region Metodos

        private void RecuperarInformacoes()
        {
            try
            {
                // Loads the settings into Parametros.Configuracao before CodigoUsuario is read
                // below.
                ConfiguracoesDAO.Recuperar();
                // Zero means nothing is remembered; AutenticarUsuario writes zero when the
                // remember-me box is unchecked.
                if (Parametros.Configuracao.CodigoUsuario != 0)
                {
                    // FindIndex returns -1 when the saved user is no longer in the list, which
                    // leaves the combo with no selection.
                    cboUsuario.SelectedIndex = cboUsuario.Items.Cast<UsuarioMin>().ToList().FindIndex(u => u.CodigoUsuario == Parametros.Configuracao.CodigoUsuario);
                    pwdSenha.Password = Parametros.Configuracao.SenhaUsuario;
                    chkLembrarInformacoes.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private async Task AutenticarUsuario()
        {
            // When no item is selected, the else branch at the end shows a message and nothing
            // else runs.
            if (cboUsuario.SelectedItem is UsuarioMin usuarioMin)
            {
                _logger.LogInformation("Autenticando usuário, {@usu}", "Autenticação", usuarioMin);
                _logger.LogInformation("Ultimo acesso em {DataHoraUltimoAcesso}", "Autenticação", Parametros.Configuracao.DataHoraUltimoAcesso);
                // The computer clock being earlier than the saved last-access time counts as a
                // rollback. For example, a last access of 10:00 with the clock now at 09:00 blocks
                // the login.
                if (DateTime.Now < Auxiliar.IsDate(Parametros.Configuracao.DataHoraUltimoAcesso))
                {
                    string texto = $"Tentativa de Burlar a Licença | Usuário: {cboUsuario.Text} | Dias de Licença: {Parametros.QuantidadeDiasLicenca} | Data do Computador: {DateTime.Now} | Data do Último Acesso: {Parametros.Configuracao.DataHoraUltimoAcesso} | Computador: {Environment.MachineName} | Usuário: {Environment.UserName}";
                    var Erro = new LogErroWS
                    {
                        Sistema = 1,
                        Log = Encoding.Default.GetBytes(texto),
                        CNPJ = Parametros.Configuracao.CpfCnpjCliente,
                        InformacoesAdicionais = $"Usuário: {Environment.UserName} | Domínio: {Environment.UserDomainName} | Computador: {Environment.MachineName} | Versão Sistema: {Parametros.Configuracao.VersaoSistema}",
                        VersaoSistema = Parametros.Configuracao.VersaoSistema
                    };
                    _logger.LogWarning("Data Ultimo acesso Inválida, enviando log de erro...", "Autenticação");
                    // The API reply is only logged; the message below is shown and the login stops
                    // whatever the post returns.
                    var retornoAPI = await _httpClientService.PostAsync<string>($"{Parametros.URL_API_GERENCIADOR}/Geral/EnviarLogErro", Erro, true);
                    Log.Warning("Data Ultimo acesso Inválida retorno: {@retorno}", retornoAPI);

                    Auxiliar.ExibirMensagem("Houve uma tentativa de burlar a licença do sistema e o setor de desenvolvimento foi notificado.", Parametros.NOME_SISTEMA); 
                    return;
                }

                Log.Information("Dias Licensa atual: {QuantidadeDiasLicenca}", Parametros.QuantidadeDiasLicenca);
                // The remote license check runs only when the cached day count is zero or
                // negative.
                if (Parametros.QuantidadeDiasLicenca <= 0)
                {
                    Parametros.QuantidadeDiasLicenca = await _authenticationService.VerificarLicenca(false);
                    Log.Information("Dias Licensa obtidos: {QuantidadeDiasLicenca}", Parametros.QuantidadeDiasLicenca);
                    if (Parametros.QuantidadeDiasLicenca <= 0)
                    {
                        // When the refreshed count is still not positive, the emergency license
                        // dialog decides the outcome, and closing it without a true result ends
                        // the login.
                        var licencaEmergenciaWindow = App.AppHost.Services.GetRequiredService<LicencaEmergenciaWindow>();
                        licencaEmergenciaWindow.ShowDialog();
                        if (licencaEmergenciaWindow == null || licencaEmergenciaWindow.DialogResult != true)
                            return;
                    }
                    // Saves the settings after the license refresh, then checks the day count
                    // again so a login with no days left still stops.
                    ConfiguracoesDAO.Gravar();

                    if (Parametros.QuantidadeDiasLicenca <= 0)
                        return;
                }

                Usuario usuario = UsuariosDAO.Recuperar(usuarioMin.CodigoUsuario);
                // The typed password is encrypted and compared for equality with the stored value,
                // so encrypting the same text must always give the same result.
                string senha = new Criptografia().Encriptografar(pwdSenha.Password);

                // A user whose name is blank is rejected with the same message as a wrong
                // password.
                if (String.IsNullOrWhiteSpace(usuario.NomeUsuario) || usuario.SenhaUsuario != senha)
                {
                    cboUsuario.Focus();
                    Auxiliar.ExibirMensagem("Usuário ou senha inválida.", Title);
                    return;
                }

                #region Parametros
                // The nullable checkbox state is turned into text before being parsed by IsBool.
                if (Auxiliar.IsBool(chkLembrarInformacoes.IsChecked.ToString()))
                {
                    Parametros.Configuracao.CodigoUsuario = usuarioMin.CodigoUsuario;
                    Parametros.Configuracao.SenhaUsuario = pwdSenha.Password;
                }
                else
                {
                    Parametros.Configuracao.CodigoUsuario = 0;
                    Parametros.Configuracao.SenhaUsuario = String.Empty;
                }

                // Must follow the two assignments above, because it persists the remember-me
                // values they set.
                Auxiliar.GravarConfiguracoesRegistro();
                // Parametros.Usuario is set before the permissions query and the later prompts,
                // which read the logged-in user from the shared settings.
                Parametros.Usuario = usuario;
                UsuariosDAO.GravarUltimoAcesso(usuario);
                ConfiguracoesDAO.AtualizarDataUltimoAcesso();
                Parametros.PermissoesMenu = PermissoesMenuDAO.Listar(usuario);
                // A missing menu entry falls back to a new PermissaoMenu, so the permission check
                // below never reads from null.
                PermissaoMenu permissaoMenuVellaVik = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Avaliações VellaVik" && p.NomeModulo == enumModulo.VellaVik) ?? new PermissaoMenu();
                // Unanswered reviews are fetched only when both configuration flags are on and the
                // user may view that menu.
                if (Parametros.Configuracao.isUtilizarClienteDelivery && Parametros.Configuracao.IsPodeUtilizarVellaVik && permissaoMenuVellaVik.isVisualizar)
                    await ObterAvaliacoesAsync();

                await ExibirMensagemContingenciaAsync();
                #endregion

                ExibirMensagemFaturaAberta();

                // ShowDialog blocks here until the main window closes, and only then does the
                // login window close.
                if (!Auxiliar.IsAbertoWindow<MainWindow>())
                    App.AppHost.Services.GetRequiredService<MainWindow>().ShowDialog();

                this.Close();
            }
            else
                Auxiliar.ExibirMensagem("Nenhum usuário foi selecionado.", Title);
        }

        private void ExibirMensagemFaturaAberta()
        {
            // The prompt appears at three or fewer remaining days: 3 days left shows it, 4 does
            // not.
            if (Parametros.QuantidadeDiasLicenca <= 3)
                if (Auxiliar.ExibirMensagem("Fatura disponível. Deseja pagar agora?", "Cobrança Disponível", MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                    Auxiliar.StartProcess($"{Parametros.URL_PORTAL_PEDIDOS}/Login?cnpj={Parametros.Configuracao.CpfCnpjCliente}&pass={Parametros.Configuracao.CpfCnpjCliente.Substring(0, 4)}");
        }

        private async Task ExibirMensagemContingenciaAsync()
        {
            if (Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                int qtdNF = NotasFiscaisDAO.RecuperarQuantidadeContingencia();
                // The count is reported before the user is asked, even when it is zero.
                await EnviarQtdContingenciaAsync(qtdNF);
                if (qtdNF > 0)
                {
                    if (!Auxiliar.ExibirMensagem($"{qtdNF} {Auxiliar.StrSingularPlural(qtdNF, "nota está", "notas estão")} em contingência. Deseja tentar enviar agora?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                        return;

                    // The loading indicator started here is closed at the end of
                    // EnviarContingenciasAsync.
                    Auxiliar.IniciarLoading(string.Empty, true, true);
                    await EnviarContingenciasAsync();
                }
            }
        }

        private async Task EnviarQtdContingenciaAsync(int qtdNF)
        {
            // Debug runs skip the report entirely.
            if (Parametros.IsDebug)
                return;

            string url = $"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/Empresa/AtualizarQuantidadeNFContingencia";
            var retorno = await _httpClientService.PostAsync<string>(url, new { cnpjEmpresa = Parametros.Configuracao.CpfCnpjCliente, qtd = qtdNF }, false, 25);
            // A non-empty Mensagem in the reply is passed to the error helper, and the login
            // continues either way.
            if (!String.IsNullOrWhiteSpace(retorno?.Mensagem))
                Auxiliar.RecuperarErro(new Exception(retorno.Mensagem), false);
        }

        private async Task ObterAvaliacoesAsync()
        {
            string url = $"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/PedidoFinalizado/ListarAvaliacoesSemResposta?empresa={Parametros.Configuracao.CodigoEmpresaAlimentare}";
            var retorno = await _httpClientService.GetAsync<List<PedidoFinalizadoVellaVik>>(url, 30);
            // Any error message stops here quietly and leaves Avaliacoes as it was.
            if (!String.IsNullOrWhiteSpace(retorno.Mensagem))
                return;

            Avaliacoes = retorno.Retorno;
            // Closes the loading indicator before the question dialog is shown.
            Auxiliar.FinalizarLoading();
            if (Avaliacoes.Count > 0)
            {
                // Picks singular or plural wording: one item gives the singular text, and 3 gives
                // "3 avaliações não respondidas".
                string avaliacao = "1 avaliação não respondida";
                if (Avaliacoes.Count > 1)
                    avaliacao = $"{Avaliacoes.Count} avaliações não respondidas";

                if (Auxiliar.ExibirMensagem($"O seu estabelecimento possui {avaliacao} de clientes do VellaVik. Deseja visualizar?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                {
                    // An already open reviews window is closed first, so a fresh instance is the
                    // one shown.
                    if (Auxiliar.IsAbertoWindow<AvaliacoesWindow>())
                        Functions.Functions.ObterWindow<AvaliacoesWindow>().Close();

                    App.AppHost.Services.GetRequiredService<AvaliacoesWindow>().Show();
                }
            }
        }

        private async Task EnviarContingenciasAsync()
        {
            try
            {
                // Each note in contingency is switched to normal emission and resent along with
                // its items and payments.
                List<NotaFiscal> listaNF = NotasFiscaisDAO.ListarEmContingencia();
                foreach (var nota in listaNF)
                {
                    nota.TipoEmissao = TipoEmissao.teNormal;
                    var retorno = await EnvioFiscal.EnviarAsync(new ParametrosEnvioNotaFiscal
                    {
                        NotaFiscal = nota,
                        Itens = NotasFiscaisDAO.ListarItensPorNotaFiscal(nota.CodigoNotaFiscal),
                        Pagamentos = NotasFiscaisDAO.ListarPagamentosPorNotaFiscal(nota.CodigoNotaFiscal),
                        IsVisualizarDanfePDF = true,
                        IsImprimirDanfeNFCe = false
                    });

                    // Only a status of 100 in the first tuple item clears the contingency flag on
                    // the loaded note.
                    if (retorno.Item1 == 100)
                        nota.IsContingencia = false;
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            // Runs after both a full pass and a caught error, closing the indicator opened in
            // ExibirMensagemContingenciaAsync.
            Auxiliar.FinalizarLoading();
        }

        #endregion
    }
}
