/*
 * Starts the WPF program. The constructor sets the pt-BR language on every element, so bindings
 * read and show numbers and dates that way, and it builds the generic host whose container holds
 * the shared services and the windows added by AddWindows. OnStartup starts the host, loads this
 * machine's registry settings and records the assembly version. It then shows the license window
 * when Conexao.GetInstance() is null, and the login window otherwise. Other code resolves windows
 * through GetWindow, and OnExit stops the host.
 */
using Advanced.DependencyInjection;
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Helpers.Logging;
using Advanced.Repository;
using Advanced.Repository.Services;
using Advanced.View;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Net.Http;
using System.Windows;
using System.Windows.Markup;

namespace Advanced
{
    /// <summary>O início do programa: os serviços e janelas (AppHost), as configurações desta máquina e a primeira janela.</summary>
    public partial class App : Application
    {
        public static IHost AppHost { get; private set; }

        public App()
        {
            // as ligações (preços, taxas) leem e mostram números e datas como o usuário digita: pt-BR
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage("pt-BR")));
            // Built in the constructor so AppHost exists before OnStartup or any GetWindow call
            // uses it.
            AppHost = Host.CreateDefaultBuilder()
                .ConfigureServices(services =>
                {
                    // Registered as an instance, so every consumer gets this same client.
                    services.AddSingleton(new HttpClient());
                    services.AddSingleton<HttpClientService>();
                    services.AddSingleton<AuthenticationService>();
                    services.AddSingleton<ErrorHandler>();
                    services.AddSingleton<SincronizacaoVellaVik>();
                    services.AddSingleton<ILoggerService, LoggerService>();
                    services.AddWindows();
                })
                .Build();
        }

        /// <summary>
        /// GetRequiredService throws when T is not registered, so any window asked for here has to
        /// be added by AddWindows.
        /// </summary>
        public static T GetWindow<T>() where T : class => AppHost.Services.GetRequiredService<T>();

        protected override async void OnStartup(StartupEventArgs e)
        {
            await AppHost.StartAsync();
            base.OnStartup(e);

            Auxiliar.CarregarConfiguracoesRegistro();
            // Falls back to an empty string when the assembly carries no version.
            Parametros.Configuracao.VersaoSistema = typeof(App).Assembly.GetName().Version?.ToString() ?? string.Empty;

            if (Conexao.GetInstance() is null)
                GetWindow<AutenticacaoLicencaWindow>().Show();
            else
                GetWindow<LoginWindow>().Show();
        }

        protected override async void OnExit(ExitEventArgs e)
        {
            await AppHost.StopAsync();
            base.OnExit(e);
        }
    }
}
