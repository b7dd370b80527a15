// Stand-in for the SEFAZ NF-e/NFC-e web services (authorisation, receipt, consultation, events, inutilização,
// distribution), listening on 127.0.0.1. It checks what it receives the way SEFAZ does for the parts the program
// fills: well-formed XML, the access key (44 digits, check digit, built from the ide/emit fields), the XML signature,
// the required fields and, for NFC-e, the QR code; it answers with the manual's status codes. The authorisation
// protocol is derived from the key. Events are answered only for keys it authorised (others: 217). The DF-e
// distribution serves, as gzip+base64 docZip numbered by NSU, the NF-e (model 55) it authorised whose recipient (dest CNPJ/CPF)
// is the asking CNPJ/CPF: the summary (resNFe) until the recipient registers Ciência or Confirmação, then the whole
// nfeProc. Run alone: dotnet SefazStandIn.dll [http://127.0.0.1:PORT/]
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace SefazStandIn
{
    public sealed class ServidorSefaz : IDisposable
    {
        private const string Ns = "http://www.portalfiscal.inf.br/nfe";
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Authorised notes live only in this in-memory map, as do lots, documents and
        /// manifestations below. A restart therefore forgets them all, and later queries answer
        /// 217. SEFAZ keeps them in its database.
        /// </summary>
        private readonly ConcurrentDictionary<string, (string Protocolo, bool Cancelada)> _notas = new();
        private readonly ConcurrentDictionary<string, string> _lotes = new();
        private readonly List<(string Chave, string Destinatario, XmlElement NFe)> _documentos = new();
        private readonly ConcurrentDictionary<string, bool> _manifestadas = new();

        public string Url { get; }

        public ServidorSefaz(string url = null)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                var livre = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                livre.Start();
                url = $"http://127.0.0.1:{((IPEndPoint)livre.LocalEndpoint).Port}/";
                livre.Stop();
            }
            Url = url.EndsWith('/') ? url : url + "/";
            // The listener takes plain HTTP with no TLS and no client certificate. The SEFAZ
            // services are reached over HTTPS, with the emitter's certificate presented by the
            // client.
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Task.Run(AtenderAsync);
        }

        public static void Main(string[] args)
        {
            using var servidor = new ServidorSefaz(args.FirstOrDefault() ?? "http://127.0.0.1:5099/");
            Console.WriteLine($"SEFAZ stand-in em {servidor.Url}");
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task AtenderAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                string servico = ctx.Request.Url.Segments.Last();
                string resposta;
                try
                {
                    var soap = new XmlDocument { PreserveWhitespace = true };
                    soap.Load(ctx.Request.InputStream);
                    var msg = (XmlElement)soap.GetElementsByTagName("nfeDadosMsg")[0].ChildNodes.Cast<XmlNode>().First(n => n is XmlElement);
                    // A message root outside this list gets retDistDFeInt 137 whatever service was
                    // called, and an XML error gets retEnviNFe 225. SEFAZ answers each service
                    // with its own return.
                    resposta = msg.LocalName switch
                    {
                        "enviNFe" => Autorizar(msg),
                        "consReciNFe" => _lotes.TryGetValue(Texto(msg, "nRec"), out var prot) ? Ret("retConsReciNFe", 104, "Lote processado", prot) : Ret("retConsReciNFe", 106, "Lote nao localizado"),
                        "consSitNFe" => Consultar(Texto(msg, "chNFe")),
                        "envEvento" => Ret("retEnvEvento", 128, "Lote de Evento Processado", string.Concat(msg.GetElementsByTagName("evento", Ns).Cast<XmlElement>().Select(Evento))),
                        "inutNFe" => Inutilizar(msg),
                        "distDFeInt" => Distribuir(msg),
                        _ => Ret("retDistDFeInt", 137, "Nenhum documento localizado")
                    };
                }
                catch (XmlException ex)
                {
                    resposta = Ret("retEnviNFe", 225, "Rejeicao: Falha no Schema XML do lote de NFe: " + ex.Message);
                }
                byte[] corpo = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\"><soap12:Body>" +
                    $"<nfeResultMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/{servico}\">{resposta}</nfeResultMsg></soap12:Body></soap12:Envelope>");
                ctx.Response.ContentType = "application/soap+xml; charset=utf-8";
                await ctx.Response.OutputStream.WriteAsync(corpo);
                ctx.Response.Close();
            }
        }

        private static string Ret(string raiz, int cStat, string motivo, string conteudo = "") =>
            $"<{raiz} versao=\"4.00\" xmlns=\"{Ns}\"><tpAmb>2</tpAmb><verAplic>SEFAZ-STANDIN</verAplic><cStat>{cStat}</cStat><xMotivo>{motivo}</xMotivo>{conteudo}</{raiz}>";

        private static string Texto(XmlElement e, string tag) => e.GetElementsByTagName(tag, Ns).Cast<XmlNode>().FirstOrDefault()?.InnerText ?? string.Empty;

        /// <summary>
        /// The last ten digits come from SHA-256 of type and key, so the same key always yields the
        /// same number. SEFAZ draws them from its own sequence.
        /// </summary>
        private static string ProtocoloDe(string chave, string tipo = "1") =>
            $"{tipo}{chave[..2]}{chave.Substring(2, 2)}{BitConverter.ToUInt64(SHA256.HashData(Encoding.ASCII.GetBytes(tipo + chave))) % 10_000_000_000:0000000000}";

        private static string ProtNFe(string chave, int cStat, string motivo, string nProt = null) =>
            $"<protNFe versao=\"4.00\"><infProt><tpAmb>2</tpAmb><verAplic>SEFAZ-STANDIN</verAplic><chNFe>{chave}</chNFe><dhRecbto>{DateTime.Now:yyyy-MM-ddTHH:mm:sszzz}</dhRecbto>" +
            (nProt == null ? string.Empty : $"<nProt>{nProt}</nProt>") + $"<cStat>{cStat}</cStat><xMotivo>{motivo}</xMotivo></infProt></protNFe>";

        private string Autorizar(XmlElement enviNFe)
        {
            // Only the first NFe of the lot is read and answered. A SEFAZ asynchronous lot may
            // carry up to 50 notes, each with its own protNFe.
            var nfe = enviNFe.GetElementsByTagName("NFe", Ns).Cast<XmlElement>().FirstOrDefault();
            if (nfe == null)
                return Ret("retEnviNFe", 225, "Rejeicao: Falha no Schema XML do lote de NFe");
            // Validar applies no XSD and no business rules beyond its own checks (no totals, taxes
            // or emitter registration), so notes SEFAZ would reject can be authorised here.
            var (cStat, motivo) = Validar(nfe);
            string chave = ((XmlElement)nfe.GetElementsByTagName("infNFe", Ns)[0]).GetAttribute("Id").Replace("NFe", string.Empty);
            string prot;
            if (cStat == 100)
            {
                string nProt = ProtocoloDe(chave);
                if (!_notas.TryAdd(chave, (nProt, false)))
                    (cStat, motivo, nProt) = (204, $"Rejeicao: Duplicidade de NF-e [nProt:{_notas[chave].Protocolo}]", null);
                else if (Texto(nfe, "mod") == "55")
                    lock (_documentos)
                    {
                        var dest = nfe.GetElementsByTagName("dest", Ns).Cast<XmlElement>().FirstOrDefault();
                        _documentos.Add((chave, dest == null ? string.Empty : Texto(dest, "CNPJ") + Texto(dest, "CPF"), nfe));
                    }
                prot = ProtNFe(chave, cStat, motivo, nProt);
            }
            else
                prot = ProtNFe(chave, cStat, motivo);

            if (Texto(enviNFe, "indSinc") == "1")
                return Ret("retEnviNFe", 104, "Lote processado", prot);
            string recibo = $"{chave[..2]}{BitConverter.ToUInt64(SHA256.HashData(Encoding.ASCII.GetBytes("rec" + chave))) % 10_000_000_000_000:0000000000000}";
            _lotes[recibo] = prot;
            return Ret("retEnviNFe", 103, "Lote recebido com sucesso", $"<infRec><nRec>{recibo}</nRec><tMed>1</tMed></infRec>");
        }

        private static readonly string[] Obrigatorios =
        {
            "ide/cUF", "ide/cNF", "ide/natOp", "ide/mod", "ide/serie", "ide/nNF", "ide/dhEmi", "ide/tpNF", "ide/idDest", "ide/cMunFG", "ide/tpImp", "ide/tpEmis",
            "ide/cDV", "ide/tpAmb", "ide/finNFe", "ide/indFinal", "ide/indPres", "ide/procEmi", "ide/verProc", "emit/xNome", "emit/enderEmit/xLgr",
            "emit/enderEmit/cMun", "emit/enderEmit/UF", "emit/IE", "emit/CRT", "det/prod/cProd", "det/prod/xProd", "det/prod/NCM", "det/prod/CFOP",
            "det/prod/uCom", "det/prod/qCom", "det/prod/vUnCom", "det/prod/vProd", "det/imposto/ICMS", "total/ICMSTot/vNF", "transp/modFrete", "pag/detPag/tPag", "pag/detPag/vPag"
        };

        /// <summary>The id and the CSC registered for the emitter, with which the NFC-e QR code's hash is recomputed: the key
        /// "SefazCSC" = "idCSC|CSC" of the settings file named by ADVANCED_SETTINGS.</summary>
        private static readonly string[] Csc = (System.Text.Json.Nodes.JsonNode.Parse(File.Exists(Environment.GetEnvironmentVariable("ADVANCED_SETTINGS") ?? string.Empty)
            ? File.ReadAllText(Environment.GetEnvironmentVariable("ADVANCED_SETTINGS")) : "{}")?["SefazCSC"]?.GetValue<string>() + "|").Split('|');

        private static (int, string) Validar(XmlElement nfe)
        {
            var ns = new XmlNamespaceManager(nfe.OwnerDocument.NameTable);
            ns.AddNamespace("n", Ns);
            var inf = (XmlElement)nfe.SelectSingleNode("n:infNFe", ns);
            string id = inf?.GetAttribute("Id") ?? string.Empty;
            if (id.Length != 47 || !id.StartsWith("NFe") || !id[3..].All(char.IsDigit))
                return (225, "Rejeicao: Falha no Schema XML da NFe: atributo Id da infNFe invalido");
            foreach (string campo in Obrigatorios)
                if (string.IsNullOrWhiteSpace(inf.SelectSingleNode("n:" + campo.Replace("/", "/n:"), ns)?.InnerText))
                    return (225, $"Rejeicao: Falha no Schema XML da NFe: elemento {campo} ausente");
            if (inf.SelectSingleNode("n:emit/n:CNPJ", ns) == null && inf.SelectSingleNode("n:emit/n:CPF", ns) == null)
                return (225, "Rejeicao: Falha no Schema XML da NFe: elemento emit/CNPJ ausente");

            string chave = id[3..];
            if (DigitoVerificador(chave[..43]) != chave[43] - '0')
                return (253, "Rejeicao: Digito Verificador da chave de acesso composta invalida");
            string V(string c) => inf.SelectSingleNode("n:" + c.Replace("/", "/n:"), ns)?.InnerText ?? string.Empty;
            string doc = V("emit/CNPJ") + V("emit/CPF");
            string composta = $"{V("ide/cUF")}{DateTime.Parse(V("ide/dhEmi")[..19]):yyMM}{doc.PadLeft(14, '0')}{V("ide/mod")}{V("ide/serie").PadLeft(3, '0')}{V("ide/nNF").PadLeft(9, '0')}{V("ide/tpEmis")}{V("ide/cNF").PadLeft(8, '0')}{V("ide/cDV")}";
            if (composta != chave)
                return (502, "Rejeicao: Erro na Chave de Acesso - Campo Id nao corresponde a concatenacao dos campos correspondentes");

            if (!AssinaturaValida(nfe, id))
                return (297, "Rejeicao: Assinatura difere do calculado");
            if (V("ide/mod") == "65")
            {
                string qr = nfe.SelectSingleNode("n:infNFeSupl/n:qrCode", ns)?.InnerText;
                if (string.IsNullOrWhiteSpace(qr))
                    return (394, "Rejeicao: Nota Fiscal sem a informacao do QR-Code");
                string[] p = qr.Contains("p=") ? qr[(qr.IndexOf("p=") + 2)..].Split('|') : [];
                if (p.Length != 5 || p[0] != chave || !int.TryParse(p[3], out int idCsc) || !int.TryParse(Csc[0], out int registrado) || idCsc != registrado
                    || !p[4].Equals(Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Join("|", p[..4]) + Csc[1]))), StringComparison.OrdinalIgnoreCase))
                    return (464, "Rejeicao: Codigo de Hash no QR-Code difere do calculado");
            }
            return (100, "Autorizado o uso da NF-e");
        }

        private static int DigitoVerificador(string chave43)
        {
            int soma = 0, peso = 2;
            for (int i = chave43.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave43[i] - '0') * peso;
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        private static bool AssinaturaValida(XmlElement assinado, string id)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(assinado.OuterXml);
            var assinatura = doc.DocumentElement["Signature", SignedXml.XmlDsigNamespaceUrl];
            if (assinatura == null)
                return false;
            var signed = new SignedXml(doc);
            signed.LoadXml(assinatura);
            // CheckSignature without arguments checks the signature only against the key in
            // KeyInfo. The certificate's chain, validity and match with the emitter's CNPJ, which
            // SEFAZ checks, are not examined.
            return signed.SignedInfo.References.Count == 1 && ((Reference)signed.SignedInfo.References[0]).Uri == "#" + id && signed.CheckSignature();
        }

        private string Consultar(string chave)
        {
            if (!_notas.TryGetValue(chave, out var nota))
                return Ret("retConsSitNFe", 217, "Rejeicao: NF-e nao consta na base de dados da SEFAZ", $"<cUF>{(chave.Length > 2 ? chave[..2] : "00")}</cUF><chNFe>{chave}</chNFe>");
            return nota.Cancelada
                ? Ret("retConsSitNFe", 101, "Cancelamento de NF-e homologado", ProtNFe(chave, 100, "Autorizado o uso da NF-e", nota.Protocolo))
                : Ret("retConsSitNFe", 100, "Autorizado o uso da NF-e", ProtNFe(chave, 100, "Autorizado o uso da NF-e", nota.Protocolo));
        }

        private string Evento(XmlElement evento)
        {
            var inf = (XmlElement)evento.GetElementsByTagName("infEvento", Ns)[0];
            string chave = Texto(inf, "chNFe"), tipo = Texto(inf, "tpEvento");
            (int cStat, string motivo, string nProt) r;
            if (!AssinaturaValida(evento, inf.GetAttribute("Id")))
                r = (297, "Rejeicao: Assinatura difere do calculado", null);
            else if (!_notas.TryGetValue(chave, out var nota))
                r = (217, "Rejeicao: NF-e nao consta na base de dados da SEFAZ", null);
            else if (tipo != "110111")
            {
                if (tipo is "210200" or "210210")
                    _manifestadas[chave] = true;
                r = (135, "Evento registrado e vinculado a NF-e", ProtocoloDe(chave + tipo, "9"));
            }
            else if (nota.Cancelada)
                r = (573, "Rejeicao: Duplicidade de Evento", null);
            else if (Texto(inf, "nProt") != nota.Protocolo)
                r = (222, "Rejeicao: Protocolo de Autorizacao de Uso difere do cadastrado", null);
            else if (Texto(inf, "xJust").Trim().Length < 15)
                r = (225, "Rejeicao: Falha no Schema XML do lote de NFe: xJust com menos de 15 caracteres", null);
            else
            {
                _notas[chave] = (nota.Protocolo, true);
                r = (135, "Evento registrado e vinculado a NF-e", ProtocoloDe(chave + tipo, "9"));
            }
            return $"<retEvento versao=\"1.00\"><infEvento><tpAmb>2</tpAmb><verAplic>SEFAZ-STANDIN</verAplic><cStat>{r.cStat}</cStat><xMotivo>{r.motivo}</xMotivo><chNFe>{chave}</chNFe><tpEvento>{tipo}</tpEvento>" +
                   (r.nProt == null ? string.Empty : $"<nProt>{r.nProt}</nProt>") + "</infEvento></retEvento>";
        }

        private string Distribuir(XmlElement dist)
        {
            string interessado = Texto(dist, "CNPJ") + Texto(dist, "CPF");
            long ultimo = long.TryParse(Texto(dist, "ultNSU"), out long u) ? u : 0, unico = long.TryParse(Texto(dist, "NSU"), out long n) ? n : 0;
            var docs = new StringBuilder();
            long maximo;
            lock (_documentos)
            {
                maximo = _documentos.Count;
                for (int i = 0; i < _documentos.Count; i++)
                {
                    long nsu = i + 1;
                    var (chave, destinatario, nfe) = _documentos[i];
                    if (destinatario != interessado || (unico > 0 ? nsu != unico : nsu <= ultimo))
                        continue;
                    var nota = _notas[chave];
                    string V(string tag) => Texto(nfe, tag);
                    var emit = (XmlElement)nfe.GetElementsByTagName("emit", Ns)[0];
                    bool completo = _manifestadas.ContainsKey(chave);
                    string xml = completo
                        ? $"<nfeProc versao=\"4.00\" xmlns=\"{Ns}\">{nfe.OuterXml}{ProtNFe(chave, 100, "Autorizado o uso da NF-e", nota.Protocolo)}</nfeProc>"
                        : $"<resNFe versao=\"1.01\" xmlns=\"{Ns}\"><chNFe>{chave}</chNFe><CNPJ>{Texto(emit, "CNPJ")}</CNPJ><xNome>{Texto(emit, "xNome")}</xNome><IE>{Texto(emit, "IE")}</IE>" +
                          $"<dhEmi>{V("dhEmi")}</dhEmi><tpNF>{V("tpNF")}</tpNF><vNF>{V("vNF")}</vNF><digVal>{nfe.GetElementsByTagName("DigestValue", SignedXml.XmlDsigNamespaceUrl).Cast<XmlNode>().FirstOrDefault()?.InnerText}</digVal><dhRecbto>{DateTime.Now:yyyy-MM-ddTHH:mm:sszzz}</dhRecbto>" +
                          $"<nProt>{nota.Protocolo}</nProt><cSitNFe>{(nota.Cancelada ? 3 : 1)}</cSitNFe></resNFe>";
                    using var zip = new MemoryStream();
                    using (var gz = new System.IO.Compression.GZipStream(zip, System.IO.Compression.CompressionLevel.Optimal))
                        gz.Write(Encoding.UTF8.GetBytes(xml));
                    docs.Append($"<docZip NSU=\"{nsu:000000000000000}\" schema=\"{(completo ? "procNFe_v4.00.xsd" : "resNFe_v1.01.xsd")}\">{Convert.ToBase64String(zip.ToArray())}</docZip>");
                }
            }
            // The NSU is the note's position in the list, and one answer carries every matching
            // document, with ultNSU and maxNSU both set to the list's size. SEFAZ sends at most 50
            // per answer.
            string nsus = $"<ultNSU>{maximo:000000000000000}</ultNSU><maxNSU>{maximo:000000000000000}</maxNSU>";
            return docs.Length == 0
                ? Ret("retDistDFeInt", 137, "Nenhum documento localizado", nsus)
                : Ret("retDistDFeInt", 138, "Documento localizado", nsus + $"<loteDistDFeInt>{docs}</loteDistDFeInt>");
        }

        private static string Inutilizar(XmlElement inut)
        {
            var inf = (XmlElement)inut.GetElementsByTagName("infInut", Ns)[0];
            string id = inf.GetAttribute("Id");
            // Inutilização is granted on signature and justification alone. The number range and
            // notes already authorised in it are not checked, and nothing is recorded, so a repeat
            // is granted again.
            var (cStat, motivo) = !AssinaturaValida(inut, id) ? (297, "Rejeicao: Assinatura difere do calculado")
                : Texto(inf, "xJust").Trim().Length < 15 ? (225, "Rejeicao: Falha no Schema XML: xJust com menos de 15 caracteres")
                : (102, "Inutilizacao de numero homologado");
            string prot = cStat == 102 ? $"<nProt>{ProtocoloDe(id[2..].PadRight(44, '0')[..44], "8")}</nProt>" : string.Empty;
            return $"<retInutNFe versao=\"4.00\" xmlns=\"{Ns}\"><infInut><tpAmb>2</tpAmb><verAplic>SEFAZ-STANDIN</verAplic><cStat>{cStat}</cStat><xMotivo>{motivo}</xMotivo>{prot}</infInut></retInutNFe>";
        }

        public void Dispose() => _listener.Close();
    }
}
