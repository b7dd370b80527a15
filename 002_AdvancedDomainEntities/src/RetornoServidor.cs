/*
 * Carries a status and a message. A new instance reports Sucesso with an empty message until these
 * are set.
 */
namespace Advanced.Domain.Entities
{
    public class RetornoServidor
    {
        public TipoStatus Status { get; set; } = TipoStatus.Sucesso;

        public string Mensagem { get; set; } = string.Empty;

        public enum TipoStatus
        {
            Sucesso = 1,
            Erro = 2
        }
    }
}
