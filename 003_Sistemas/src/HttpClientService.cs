/*
 * Sends GET and POST requests through one injected HttpClient and wraps each outcome in
 * RetornoAPI<T>, so callers get a deserialized Retorno or a Mensagem instead of an exception.
 * PostAsync goes through EnviarDadoAPI and GetAsync through ObterDadoAPI, and both pass the
 * response body to EnveloparDadosAPI. Each network step builds its own cancellation token from the
 * timeout argument, in seconds.
 */
using Advanced.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Advanced.Functions;

public class HttpClientService
{
    /// <summary>
    /// Every request from this instance uses this client, and SendAsUrlEncoded changes its default
    /// headers and Timeout, which then apply to later calls.
    /// </summary>
    private readonly HttpClient _client;

    public HttpClientService(HttpClient client)
    {
        _client = client;
    }

    public async Task<RetornoAPI<T>> PostAsync<T>(string url, object data, bool isGerenciador = false, int timeout = 25)
    {
        try
        {
            // No contentType is passed, so EnviarDadoAPI always takes the SendAsJson branch from
            // here.
            HttpResponseMessage response = await EnviarDadoAPI(uri: url, data: data, timeout: timeout);

            if (response == null || !response.IsSuccessStatusCode)
            {
                return new RetornoAPI<T> { Mensagem = "Algo de errado. Verifique a conexão" };
            }

            // Reading the body gets a fresh token of the same length as the send, so with timeout
            // 25 the whole call can run for about 50 seconds before it is cancelled.
            var conteudo = await response.Content.ReadAsStringAsync(new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)).Token);
            return EnveloparDadosAPI<T>(dados: conteudo, isStatusSuccess: response.IsSuccessStatusCode, isGerenciador: isGerenciador);
        }
        catch (TaskCanceledException ex)
        {
            Auxiliar.RecuperarErro(ex, false);
            return new RetornoAPI<T> { Mensagem = $"Requisição atingiu tempo limite: {timeout}s" };
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(new InvalidOperationException($"Erro ao tentar enviar dados a API \n URL: {url}\nPayload: {data}", ex), false);
            return new RetornoAPI<T> { Mensagem = ex.Message };
        }
    }

    public async Task<RetornoAPI<T>> GetAsync<T>(string url, int timeout = 30)
    {
        try
        {
            // ObterDadoAPI catches its own exceptions, timeouts included, and returns a 500
            // response, so those cases end in the connection message below instead of in the catch
            // blocks.
            var response = await ObterDadoAPI(uri: url, timeout: timeout);

            if (response == null || !response.IsSuccessStatusCode)
            {
                return new RetornoAPI<T> { Mensagem = "Algo de errado. Verifique a conexão" };
            }

            var dados = await response.Content.ReadAsStringAsync(new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)).Token);
            // A null or empty body gives a RetornoAPI with neither Retorno nor Mensagem set.
            return string.IsNullOrEmpty(dados) ? new RetornoAPI<T>() : EnveloparDadosAPI<T>(dados: dados, isStatusSuccess: response.IsSuccessStatusCode);
        }
        catch (TaskCanceledException ex)
        {
            Auxiliar.RecuperarErro(ex, false);
            return new RetornoAPI<T> { Mensagem = $"Requisição atingiu tempo limite: {timeout}s" };
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(new InvalidOperationException($"Erro ao tentar obter dados da API \n URL: {url}", ex), false);
            return new RetornoAPI<T> { Mensagem = ex.Message };
        }
    }

    /// <summary>
    /// Turns a response body into RetornoAPI&lt;T&gt;: a null body or a failed status gives a
    /// message; otherwise the text is deserialized, either directly or, for isGerenciador, through
    /// a RetornoWS envelope.
    /// </summary>
    private static RetornoAPI<T> EnveloparDadosAPI<T>(string dados, bool isStatusSuccess, bool isGerenciador = false)
    {
        if (dados == null)
        {
            return new RetornoAPI<T> { Mensagem = "Dados não encontrado com essa url" };
        }

        if (!isStatusSuccess)
        {
            return new RetornoAPI<T>
            {
                Mensagem = "Algo deu errado. Verifique sua conexão e tente novamente. Se o problema persistir, entre em contato com o suporte técnico."
            };
        }

        if (isGerenciador)
        {
            // All backslashes are removed before parsing, then the envelope's Retorno is turned
            // back into text with ToString and deserialized a second time as T.
            var retorno = Auxiliar.Deserializar<RetornoWS>(dados.Replace("\\", string.Empty));
            return !isStatusSuccess
                ? new RetornoAPI<T>()
                : new RetornoAPI<T> { Retorno = Auxiliar.Deserializar<T>(((object)retorno.Retorno).ToString() ?? string.Empty) };
        }

        return dados == string.Empty ? new RetornoAPI<T>() : new RetornoAPI<T> { Retorno = Auxiliar.Deserializar<T>(dados) };
    }

    private async Task<HttpResponseMessage> ObterDadoAPI(string uri, string token = null, string contentType = null, int timeout = 30)
    {
        try
        {
            var urlBuilder = new Uri(uri);
            var requestContentType = string.IsNullOrWhiteSpace(contentType) ? "application/json" : contentType;

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = urlBuilder
            };

            if (!string.IsNullOrWhiteSpace(token))
            {
                request.Headers.Add("token", token);
            }
            // The content type, JSON by default, goes out as a request header named ContentType,
            // because a GET here has no body to carry it.
            request.Headers.Add("ContentType", requestContentType);

            return await _client.SendAsync(request, new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)).Token);
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex, false);
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }

    private async Task<HttpResponseMessage> SendAsUrlEncoded(Uri uri, string token = null, object data = null)
    {
        // Reads each public property of data by reflection and casts its value to string, so data
        // must expose only string properties; a null data gives an empty form.
        var properties = data?.GetType().GetProperties().ToDictionary(prop => prop.Name, prop => (string)prop.GetValue(data, null))
                         ?? new Dictionary<string, string>();

        var nameValuePairs = new List<string>();
        foreach (var pair in properties)
        {
            // Null or whitespace values are dropped, so new { a = "x y", b = "" } becomes the body
            // a=x%20y.
            if (!string.IsNullOrWhiteSpace(pair.Value))
            {
                nameValuePairs.Add($"{pair.Key}={Uri.EscapeDataString(pair.Value)}");
            }
        }

        // Configuração
        _client.DefaultRequestHeaders.ExpectContinue = false;
        _client.Timeout = TimeSpan.FromMinutes(5);
        _client.DefaultRequestHeaders.Add("Accept", "*/*");

        var request = new HttpRequestMessage(new HttpMethod("POST"), uri);
        request.Headers.UserAgent.Add(new ProductInfoHeaderValue("AlveTra", "8.0"));
        request.Headers.Connection.Add("Keep-Alive");
        request.Headers.ConnectionClose = false;

        request.Headers.TryAddWithoutValidation("token", token);
        request.Content = new StringContent(string.Join("&", nameValuePairs))
        {
            Headers = { ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded") }
        };

        // No cancellation token is passed, so only the client's five-minute Timeout set above
        // limits this request.
        return await _client.SendAsync(request);
    }

    private async Task<HttpResponseMessage> SendAsJson(Uri uri, object data = null, int timeout = 30)
    {
        string contentType = "application/json";
        ServicePointManager.Expect100Continue = false;
        var content = new StringContent(Auxiliar.Serializar(data), Encoding.UTF8, contentType);
        var request = new HttpRequestMessage(new HttpMethod("POST"), uri)
        {
            Headers = { ConnectionClose = false },
            Content = content
        };
        // Replaces the type set by the StringContent constructor, which leaves application/json
        // without a charset parameter.
        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);

        return await _client.SendAsync(request, new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)).Token);
    }

    private async Task<HttpResponseMessage> EnviarDadoAPI(string uri, string token = null, object data = null, string contentType = null, int timeout = 30)
    {
        var urlBuilder = new Uri(uri);
        // Only this exact string selects the form sender; any other value, including null, sends
        // JSON.
        if (contentType == "application/x-www-form-urlencoded")
        {
            return await SendAsUrlEncoded(urlBuilder, token, data);
        }
        else
        {
            return await SendAsJson(urlBuilder, data, timeout);
        }
    }
}
