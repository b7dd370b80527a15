using Microsoft.OpenApi.Models;

namespace AlveTra.API.Configurations
{
    public static class SwaggerConfig
    {
        /// <summary>
        /// Extensão para configurar o Swagger na coleção de services
        /// </summary>
        public static void AddSwaggerConfiguration(this IServiceCollection services)
        {
            services.AddSwaggerGen(setup =>
            {
                // The document name "v1" must match the path segment used by the UI endpoint in
                // UseSwaggerConfiguration, or the UI cannot load the spec.
                setup.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "API Cristal Servidor Comanda Garçom",
                    Description = "API responsável por comunicar com Aplicativo e Desktop."
                });
            });
        }

        /// <summary>
        /// Extensão para usar a configuração do Swagger no pipeline
        /// </summary>
        public static void UseSwaggerConfiguration(this IApplicationBuilder app)
        {
            // Serves the JSON document that the UI below fetches.
            app.UseSwagger();
            app.UseSwaggerUI(setup =>
            {
                // Path and label follow the "v1" document registered in AddSwaggerConfiguration.
                setup.SwaggerEndpoint("/swagger/v1/swagger.json", "v1");
            });
        }
    }
}
