using Advanced.Domain.Entities;
using System.Xml;

namespace Advanced.Repository.Advanced.Fiscal;

public enum TipoServico { PedidoConsultaSituacaoNFe }

/// <summary>Cálculos da chave de acesso da NF-e/NFC-e e montagem do XML de distribuição (nfeProc).</summary>
public static class Util
{
    /// <summary>Código numérico (cNF) de 8 dígitos, sempre o mesmo para a mesma série e número (a chave é refeita pelo ReconstruirXml).</summary>
    public static int GerarCodigoNumerico(int tipo, string serie, int numero)
    {
        long codigo = (tipo * 7919L + Convert.ToInt64(string.IsNullOrWhiteSpace(serie) ? "0" : serie) * 104729L + numero * 15485863L) % 100000000L;
        return (int)(codigo == numero ? (codigo + 1) % 100000000L : codigo);
    }

    /// <summary>Código IBGE da UF do emitente: os dois primeiros dígitos do código IBGE da cidade padrão.</summary>
    public static int RecuperarCodigoIBGE_UF() => Parametros.Configuracao.CidadePadrao.CodigoIBGE / 100000;

    /// <summary>Dígito verificador da chave de acesso (módulo 11, pesos 2 a 9 da direita para a esquerda).</summary>
    public static int GerarDigito(string chave)
    {
        int soma = 0, peso = 2;
        for (int i = chave.Length - 1; i >= 0; i--)
        {
            soma += (chave[i] - '0') * peso;
            peso = peso == 9 ? 2 : peso + 1;
        }
        int resto = soma % 11;
        return resto == 0 || resto == 1 ? 0 : 11 - resto;
    }

    /// <summary>Junta a NF-e assinada e o protocolo (protNFe) do retorno da SEFAZ no XML de distribuição nfeProc.</summary>
    public static string MesclarXmls(TipoServico tipoServico, string xmlRetorno, string xmlNotaFiscal, string tipoDocumento, string protocolo)
    {
        const string ns = "http://www.portalfiscal.inf.br/nfe";
        var retorno = new XmlDocument();
        retorno.LoadXml(xmlRetorno);
        var protNFe = retorno.GetElementsByTagName("protNFe", ns);

        var nfe = new XmlDocument();
        nfe.LoadXml(xmlNotaFiscal);
        if (protNFe.Count == 0 || string.IsNullOrWhiteSpace(protocolo))
            return nfe.DocumentElement.OuterXml;

        var proc = new XmlDocument();
        proc.LoadXml($"<nfeProc versao=\"4.00\" xmlns=\"{ns}\"/>");
        proc.DocumentElement.AppendChild(proc.ImportNode(nfe.DocumentElement, true));
        proc.DocumentElement.AppendChild(proc.ImportNode(protNFe[0], true));
        return proc.OuterXml;
    }
}
