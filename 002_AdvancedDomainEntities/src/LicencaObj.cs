/*
 * Holds a license check reply: a message, released days, pending payments, the client code, app
 * authentication, CNPJ and user counts, and a status code.
 */
namespace Advanced.Domain.Entities
{
    public class LicencaObjRetorno
    {
        public string mensagemRetorno { get; set; }
        public int quantidadeDiasLiberados { get; set; }
        public int numMensalidadesPendentes { get; set; }
        public int codigoCliente { get; set; }
        public string autenticacaoAplicativos { get; set; }
        public int cnpjs { get; set; }
        public int usuarios { get; set; }
        public int codigoStatus;

    }
}
