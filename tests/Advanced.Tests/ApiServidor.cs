/*
 * Runs the built API as a child dotnet process for the API tests and gives them an HTTP client to
 * it. The constructor starts a VellaVik.Servidor on a free port and writes a settings copy that
 * points at it. It then launches the newest AlveTra.API.dll on another free port with that copy
 * and waits for its swagger document to answer. Dispose stops both.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;

namespace Advanced.Tests;

/// <summary>
/// The built AlveTra.API (005), started once as its own process on 127.0.0.1 with the test settings plus the
/// VellaVik stand-in URL. A class fixture of ApiTests: stopped when those tests end.
/// </summary>
public sealed class ApiServidor : IDisposable
{
    public const string Serial = "SERIAL_PLACEHOLDER";     // Parametros.SERIAL_SERVIDOR, checked by most services
    public const string SerialCaixa = "YOUR_SERIAL_HERE";  // BaseController, Caixa, FormaPagamento, Operadora, TabelaPreco

    readonly Process processo;
    readonly Queue<string> saida = new();
    readonly HttpClient cliente;
    readonly string arquivoConfiguracoes;
    public VellaVik.Servidor.Servidor VellaVik { get; }
    public string UrlVellaVik { get; }

    static int PortaLivre()
    {
        // Port 0 makes the OS choose a free loopback port, which is read and then released so a
        // server can bind it.
        var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int porta = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return porta;
    }

    static string Raiz([System.Runtime.CompilerServices.CallerFilePath] string arquivo = "")
    {
        // CallerFilePath is this source file's path at compile time; parent folders are climbed
        // until one holds Advanced.slnx.
        string raiz = Path.GetDirectoryName(arquivo)!;
        while (!File.Exists(Path.Combine(raiz, "Advanced.slnx"))) raiz = Path.GetDirectoryName(raiz)!;
        return raiz;
    }

    public ApiServidor()
    {
        string raiz = Raiz();
        string saidaBuild = Environment.GetEnvironmentVariable("ADV_OUT") is { Length: > 0 } advOut
            ? Path.Combine(advOut, "bin", "AlveTra.API") : Path.Combine(raiz, "005_AlveTraAPI", "bin");
        // The newest copy by write time anywhere below the output folder is run; First throws when
        // none has been built.
        string dll = Directory.GetFiles(saidaBuild, "AlveTra.API.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();

        string pasta = Directory.CreateTempSubdirectory("alvetra-api-").FullName;
        int portaVellaVik = PortaLivre();
        UrlVellaVik = $"http://127.0.0.1:{portaVellaVik}";
        VellaVik = new VellaVik.Servidor.Servidor(UrlVellaVik + "/");

        // ADVANCED_SETTINGS must name the tests' settings file. The API gets a copy whose
        // URL_API_VELLAVIK is the server started above, so Configurar never edits the original.
        var configuracoes = JsonNode.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("ADVANCED_SETTINGS")!))!.AsObject();
        configuracoes["URL_API_VELLAVIK"] = UrlVellaVik;
        arquivoConfiguracoes = Path.Combine(pasta, "Advanced.settings.json");
        File.WriteAllText(arquivoConfiguracoes, configuracoes.ToJsonString());

        int porta = PortaLivre();
        var inicio = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{porta}")
        {
            WorkingDirectory = pasta,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        inicio.Environment["ADVANCED_SETTINGS"] = arquivoConfiguracoes;
        processo = Process.Start(inicio)!;
        processo.OutputDataReceived += (_, e) => Guardar(e.Data);
        processo.ErrorDataReceived += (_, e) => Guardar(e.Data);
        processo.BeginOutputReadLine();
        processo.BeginErrorReadLine();

        cliente = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{porta}/"), Timeout = TimeSpan.FromMinutes(2) };
        // Polls every 500 ms. A refused connection surfaces from .Result as AggregateException and
        // is retried, while an exited process or 120 s without an answer throws with the captured
        // output.
        for (var limite = DateTime.Now.AddSeconds(120); ; Thread.Sleep(500))
        {
            if (processo.HasExited || DateTime.Now > limite)
                throw new InvalidOperationException("AlveTra.API não iniciou:\n" + string.Join("\n", saida));
            try { if (cliente.GetAsync("swagger/v1/swagger.json").Result.IsSuccessStatusCode) break; } catch (AggregateException) { }
        }
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree; the exception for a process that has already
        // gone is ignored.
        try { processo.Kill(true); processo.WaitForExit(10_000); } catch (InvalidOperationException) { }
        VellaVik.Dispose();
    }

    void Guardar(string linha)
    {
        // A null line only marks a stream's end. Output and error lines arrive on separate
        // threads, and only the last 200 are kept for the startup error message.
        if (linha is null) return;
        lock (saida) { saida.Enqueue(linha); if (saida.Count > 200) saida.Dequeue(); }
    }

    /// <summary>Muda uma chave do arquivo de configurações que o servidor relê (Auxiliar.CarregarConfiguracoesRegistro).</summary>
    public void Configurar(string chave, JsonNode valor)
    {
        var configuracoes = JsonNode.Parse(File.ReadAllText(arquivoConfiguracoes))!.AsObject();
        configuracoes[chave] = valor;
        File.WriteAllText(arquivoConfiguracoes, configuracoes.ToJsonString());
    }

    public Task<HttpResponseMessage> Get(string caminho) => cliente.GetAsync(caminho);

    /// <summary>POST Alimentare/Service/{acao} com o corpo em JSON; devolve o JSON da resposta.</summary>
    public async Task<JsonNode> Post(string acao, object corpo)
    {
        var resposta = await cliente.PostAsJsonAsync($"Alimentare/Service/{acao}", corpo);
        string texto = await resposta.Content.ReadAsStringAsync();
        // Only a failing HTTP status throws; services report their own errors in an erro field of
        // a successful answer, which callers check.
        if (!resposta.IsSuccessStatusCode) throw new HttpRequestException($"{acao}: {(int)resposta.StatusCode} {texto}");
        return JsonNode.Parse(texto)!;
    }
}
