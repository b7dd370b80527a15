using Advanced.Domain.Entities;

namespace Advanced.Functions
{
    /// <summary>
    /// Parte de Functions usada pela finalização de pedidos (PedidoFinalizacaoWindow).
    /// </summary>
    public static partial class Functions
    {
        /// <summary>Corpo (HTML) do e-mail ao contador avisando do vencimento do certificado digital.</summary>
        public static string HtmlVencimentoCertificado()
        {
            // The validity date uses the pattern dd/MM/yyyy, where "/" is the current culture's
            // date separator.
            return "<html><body>" +
                   $"<p>O certificado digital de {Parametros.Configuracao.RazaoSocial} (CPF/CNPJ {Parametros.Configuracao.CpfCnpjCliente}) " +
                   $"vence em {Parametros.Configuracao.ValidadeCertificado:dd/MM/yyyy}.</p>" +
                   "<p>Renove-o para continuar emitindo notas fiscais.</p>" +
                   "</body></html>";
        }
    }
}
