/*
 * Registers the application's windows with the dependency-injection container so they can be
 * resolved from the service provider.
 */
using Advanced.Functions;
using Advanced.View;
using Advanced.View.Cadastros;
using Advanced.View.VellaVikOnline;
using Advanced.View.Vendas;
using Microsoft.Extensions.DependencyInjection;

namespace Advanced.DependencyInjection
{
    public static class WindowInjection
    {
        public static void AddWindows(this IServiceCollection services)
        {
            // A singleton gives one shared instance per provider, so MainWindow and
            // FrenteCaixaWindow keep their state across resolutions.
            services.AddSingleton<MainWindow>();
            // Each resolution of a transient window builds a new instance.
            services.AddTransient<LoginWindow>();
            services.AddTransient<AutenticacaoLicencaWindow>();
            services.AddTransient<LicencaEmergenciaWindow>();
            services.AddTransient<AvaliacoesWindow>();
            services.AddTransient<BairrosWindow>();
            services.AddTransient<PedidoFinalizacaoWindow>();
            services.AddSingleton<FrenteCaixaWindow>();
        }
    }
}
