/*
 * Registers the application's repository and service implementations with the ASP.NET Core
 * container, so controllers and other classes can receive them by interface through constructor
 * injection. Both extension methods must run on the IServiceCollection before the service provider
 * is built. Their relative order does not matter, because nothing is resolved until a request
 * needs it. Every registration here is scoped: one instance per request scope, shared by all
 * consumers within that request and disposed with it.
 */
using AlveTra.API.Infra.Repository;
using AlveTra.API.Infra.Repository.Financeiro.Caixas;
using AlveTra.API.Infra.Repository.Financeiro.Pagamentos;
using AlveTra.API.Infra.Repository.Financeiro.TabelasPreco;
using AlveTra.API.Infra.Repository.Integracoes;
using AlveTra.API.Infra.Repository.Localizacao;
using AlveTra.API.Infra.Repository.Pessoa;
using AlveTra.API.Infra.Repository.Produto.Categorias;
using AlveTra.API.Infra.Repository.Produto.Complementos;
using AlveTra.API.Infra.Repository.Produto.Mercadorias;
using AlveTra.API.Infra.Repository.Produto.Observacoes;
using AlveTra.API.Infra.Repository.Sistema;
using AlveTra.API.Infra.Repository.Venda;
using AlveTra.API.Infra.Repository.Venda.Comandas;
using AlveTra.API.Infra.Repository.Venda.Deliveries;
using AlveTra.API.Infra.Repository.Venda.Promocoes;
using AlveTra.API.Infra.Service.Financeiro.Caixas;
using AlveTra.API.Infra.Service.Financeiro.Pagamentos;
using AlveTra.API.Infra.Service.Financeiro.TabelasPreco;
using AlveTra.API.Infra.Service.Integracoes;
using AlveTra.API.Infra.Service.Localizacao;
using AlveTra.API.Infra.Service.Pessoa;
using AlveTra.API.Infra.Service.Produto.Categorias;
using AlveTra.API.Infra.Service.Produto.Mercadorias;
using AlveTra.API.Infra.Service.Produto.Observacoes;
using AlveTra.API.Infra.Service.Sistema;
using AlveTra.API.Infra.Service.Venda;
using AlveTra.API.Infra.Service.Venda.Comandas;
using AlveTra.API.Infra.Service.Venda.Deliveries;
using AlveTra.API.Infra.Service.Venda.Promocoes;
using AlveTra.API.Infra.Service.Produto.Complementos;

namespace AlveTra.API.Configurations
{
    /// <summary>
    /// Static holder for IServiceCollection extension methods with no state of its own. Calling a
    /// method twice appends every registration again, and resolving a single instance then uses the
    /// last one added.
    /// </summary>
    public static class DependencyInjectionConfig
    {
        /// <summary>
        /// Maps each repository interface to its concrete class. To swap an implementation, change
        /// the pair on that line rather than adding a second registration for the same interface.
        /// </summary>
        public static void AddRepositoryScope(this IServiceCollection services)
        {
            // The Infra. prefix makes the compiler bind to the Repository class rather than the
            // Repository namespace segment that shares its name.
            services.AddScoped<IRepository, Infra.Repository.Repository>();
            services.AddScoped<ICaixaRepository, CaixaRepository>();
            services.AddScoped<IFormaPagamentoRepository, FormaPagamentoRepository>();
            services.AddScoped<IOperadoraRepository, OperadoraRepository>();
            services.AddScoped<ITabelaPrecoRepository, TabelaPrecoRepository>();
            services.AddScoped<IBalancaRepository, BalancaRepository>();
            services.AddScoped<IEnderecoRepository, EnderecoRepository>();
            services.AddScoped<IBairroRepository, BairroRepository>();
            services.AddScoped<IClienteRepository, ClienteRepository>();
            services.AddScoped<IUsuarioRepository, UsuarioRepository>();
            services.AddScoped<ICategoriaRepository, CategoriaRepository>();
            services.AddScoped<IComplementorRepository, ComplementoRepository>();
            services.AddScoped<ITipoComplementoRepository, TipoComplementoRepository>();
            services.AddScoped<IMercadoriaRepository, MercadoriaRepository>();
            services.AddScoped<IObservacaoRepository, ObservacaoRepository>();
            services.AddScoped<IConfiguracaoRepository, ConfiguracaoRepository>();
            services.AddScoped<IComandaRepository, ComandaRepository>();
            services.AddScoped<IComandaItemRepository, ComandaItemRepository>();
            services.AddScoped<IDeliveryRepository, DeliveryRepository>();
            services.AddScoped<IPromocaoRepository, PromocaoRepository>();
            services.AddScoped<IPedidoRepository, PedidoRepository>();
        }

        /// <summary>
        /// Maps each service interface to its implementation, also scoped. If a service's
        /// constructor asks for a repository registered above, the container gives it the same
        /// repository instance that everything else in that request gets. If a service depends on
        /// an interface not registered here, it cannot be constructed, and resolving it throws.
        /// </summary>
        public static void AddServiceScope(this IServiceCollection services)
        {
            services.AddScoped<ICaixaService, CaixaService>();
            services.AddScoped<IFormaPagamentoService, FormaPagamentoService>();
            services.AddScoped<IOperadoraService, OperadoraService>();
            services.AddScoped<IEnderecoService, EnderecoService>();
            services.AddScoped<ITabelaPrecoService, TabelaPrecoService>();
            services.AddScoped<IBalancaService, BalancaService>();
            services.AddScoped<IVellaVikService, VellaVikService>();
            services.AddScoped<IBairroService, BairroService>();
            services.AddScoped<IClienteService, ClienteService>();
            services.AddScoped<IUsuarioService, UsuarioService>();
            services.AddScoped<ICategoriaService, CategoriaService>();
            services.AddScoped<IComplementoService, ComplementoService>();
            services.AddScoped<IMercadoriaService, MercadoriaService>();
            services.AddScoped<IObservacaoService, ObservacaoService>();
            services.AddScoped<IAcessoService, AcessoService>();
            services.AddScoped<IConfiguracaoService, ConfiguracaoService>();
            services.AddScoped<IImpressaoService, ImpressaoService>();
            services.AddScoped<IComandaService, ComandaService>();
            services.AddScoped<IDeliveryService, DeliveryService>();
            services.AddScoped<IPromocaoService, PromocaoService>();
            services.AddScoped<IPedidoService, PedidoService>();
        }
    }
}
