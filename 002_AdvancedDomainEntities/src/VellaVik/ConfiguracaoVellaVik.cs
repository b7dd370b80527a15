/*
 * Holds the current and minimum app versions as text, plus a permissions string.
 */
namespace Advanced.Domain.Entities.VellaVik
{
    public class ConfiguracaoVellaVik
    {
        public string VersaoAtualizadaAlveTra { get; set; }
        public string VersaoMinimaAlveTra { get; set; }
        public string Permissoes { get; set; }
    }
}
