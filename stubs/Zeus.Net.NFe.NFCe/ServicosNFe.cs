// Stand-in for the Zeus NFe/DFe libraries (Zeus.Net.NFe.NFCe; not served by NuGet here): the SEFAZ web services
// EnvioFiscal calls. Each builds the manual's message (enviNFe, consReciNFe, consSitNFe, envEvento, inutNFe,
// distDFeInt; events and inutilização signed), posts it in a SOAP 1.2 envelope to {UrlSefaz}/{service} and reads
// the answer. UrlSefaz is the setting "UrlSefaz" of the program's settings file (ADVANCED_SETTINGS, else
// Advanced.settings.json beside the program); here it points at the SEFAZ stand-in (stubs/SefazStandIn) on 127.0.0.1.
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Serialization;
using DFe.Classes.Flags;
using NFe.Classes.Servicos;
using NFe.Classes.Servicos.Evento;
using NFe.Classes.Servicos.Tipos;
using NFe.Servicos.Retorno;
using NFe.Utils;
using NFe.Utils.NFe;

namespace NFe.Servicos
{
    public class ServicosNFe : IDisposable
    {
        private const string Ns = "http://www.portalfiscal.inf.br/nfe";
        private readonly ConfiguracaoServico _cfg;
        private readonly X509Certificate2 _certificado;

        /// <summary>
        /// One base address serves every service. Zeus picks each service's endpoint by state,
        /// environment and model from its own table.
        /// </summary>
        public static string UrlSefaz { get; set; } = LerUrlConfigurada();

        public ServicosNFe(ConfiguracaoServico cfg, X509Certificate2 certificado = null)
        {
            _cfg = cfg;
            _certificado = certificado;
        }

        private static string LerUrlConfigurada()
        {
            string arquivo = Environment.GetEnvironmentVariable("ADVANCED_SETTINGS");
            if (string.IsNullOrWhiteSpace(arquivo))
                arquivo = Path.Combine(AppContext.BaseDirectory, "Advanced.settings.json");
            if (!File.Exists(arquivo))
                return null;
            using var json = JsonDocument.Parse(File.ReadAllText(arquivo));
            return json.RootElement.TryGetProperty("UrlSefaz", out var url) ? url.GetString() : null;
        }

        private int Ambiente => (int)_cfg.tpAmb;
        private static string Agora => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

        /// <summary>
        /// compactarMensagem is ignored: the lot always goes uncompressed in nfeDadosMsg. Zeus
        /// sends it gzipped in nfeDadosMsgZip when asked.
        /// </summary>
        public RetornoNFeAutorizacao NFeAutorizacao(int idLote, IndicadorSincronizacao indSinc, List<global::NFe.Classes.NFe> nFes, bool compactarMensagem = false)
        {
            string envio = $"<enviNFe versao=\"4.00\" xmlns=\"{Ns}\"><idLote>{idLote}</idLote><indSinc>{(int)indSinc}</indSinc>{string.Concat(nFes.Select(n => n.ObterXmlString()))}</enviNFe>";
            return Enviar<retEnviNFe, RetornoNFeAutorizacao>("NFeAutorizacao4", envio);
        }

        public RetornoNFeRetAutorizacao NFeRetAutorizacao(string recibo) =>
            Enviar<retConsReciNFe, RetornoNFeRetAutorizacao>("NFeRetAutorizacao4", $"<consReciNFe versao=\"4.00\" xmlns=\"{Ns}\"><tpAmb>{Ambiente}</tpAmb><nRec>{recibo}</nRec></consReciNFe>");

        public RetornoNfeConsultaProtocolo NfeConsultaProtocolo(string chave) =>
            Enviar<retConsSitNFe, RetornoNfeConsultaProtocolo>("NFeConsultaProtocolo4", $"<consSitNFe versao=\"4.00\" xmlns=\"{Ns}\"><tpAmb>{Ambiente}</tpAmb><xServ>CONSULTAR</xServ><chNFe>{chave}</chNFe></consSitNFe>");

        public RetornoRecepcaoEvento RecepcaoEventoCancelamento(int idlote, int sequenciaEvento, string protocoloAutorizacao, string chaveNFe, string justificativa, string cpfCnpjAutor) =>
            EnviarEvento(idlote, sequenciaEvento, chaveNFe, NFeTipoEvento.TeNfeCancelamento, cpfCnpjAutor,
                $"<descEvento>Cancelamento</descEvento><nProt>{protocoloAutorizacao}</nProt><xJust>{justificativa}</xJust>");

