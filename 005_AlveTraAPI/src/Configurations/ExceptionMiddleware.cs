/*
 * Wraps the rest of the request pipeline: when any later component throws, it sets status 500,
 * writes a JSON body carrying the exception message, and only after that reply is written hands
 * the exception to Auxiliar.RecuperarErroServidor.
 */
using Advanced.Functions;
using Microsoft.AspNetCore.Http;

namespace AlveTra.API.Configurations
{
    public class ExceptionMiddleware : IMiddleware
    {
        private static async Task HandleException(HttpContext httpContext, Exception exception)
        {
            httpContext.Response.StatusCode = StatusCodes.Status500InternalServerError;
            var menssagem = new ErrorMessage(exception.Message, string.Empty);
            await httpContext.Response.WriteAsJsonAsync(menssagem);

            Auxiliar.RecuperarErroServidor(exception);
        }

        private sealed class ErrorMessage
        {
            public ErrorMessage(string message, string trace)
            {
                // Example: an exception message "Timeout" is serialised as erro "AlveTra.API:
                // Timeout", and HandleException always passes an empty Trace.
                erro = "AlveTra.API: " + message;
                Trace = trace;
            }

            public string erro { get; private set; }
            public string Trace { get; private set; }
        }

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            try
            {
                await next(context);
            }
            catch (Exception e)
            {
                await HandleException(context, e);
            }
        }
    }
}
