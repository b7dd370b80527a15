/*
 * Adapts ILoggerService to the host's ILogger. Each method opens a scope named by the section,
 * writes the message template and parameters at its own level, and disposes the scope right away,
 * so the section applies to that single entry only.
 */
using Microsoft.Extensions.Logging;

namespace Advanced.Helpers.Logging
{
    /// <summary>ILoggerService sobre o log do host (Microsoft.Extensions.Logging); a seção vai como escopo.</summary>
    public class LoggerService(ILogger<LoggerService> logger) : ILoggerService
    {
        public void LogInformation(string message, string section, params object[] parameters)
        {
            using (logger.BeginScope(section))
                logger.LogInformation(message, parameters);
        }

        public void LogWarning(string message, string section, params object[] parameters)
        {
            using (logger.BeginScope(section))
                logger.LogWarning(message, parameters);
        }

        public void LogError(string message, string section, params object[] parameters)
        {
            using (logger.BeginScope(section))
                logger.LogError(message, parameters);
        }
    }
}
