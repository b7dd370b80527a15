using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using AlveTra.API.Configurations;
using AlveTra.API.Infra.Data;
using System.Globalization;

// O código lê e escreve datas e números como no Windows em português, onde o servidor rodava.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
// Configurações (servidor, banco, usuário, senha) do arquivo lido por Auxiliar.CarregarConfiguracoesRegistro;
// o banco é criado/atualizado como na configuração inicial do desktop.
Auxiliar.CarregarConfiguracoesRegistro();
// The update runs only when VerificarBanco returns true for the configured database.
if (Connection.VerificarBanco(Conexao.GetInstance().BancoDados))
    Connection.AtualizarBanco();
// Loaded into static state before the host is built, so configuration such as the comanda printer
// is set from the first request.
ConfiguracoesDAO.Recuperar();

var builder = WebApplication.CreateBuilder(args);
// nomes no JSON como escritos nas classes (erro, lista, ListarComandasResult, CodigoComanda...)
builder.Services.AddControllers().AddJsonOptions(o => o.JsonSerializerOptions.PropertyNamingPolicy = null);
builder.Services.AddRepositoryScope();
builder.Services.AddServiceScope();
builder.Services.AddScoped<DbSession>();
builder.Services.AddTransient<ExceptionMiddleware>();
builder.Services.AddHttpClient<HttpClientService>();
builder.Services.AddSwaggerConfiguration();

var app = builder.Build();
// Added first, so it wraps Swagger and every controller.
app.UseMiddleware<ExceptionMiddleware>();
app.UseSwaggerConfiguration();
app.MapControllers();
app.Run();