        public RetornoRecepcaoEvento RecepcaoEventoManifestacaoDestinatario(int idlote, int sequenciaEvento, string chaveNFe, NFeTipoEvento tipoEvento, string cpfCnpjAutor, string justificativa = null) =>
            EnviarEvento(idlote, sequenciaEvento, chaveNFe, tipoEvento, cpfCnpjAutor,
                $"<descEvento>{tipoEvento}</descEvento>" + (string.IsNullOrWhiteSpace(justificativa) ? string.Empty : $"<xJust>{justificativa}</xJust>"));

        private RetornoRecepcaoEvento EnviarEvento(int idLote, int sequencia, string chave, NFeTipoEvento tipo, string cpfCnpj, string detalhe)
        {
            string autor = cpfCnpj.Length == 11 ? $"<CPF>{cpfCnpj}</CPF>" : $"<CNPJ>{cpfCnpj}</CNPJ>";
            // cOrgao is always the configured state. Manifestação do destinatário events go to the
            // Ambiente Nacional with cOrgao 91 at SEFAZ.
            string evento = $"<evento versao=\"1.00\" xmlns=\"{Ns}\"><infEvento Id=\"ID{(int)tipo}{chave}{sequencia:00}\"><cOrgao>{(int)_cfg.cUF}</cOrgao><tpAmb>{Ambiente}</tpAmb>{autor}<chNFe>{chave}</chNFe>" +
                $"<dhEvento>{Agora}</dhEvento><tpEvento>{(int)tipo}</tpEvento><nSeqEvento>{sequencia}</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\">{detalhe}</detEvento></infEvento></evento>";
            return Enviar<retEnvEvento, RetornoRecepcaoEvento>("NFeRecepcaoEvento4", $"<envEvento versao=\"1.00\" xmlns=\"{Ns}\"><idLote>{idLote}</idLote>{Assinar(evento, "infEvento")}</envEvento>");
        }

        public RetornoNfeInutilizacao NfeInutilizacao(string cnpj, int ano, ModeloDocumento modelo, int serie, int numeroInicial, int numeroFinal, string justificativa)
        {
            string id = $"ID{(int)_cfg.cUF}{ano:00}{cnpj}{(int)modelo}{serie:000}{numeroInicial:000000000}{numeroFinal:000000000}";
            string inut = $"<inutNFe versao=\"4.00\" xmlns=\"{Ns}\"><infInut Id=\"{id}\"><tpAmb>{Ambiente}</tpAmb><xServ>INUTILIZAR</xServ><cUF>{(int)_cfg.cUF}</cUF><ano>{ano:00}</ano><CNPJ>{cnpj}</CNPJ>" +
                $"<mod>{(int)modelo}</mod><serie>{serie}</serie><nNFIni>{numeroInicial}</nNFIni><nNFFin>{numeroFinal}</nNFFin><xJust>{justificativa}</xJust></infInut></inutNFe>";
            return Enviar<retInutNFe, RetornoNfeInutilizacao>("NFeInutilizacao4", Assinar(inut, "infInut"));
        }

        public RetornoNfeDistDFeInt NfeDistDFeInteresse(string ufAutor, string documento, string ultNSU = "0", string nSU = "0")
        {
            string doc = documento.Length == 11 ? $"<CPF>{documento}</CPF>" : $"<CNPJ>{documento}</CNPJ>";
            string consulta = nSU != "0" ? $"<consNSU><NSU>{nSU.PadLeft(15, '0')}</NSU></consNSU>" : $"<distNSU><ultNSU>{ultNSU.PadLeft(15, '0')}</ultNSU></distNSU>";
            return Enviar<retDistDFeInt, RetornoNfeDistDFeInt>("NFeDistribuicaoDFe",
                $"<distDFeInt versao=\"1.01\" xmlns=\"{Ns}\"><tpAmb>{Ambiente}</tpAmb><cUFAutor>{(int)Enum.Parse<DFe.Classes.Entidades.Estado>(ufAutor, true)}</cUFAutor>{doc}{consulta}</distDFeInt>");
        }

        private string Assinar(string xml, string tag)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            Assinador.Assinar(doc, tag, _certificado ?? Assinador.ObterCertificado(_cfg));
            return doc.DocumentElement.OuterXml;
        }

