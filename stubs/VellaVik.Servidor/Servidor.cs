// Stand-in for the VellaVik delivery platform (not to be had here), reached through the setting URL_API_VELLAVIK.
// Keeps what is POSTed to /api/VellaVik/v1/{Entidade}/{Acao} (every body also in Recebidos, by path), row by row under
// its Entidade with the query it came with (?empresa=, ?pedido=), and answers each route from what it holds:
//   {Entidade}/Cadastrar, Mercadoria/CadastrarImagens, Log/Gravar: stores the rows, as the platform receives them (orders,
//     their items, reviews, "vim comer", the synchronised cadastros); a row whose first Codigo* field is 0 gets the next
//     code; answers the last row's code (the row count when rows have no code);
//   Empresa/Cadastrar: one company per CPFCNPJ; answers its code, a new one for a new CNPJ;
//   Empresa/AtualizarQuantidadeNFContingencia, Empresa/AbrirEstabelecimento?cnpj=: keeps the count / opens the company; answers it;
//   Pedido/EnviarStatus, VimComer/Responder, PedidoFinalizado/ResponderAvaliacao: writes the status / acceptance / answer
//     into the row the body names; answers its code;
//   GET {Entidade}/ListarPor*?k=v: the rows posted with k=v; ListarAvaliacoesSemResposta: those not yet answered.
// A company or row it doesn't hold, or a route it doesn't know, is answered 404.
// Run: dotnet run --project stubs/VellaVik.Servidor -- http://127.0.0.1:5081/
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace VellaVik.Servidor;

public class Servidor : IDisposable
{
    private readonly HttpListener _listener = new();
    public ConcurrentDictionary<string, ConcurrentQueue<string>> Recebidos { get; } = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<(NameValueCollection Chaves, JsonObject Corpo)>> _registros = new(StringComparer.OrdinalIgnoreCase);

    // rota -> o campo que nomeia a linha e os campos que a rota grava nela
    private static readonly Dictionary<string, (string Chave, string[] Campos)> Respostas = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Pedido/EnviarStatus"] = ("CodigoPedido", ["Status", "MotivoStatus"]),
        ["VimComer/Responder"] = ("Codigo", ["Aceito"]),
        ["PedidoFinalizado/ResponderAvaliacao"] = ("CodigoPedidoFinalizado", ["RespostaAvaliacao"]),
    };

    public Servidor(string prefixo)
    {
        _listener.Prefixes.Add(prefixo);
        _listener.Start();
        _ = Task.Run(Atender);
    }

    private async Task Atender()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            var caminho = ctx.Request.Url!.AbsolutePath.TrimEnd('/');
            var partes = caminho.Split('/');
            string corpo = string.Empty;
            if (ctx.Request.HttpMethod == "POST")
            {
                using var leitor = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                corpo = await leitor.ReadToEndAsync();
                Recebidos.GetOrAdd(caminho, _ => new()).Enqueue(corpo);
            }
            string? resposta;
            lock (_registros)
                resposta = partes.Length < 2 ? null : Responder(partes[^2], partes[^1], ctx.Request.QueryString, string.IsNullOrWhiteSpace(corpo) ? null : JsonNode.Parse(corpo));
            ctx.Response.StatusCode = resposta == null ? 404 : 200;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(resposta ?? "\"não encontrado\""));
            ctx.Response.Close();
        }
    }

    private string? Responder(string entidade, string acao, NameValueCollection query, JsonNode? corpo)
    {
        if (!_registros.TryGetValue(entidade, out var linhas)) _registros[entidade] = linhas = new();

        if (acao.StartsWith("ListarPor", StringComparison.OrdinalIgnoreCase) || acao == "ListarAvaliacoesSemResposta")
            return new JsonArray(linhas.Where(l => query.AllKeys.All(k => l.Chaves[k] == query[k])
                                                  && (acao != "ListarAvaliacoesSemResposta" || string.IsNullOrEmpty(Texto(l.Corpo, "RespostaAvaliacao"))))
                                       .Select(l => (JsonNode)l.Corpo.DeepClone()).ToArray()).ToJsonString();

        if (acao is "AbrirEstabelecimento" or "AtualizarQuantidadeNFContingencia")
        {
            var empresa = linhas.Select(l => l.Corpo).FirstOrDefault(e => Texto(e, "CPFCNPJ") == (query["cnpj"] ?? Texto(corpo, "cnpjEmpresa")));
            if (empresa == null) return null;
            if (acao == "AbrirEstabelecimento") return (empresa["Aberto"] = 1).ToJsonString();
            return (empresa["QuantidadeNFContingencia"] = corpo!["qtd"]!.DeepClone()).ToJsonString();
        }

        if (Respostas.TryGetValue($"{entidade}/{acao}", out var resposta) && corpo is JsonObject dados)
        {
            var linha = linhas.Select(l => l.Corpo).FirstOrDefault(l => Texto(l, resposta.Chave) == Texto(dados, resposta.Chave));
            if (linha == null) return null;
            foreach (var campo in resposta.Campos) linha[campo] = dados[campo]?.DeepClone();
            return linha[resposta.Chave]!.ToJsonString();
        }

        if (acao is not ("Cadastrar" or "CadastrarImagens" or "Gravar") || corpo == null) return null;

        if (entidade.Equals("Empresa", StringComparison.OrdinalIgnoreCase))
        {
            var existente = linhas.FirstOrDefault(l => Texto(l.Corpo, "CPFCNPJ") == Texto(corpo, "CPFCNPJ"));
            string codigo = existente.Chaves?["empresa"] ?? (linhas.Count + 1).ToString();
            linhas.Remove(existente);
            linhas.Add((new NameValueCollection { ["empresa"] = codigo }, corpo.AsObject()));
            return codigo;
        }

        string ultimo = string.Empty;
        foreach (var linha in corpo is JsonArray lista ? lista.Select(n => n!.DeepClone().AsObject()).ToList() : [corpo.AsObject()])
        {
            var campo = linha.Select(p => p.Key).FirstOrDefault(k => k.StartsWith("Codigo"));
            if (campo != null && Texto(linha, campo) == "0")
                linha[campo] = linhas.Select(l => int.TryParse(Texto(l.Corpo, campo), out var c) ? c : 0).DefaultIfEmpty().Max() + 1;
            linhas.Add((new NameValueCollection(query), linha));
            ultimo = campo != null ? Texto(linha, campo)! : linhas.Count.ToString();
        }
        return ultimo;
    }

    private static string? Texto(JsonNode? no, string campo) => no is JsonObject o && o[campo] is JsonNode valor ? valor.ToString() : null;

    public void Dispose() => _listener.Close();

    public static void Main(string[] args)
    {
        using var servidor = new Servidor(args.Length > 0 ? args[0] : "http://127.0.0.1:5081/");
        Console.WriteLine("VellaVik stand-in listening; Ctrl+C to stop");
        Thread.Sleep(Timeout.Infinite);
    }
}
