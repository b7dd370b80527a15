// Stand-in for the Zeus NFe/DFe libraries (Zeus.Net.NFe.NFCe; not served by NuGet here): the NF-e document, its
// XML signature (XML-DSig, RSA-SHA1, certificate looked up by serial in the X509 store) and the NFC-e QR code (v2).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace NFe.Classes
{
    /// <summary>The NF-e kept as its XML; infNFeSupl is written after infNFe, before the signature.</summary>
    public class NFe
    {
        internal const string Ns = "http://www.portalfiscal.inf.br/nfe";
        internal XmlDocument Documento { get; } = new XmlDocument { PreserveWhitespace = true };

        /// <summary>
        /// Zeus' NFe holds its content in typed properties filled by deserialisation. This one
        /// keeps the loaded XML and exposes only infNFeSupl, lifted out of the document here.
        /// </summary>
        public NFe(string xml)
        {
            Documento.LoadXml(xml);
            if (Documento.DocumentElement["infNFeSupl", Ns] is XmlElement supl)
            {
                infNFeSupl = new infNFeSupl { qrCode = supl["qrCode", Ns]?.InnerText, urlChave = supl["urlChave", Ns]?.InnerText };
                Documento.DocumentElement.RemoveChild(supl);
            }
        }

        public infNFeSupl infNFeSupl { get; set; }

        public XmlElement Signature => Documento.DocumentElement["Signature", SignedXml.XmlDsigNamespaceUrl];

        internal string Valor(string tag) => Documento.GetElementsByTagName(tag, Ns).Cast<XmlNode>().FirstOrDefault()?.InnerText ?? string.Empty;

        internal string Chave => ((XmlElement)Documento.GetElementsByTagName("infNFe", Ns)[0]).GetAttribute("Id").Replace("NFe", string.Empty);
    }

    public class infNFeSupl
    {
        public string qrCode { get; set; }
        public string urlChave { get; set; }
    }
}

namespace DFe.Utils
{
    public static class FuncoesXml
    {
        public static T XmlStringParaClasse<T>(string input) where T : class
        {
            if (typeof(T) == typeof(global::NFe.Classes.NFe))
                return (T)(object)new global::NFe.Classes.NFe(input);
            using var leitor = new StringReader(input);
            return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}

namespace NFe.Utils.NFe
{
    using global::NFe.Classes;
    using global::NFe.Utils;

    public static class ExtNFe
    {
        public static global::NFe.Classes.NFe Assina(this global::NFe.Classes.NFe nfe, ConfiguracaoServico cfg = null)
        {
            Assinador.Assinar(nfe.Documento, "infNFe", Assinador.ObterCertificado(cfg));
            return nfe;
        }

        /// <summary>Schema validation belongs to Zeus' XSD set, which is not here: it checks only that the document was signed.</summary>
        public static bool Valida(this global::NFe.Classes.NFe nfe, ConfiguracaoServico cfg = null)
        {
            if (nfe.Signature is null)
                throw new InvalidOperationException("A NF-e não está assinada.");
            return true;
        }

        public static string ObterXmlString(this global::NFe.Classes.NFe nfe)
        {
            var doc = (XmlDocument)nfe.Documento.Clone();
            if (nfe.infNFeSupl != null)
            {
                string ns = global::NFe.Classes.NFe.Ns;
                var supl = doc.CreateElement("infNFeSupl", ns);
                string qrCode = nfe.infNFeSupl.qrCode ?? string.Empty;
                supl.AppendChild(doc.CreateElement("qrCode", ns)).AppendChild(qrCode.StartsWith("<![CDATA[")
                    ? doc.CreateCDataSection(qrCode[9..^3]) : doc.CreateTextNode(qrCode));
                supl.AppendChild(doc.CreateElement("urlChave", ns)).InnerText = nfe.infNFeSupl.urlChave ?? string.Empty;
                doc.DocumentElement.InsertAfter(supl, doc.GetElementsByTagName("infNFe", ns)[0]);
            }
            return doc.DocumentElement.OuterXml;
        }
    }

    internal static class Assinador
    {
        internal static X509Certificate2 ObterCertificado(ConfiguracaoServico cfg)
        {
            // Only the CurrentUser My store is searched, by serial. A certificate file, from which
            // Zeus can also load one, is not used.
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var lista = store.Certificates.Find(X509FindType.FindBySerialNumber, cfg?.Certificado?.Serial ?? string.Empty, false);
            if (lista.Count == 0)
                throw new InvalidOperationException($"Certificado digital de serial '{cfg?.Certificado?.Serial}' não encontrado no repositório.");
            return lista[0];
        }

        /// <summary>Enveloped signature of the element with tag <paramref name="tag"/> (by its Id), appended to its parent.</summary>
        internal static void Assinar(XmlDocument doc, string tag, X509Certificate2 certificado)
        {
            var elemento = (XmlElement)doc.GetElementsByTagName(tag, global::NFe.Classes.NFe.Ns)[0];
            var pai = (XmlElement)elemento.ParentNode;
            if (pai["Signature", SignedXml.XmlDsigNamespaceUrl] is XmlElement antiga)
                pai.RemoveChild(antiga);

            var assinatura = new SignedXml(doc) { SigningKey = certificado.GetRSAPrivateKey() };
            assinatura.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            var referencia = new Reference("#" + elemento.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());
            assinatura.AddReference(referencia);
            var info = new KeyInfo();
            info.AddClause(new KeyInfoX509Data(certificado));
            assinatura.KeyInfo = info;
            assinatura.ComputeSignature();
            pai.AppendChild(doc.ImportNode(assinatura.GetXml(), true));
        }
    }
}

namespace NFe.Utils.InformacoesSuplementares
{
    using global::NFe.Classes;
    using global::NFe.Servicos;

    public enum VersaoQrCode { QrCodeVersao1 = 1, QrCodeVersao2 = 2 }

    public static class ExtinfNFeSupl
    {
        /// <summary>
        /// Both arguments are ignored and the address is built from UrlSefaz. Zeus returns the
        /// consultation address of the note's state and environment.
        /// </summary>
        public static string ObterUrlConsulta(this infNFeSupl supl, global::NFe.Classes.NFe nfe, VersaoQrCode versao) =>
            $"{ServicosNFe.UrlSefaz?.TrimEnd('/')}/nfce/consulta";

        /// <summary>QR code v2 (online emission): p=chave|2|tpAmb|idCSC|SHA1(chave|2|tpAmb|idCSC + CSC), as the NFC-e manual sets it.</summary>
        public static string ObterUrlQrCode(this infNFeSupl supl, global::NFe.Classes.NFe nfe, VersaoQrCode versao, string cIdToken, string csc)
        {
            string parametros = $"{nfe.Chave}|{(int)versao}|{nfe.Valor("tpAmb")}|{Convert.ToInt32(string.IsNullOrWhiteSpace(cIdToken) ? "0" : cIdToken)}";
            string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(parametros + csc)));
            return $"<![CDATA[{ServicosNFe.UrlSefaz?.TrimEnd('/')}/nfce/qrcode?p={parametros}|{hash}]]>";
        }
    }
}