        private TRetorno Enviar<T, TRetorno>(string servico, string envio) where TRetorno : RetornoBasico<T>, new()
        {
            if (string.IsNullOrWhiteSpace(UrlSefaz))
                throw new InvalidOperationException("Endereço do serviço da SEFAZ (UrlSefaz) não configurado.");
            string soap = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\"><soap12:Body>" +
                          $"<nfeDadosMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/{servico}\">{envio}</nfeDadosMsg></soap12:Body></soap12:Envelope>";
            // No client certificate is attached to the connection; the certificate passed in
            // serves only to sign events and inutilização. Zeus also presents it for the TLS
            // session SEFAZ requires.
            using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(_cfg.TimeOut) };
            using var resposta = http.Send(new HttpRequestMessage(HttpMethod.Post, $"{UrlSefaz.TrimEnd('/')}/{servico}")
            { Content = new StringContent(soap, Encoding.UTF8, "application/soap+xml") });
            resposta.EnsureSuccessStatusCode();
            string completo = new StreamReader(resposta.Content.ReadAsStream()).ReadToEnd();
            var doc = new XmlDocument();
            doc.LoadXml(completo);
            string retorno = ((XmlElement)doc.GetElementsByTagName("nfeResultMsg")[0]).FirstChild.OuterXml;
            using var leitor = new StringReader(retorno);
            return new TRetorno { EnvioStr = envio, RetornoStr = retorno, RetornoCompletoStr = completo, Retorno = (T)new XmlSerializer(typeof(T)).Deserialize(leitor) };
        }

        public void Dispose() { }
    }
}

namespace NFe.Servicos.Retorno
{
    using NFe.Classes.Servicos;
    using NFe.Classes.Servicos.Evento;

    public class RetornoBasico<T>
    {
        public string EnvioStr { get; set; }
        public string RetornoStr { get; set; }
        public string RetornoCompletoStr { get; set; }
        public T Retorno { get; set; }
    }

    public class RetornoNFeAutorizacao : RetornoBasico<retEnviNFe> { }
    public class RetornoNFeRetAutorizacao : RetornoBasico<retConsReciNFe> { }
    public class RetornoNfeConsultaProtocolo : RetornoBasico<retConsSitNFe> { }
    public class RetornoRecepcaoEvento : RetornoBasico<retEnvEvento> { }
    public class RetornoNfeInutilizacao : RetornoBasico<retInutNFe> { }
    public class RetornoNfeDistDFeInt : RetornoBasico<retDistDFeInt> { }
}

namespace NFe.Classes.Servicos
{
    public class infProt
    {
        public string chNFe { get; set; }
        public string dhRecbto { get; set; }
        public string nProt { get; set; }
        public int cStat { get; set; }
        public string xMotivo { get; set; }
    }

    public class protNFe
    {
        public infProt infProt { get; set; }
    }

    public class infRec
    {
        public string nRec { get; set; }
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retEnviNFe
    {
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public infRec infRec { get; set; }
        public protNFe protNFe { get; set; }
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retConsReciNFe
    {
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        [XmlElement("protNFe")]
        public List<protNFe> protNFe { get; set; } = new List<protNFe>();
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retConsSitNFe
    {
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public protNFe protNFe { get; set; }
    }

    public class infInutRet
    {
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retInutNFe
    {
        public infInutRet infInut { get; set; }
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retDistDFeInt
    {
        public int cStat { get; set; }
        public string xMotivo { get; set; }
    }
}

namespace NFe.Classes.Servicos.Evento
{
    public class infEventoRet
    {
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
    }

    public class retEvento
    {
        public infEventoRet infEvento { get; set; }
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retEnvEvento
    {
        public int cStat { get; set; }
        public string xMotivo { get; set; }
        [XmlElement("retEvento")]
        public List<retEvento> retEvento { get; set; } = new List<retEvento>();
    }
}

namespace NFe.Utils.Consulta
{
    using global::NFe.Classes.Servicos;

    public static class ExtretConsSitNFe
    {
        public static string ObterXmlString(this retConsSitNFe retorno)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, "http://www.portalfiscal.inf.br/nfe");
            using var escritor = new StringWriter();
            new XmlSerializer(typeof(retConsSitNFe)).Serialize(escritor, retorno, ns);
            return escritor.ToString();
        }
    }
}
