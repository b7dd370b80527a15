/*
 * Packages an exception, the calling method's name and its arguments into a serialized log entry.
 * It posts that entry to the management API's error-log endpoint together with client and machine
 * details. Objects that are not exceptions are ignored.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using System.Text;

namespace Advanced.Repository;

public class ErrorHandler(HttpClientService httpClientService)
{

    private string Message { get; set; } = string.Empty;
    private string MethodName { get; set; } = string.Empty;
    private DateTime HappenedAt { get; set; }
    private string Trace { get; set; }
    private object[] Parameters { get; set; }
    private string Payload { get; set; }
    private readonly HttpClientService _httpClientService = httpClientService;

    public async Task HandleErrorAsync(object exception, string methodName = "", params object[] parameters)
    {
        if (exception is not Exception ex)
            return;


        // The static lock serializes filling the properties and building the payload across all
        // instances and threads.
        lock (_lock)
        {
            Message = GetMessage(ex);
            MethodName = methodName;
            HappenedAt = DateTime.Now;
            Trace = ex.StackTrace;
            Parameters = parameters;
            // Payload is a serialized tuple of message, method name, time, stack trace and
            // parameters, and it becomes the byte array of the log model below.
            Payload = Auxiliar.Serializar<(string message, string methodName, DateTime happenedAt, string trace, object[] parameters)>((Message, MethodName, HappenedAt, Trace, Parameters));
        }

        var model = new LogErroWS
        {
            Sistema = 1,
            Log = Encoding.Default.GetBytes(Payload),
            CNPJ = Parametros.Configuracao.CpfCnpjCliente,
            InformacoesAdicionais = $"Usuário: {Environment.UserName} | Domínio: {Environment.UserDomainName} | Computador: {Environment.MachineName} | Versão Sistema: {Parametros.Configuracao.VersaoSistema}",
            VersaoSistema = Parametros.Configuracao.VersaoSistema
        };

        await _httpClientService.PostAsync<string>(Parametros.URL_API_GERENCIADOR + "/Geral/EnviarLogErro", model, true, 25);
    }

    private string GetMessage(Exception ex)
    {
        var indice = 0;
        var message = new StringBuilder();
        message.AppendLine(ex.Message);
        // Walks at most 10 inner exceptions. For an exception with two nested inner exceptions the
        // result holds three messages, each inner one preceded by an extra blank line.
        while (ex.InnerException != null && indice < 10)
        {
            message.AppendLine($"\n{ex.InnerException.Message}");

            ex = ex.InnerException;
            indice++;
        }

        return message.ToString();
    }

    private static readonly object _lock = new();
}
