// Stand-in for the CNPJ lookup of the Receita (setting URL_RECEITA_CNPJ, GET {URL}/{cnpj}, answered as ReceitaWS does)
// and the CEP lookups (setting URL_CEP, GET {URL}/{cep}/xml/, answered as ViaCEP does; setting URL_CEP_REPUBLICA_VIRTUAL,
// GET {URL}?cep={cep}&formato=xml, answered as the República Virtual does, from the same "enderecos").
// It answers from the data file it is given (default dados.json beside it): {"empresas": [...], "enderecos": [...]}.
// A CNPJ without 14 digits or with wrong check digits gets {"status":"ERROR","message":"CNPJ inválido"}, one not in the
// file {"status":"ERROR","message":"CNPJ rejeitado pela Receita Federal"}; a CEP without 8 digits gets 400 Bad Request,
// one not in the file <xmlcep><erro>true</erro></xmlcep>.
// Run: dotnet run --project stubs/Consultas.Servidor -- http://127.0.0.1:5083/ [dados.json]
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Consultas.Servidor;

public class Servidor : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly JsonObject _dados;

    public Servidor(string prefixo, string arquivoDados)
    {
        _dados = JsonNode.Parse(File.ReadAllText(arquivoDados))!.AsObject();
        _listener.Prefixes.Add(prefixo);
        _listener.Start();
        _ = Task.Run(Atender);
    }

    static string Digitos(string texto) => new(texto.Where(char.IsDigit).ToArray());

    static bool IsCnpj(string cnpj)
    {
        if (cnpj.Length != 14 || cnpj.Distinct().Count() == 1) return false;
        int Digito(int tamanho)
        {
            int soma = 0;
            for (int i = 0; i < tamanho; i++) soma += (cnpj[i] - '0') * ((tamanho - 1 - i) % 8 + 2);
            return soma % 11 < 2 ? 0 : 11 - soma % 11;
        }
        return Digito(12) == cnpj[12] - '0' && Digito(13) == cnpj[13] - '0';
    }

    JsonNode Procurar(string lista, string campo, string numero) =>
        _dados[lista]?.AsArray().FirstOrDefault(e => Digitos((string)e![campo] ?? "") == numero);

    private async Task Atender()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            string[] partes = ctx.Request.Url!.AbsolutePath.Trim('/').Split('/');
            string resposta, tipo = "application/json; charset=utf-8";
            if (partes[^1].Equals("web_cep.php", StringComparison.OrdinalIgnoreCase))
            {
                // República Virtual: resultado 1 (endereço), 2 (CEP único da cidade) ou 0 (CEP que não tem)
                tipo = "application/xml; charset=utf-8";
                var xml = new XElement("webservicecep");
                if (Procurar("enderecos", "cep", Digitos(ctx.Request.QueryString["cep"] ?? "")) is JsonObject endereco)
                {
                    string[] logradouro = ((string)endereco["logradouro"] ?? "").Split(' ', 2);
                    xml.Add(new XElement("uf", (string)endereco["uf"]), new XElement("cidade", (string)endereco["localidade"]),
                        new XElement("bairro", (string)endereco["bairro"]), new XElement("tipo_logradouro", logradouro[0]),
                        new XElement("logradouro", logradouro.Length > 1 ? logradouro[1] : ""),
                        new XElement("resultado", logradouro[0].Length > 0 ? "1" : "2"));
                }
                else
                    xml.Add(new XElement("resultado", "0"));
                resposta = new XDocument(new XDeclaration("1.0", "UTF-8", null), xml).Declaration + "\n" + xml;
            }
            else if (partes.Length >= 2 && partes[^1].Equals("xml", StringComparison.OrdinalIgnoreCase))
            {
                string cep = partes[^2];
                tipo = "application/xml; charset=utf-8";
                if (cep.Length != 8 || Digitos(cep) != cep)
                {
                    ctx.Response.StatusCode = 400;
                    tipo = "text/html; charset=utf-8";
                    resposta = "<h1>Erro 400</h1><p>Verifique a sua URL (Bad Request)</p>";
                }
                else
                {
                    var xml = new XElement("xmlcep");
                    if (Procurar("enderecos", "cep", cep) is JsonObject endereco)
                        foreach (var (chave, valor) in endereco) xml.Add(new XElement(chave, valor?.ToString()));
                    else
                        xml.Add(new XElement("erro", "true"));
                    resposta = new XDocument(new XDeclaration("1.0", "UTF-8", null), xml).Declaration + "\n" + xml;
                }
            }
            else
            {
                string cnpj = Digitos(partes[^1]);
                if (!IsCnpj(cnpj))
                    resposta = "{\"status\":\"ERROR\",\"message\":\"CNPJ inválido\"}";
                else if (Procurar("empresas", "cnpj", cnpj) is JsonObject empresa)
                {
                    var copia = empresa.DeepClone().AsObject();
                    copia["status"] = "OK";
                    resposta = copia.ToJsonString();
                }
                else
                    resposta = "{\"status\":\"ERROR\",\"message\":\"CNPJ rejeitado pela Receita Federal\"}";
            }
            var bytes = Encoding.UTF8.GetBytes(resposta);
            ctx.Response.ContentType = tipo;
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();

    public static void Main(string[] args)
    {
        string dados = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "dados.json");
        using var servidor = new Servidor(args.Length > 0 ? args[0] : "http://127.0.0.1:5083/", dados);
        Console.WriteLine($"CNPJ/CEP lookup stand-in listening, answering from {dados}; Ctrl+C to stop");
        Thread.Sleep(Timeout.Infinite);
    }
}
