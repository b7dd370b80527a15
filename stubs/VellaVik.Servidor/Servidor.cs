// Stand-in for the VellaVik delivery platform (not to be had here), reached through the setting URL_API_VELLAVIK.
// Keeps every body POSTed to /api/VellaVik/v1/{Entidade}/{Acao} and serves them back on GET of the same path
// (a JSON array, in the order received). Answers Empresa/Cadastrar with the company code 1, the others with "OK".
// Run: dotnet run --project stubs/VellaVik.Servidor -- http://127.0.0.1:5081/
using System.Collections.Concurrent;
using System.Net;
using System.Text;

namespace VellaVik.Servidor;

public class Servidor : IDisposable
{
    private readonly HttpListener _listener = new();
    public ConcurrentDictionary<string, ConcurrentQueue<string>> Recebidos { get; } = new(StringComparer.OrdinalIgnoreCase);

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
            string resposta;
            if (ctx.Request.HttpMethod == "POST")
            {
                using var leitor = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                Recebidos.GetOrAdd(caminho, _ => new()).Enqueue(await leitor.ReadToEndAsync());
                resposta = caminho.EndsWith("/Empresa/Cadastrar", StringComparison.OrdinalIgnoreCase) ? "1" : "\"OK\"";
            }
            else
                resposta = "[" + string.Join(",", Recebidos.TryGetValue(caminho, out var lista) ? lista : new()) + "]";
            var bytes = Encoding.UTF8.GetBytes(resposta);
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();

    public static void Main(string[] args)
    {
        using var servidor = new Servidor(args.Length > 0 ? args[0] : "http://127.0.0.1:5081/");
        Console.WriteLine("VellaVik stand-in listening; Ctrl+C to stop");
        Thread.Sleep(Timeout.Infinite);
    }
}
