/*
 * Turns a comma-separated list of registration codes into parts after stripping every dot, keeping
 * the cleaned text in Registro and the parts in Registros.
 */
namespace AlveTra.API.Domain
{
    public class RegistroSincronizacao
    {
        public RegistroSincronizacao() {
            Registro = String.Empty;
            Registros = Array.Empty<string>();
        }

        public RegistroSincronizacao(string registros)
        {
            registros = registros.Replace(".", string.Empty);
            if (registros.Contains('|'))
            {
                Registros = registros.Split(",").ToList();
            }
            Registro = registros;
            // Only runs the split when the '|' branch did not. For example, "1.2, 3" becomes "12,
            // 3" and gives the trimmed parts "12" and "3".
            Registros ??= registros.Split(',', StringSplitOptions.TrimEntries);
        }

        public IEnumerable<string> Registros { get; set; }
        public string Registro { get; set; }
    }
}
