/*
 * Contract for logging messages at three severities, each tagged with a section name and optional
 * parameters.
 */
namespace Advanced.Helpers.Logging
{
    public interface ILoggerService
    {
        void LogInformation(string message, string section, params object[] parameters);
        void LogWarning(string message, string section, params object[] parameters);
        void LogError(string message, string section, params object[] parameters);
    }
}
