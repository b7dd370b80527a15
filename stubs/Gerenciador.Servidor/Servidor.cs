// Stand-in for the licence/manager server (setting URL_API_GERENCIADOR) and the store portal (setting URL_PORTAL_PEDIDOS).
// It ALWAYS refuses: ChecarLicenca grants 0 days, the portal configuration answers 403. It never makes a key.
// The portal's Comandas/Finalizar answers the string its caller reads, naming the comanda posted as closed.
// It keeps every body POSTed (licence requests, error logs of /Geral/EnviarLogErro) and serves them back on GET of the same path.
// Run: dotnet run --project stubs/Gerenciador.Servidor -- http://127.0.0.1:5082/
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Gerenciador.Servidor;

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
            var resposta = "";
            if (ctx.Request.HttpMethod == "POST")
            {
                using var leitor = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                var corpo = await leitor.ReadToEndAsync();
                Recebidos.GetOrAdd(caminho, _ => new()).Enqueue(corpo);
                resposta = caminho.EndsWith("/ChecarLicenca", StringComparison.OrdinalIgnoreCase)
                    ? "{\"mensagemRetorno\":\"Licença recusada\",\"quantidadeDiasLiberados\":0}"
                    : caminho.EndsWith("/Comandas/Finalizar", StringComparison.OrdinalIgnoreCase)
                    ? JsonSerializer.Serialize($"Comanda {JsonDocument.Parse(corpo).RootElement.GetProperty("CodigoComanda")} finalizada")
                    : "{\"Retorno\":\"OK\"}";
            }
            else if (caminho.Contains("/Portal/", StringComparison.OrdinalIgnoreCase))
                ctx.Response.StatusCode = 403;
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
        using var servidor = new Servidor(args.Length > 0 ? args[0] : "http://127.0.0.1:5082/");
        Console.WriteLine("Licence/manager stand-in listening (always refuses); Ctrl+C to stop");
        Thread.Sleep(Timeout.Infinite);
    }
}
