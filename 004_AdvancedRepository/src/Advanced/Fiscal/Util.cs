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
        // Keeps cNF different from the note number. Example: tipo 55, série "1", número 123 gives
        // (435545 + 104729 + 1904761149) % 100000000 = 5301423. A série that is not numeric makes
        // Convert.ToInt64 throw FormatException.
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
        // A remainder of 0 or 1 gives digit 0. Example for "123": 3×2 + 2×3 + 1×4 = 14, 14 % 11 =
        // 3, so the digit is 11 − 3 = 8. The key must hold digits only.
        return resto == 0 || resto == 1 ? 0 : 11 - resto;
    }

    /// <summary>Grava a imagem do QR Code da NFC-e no arquivo informado (usada no DANFE).</summary>
    public static void GerarQRCode(string qrCode, string caminho) =>
        global::Advanced.Functions.Impressao.Impressao.GerarQRCode(qrCode).Save(caminho);

    /// <summary>Junta a NF-e assinada e o protocolo (protNFe) do retorno da SEFAZ no XML de distribuição nfeProc.</summary>
    public static string MesclarXmls(TipoServico tipoServico, string xmlRetorno, string xmlNotaFiscal, string tipoDocumento, string protocolo)
    {
        const string ns = "http://www.portalfiscal.inf.br/nfe";
        var retorno = new XmlDocument();
        retorno.LoadXml(xmlRetorno);
        var protNFe = retorno.GetElementsByTagName("protNFe", ns);

        var nfe = new XmlDocument();
        nfe.LoadXml(xmlNotaFiscal);
        // Without a protNFe in the return, or without a protocol, the NF-e comes back alone and
        // unwrapped.
        if (protNFe.Count == 0 || string.IsNullOrWhiteSpace(protocolo))
            return nfe.DocumentElement.OuterXml;

        var proc = new XmlDocument();
        proc.LoadXml($"<nfeProc versao=\"4.00\" xmlns=\"{ns}\"/>");
        // ImportNode is required because a node owned by another XmlDocument cannot be appended
        // directly. Only the first protNFe found is used.
        proc.DocumentElement.AppendChild(proc.ImportNode(nfe.DocumentElement, true));
        proc.DocumentElement.AppendChild(proc.ImportNode(protNFe[0], true));
        return proc.OuterXml;
    }
}

/// <summary>Código de barras CODE-128 da chave de acesso (DANFE).</summary>
public static class Barra128
{
    public static System.Drawing.Image CriarCodigoBarra(string codigo)
    {
        var pixels = new ZXing.BarcodeWriterPixelData
        {
            Format = ZXing.BarcodeFormat.CODE_128,
            Options = new ZXing.Common.EncodingOptions { Height = 50, Width = 400, PureBarcode = true, Margin = 0 }
        }.Write(codigo);
        var imagem = new System.Drawing.Bitmap(pixels.Width, pixels.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
        var dados = imagem.LockBits(new System.Drawing.Rectangle(0, 0, pixels.Width, pixels.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, imagem.PixelFormat);
        System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, dados.Scan0, pixels.Pixels.Length);
        imagem.UnlockBits(dados);
        return imagem;
    }
}
