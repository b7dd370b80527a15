/*
 * Looks up a CNPJ on the service at Parametros.URL_RECEITA_CNPJ through one static HttpClient with
 * the configured timeout. It turns the JSON reply into EmpresaInfo, or shows the service's message
 * and returns null. Any exception goes to Auxiliar.RecuperarErro and also yields null, and the
 * finally block ends the loading indicator in every case.
 */
using Advanced.Domain.Entities;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace Advanced.Functions
{
    /// <summary>Consulta de CNPJ no serviço da Receita (Parametros.URL_RECEITA_CNPJ), para PesquisaCNPJWindow.</summary>
    public static class PesquisaCNPJReceita
    {
        private static readonly HttpClient Cliente = new() { Timeout = TimeSpan.FromMilliseconds(Parametros.TEMPO_TIMEOUT) };

        /// <summary>Os dados da empresa do CNPJ; null (com a mensagem do serviço) quando não é encontrada.</summary>
        public static async Task<EmpresaInfo> ConsultarCnpj(string cnpj)
        {
            try
            {
                // Keeps only the digits, so punctuation is dropped and a null input becomes an
                // empty string.
                string numeros = new string((cnpj ?? string.Empty).Where(char.IsDigit).ToArray());
                string json = await Cliente.GetStringAsync($"{Parametros.URL_RECEITA_CNPJ.TrimEnd('/')}/{numeros}");
                JObject retorno = JObject.Parse(json);
                // The "ERROR" status is matched without regard to case; a generic message is used
                // when the reply carries none.
                if (string.Equals(retorno.Value<string>("status"), "ERROR", StringComparison.OrdinalIgnoreCase))
                {
                    Auxiliar.ExibirMensagem(retorno.Value<string>("message") ?? "CNPJ não encontrado.", "Pesquisa de CNPJ", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return null;
                }
                return retorno.ToObject<EmpresaInfo>();
            }
            catch (Exception ex)
            {
                await Auxiliar.RecuperarErro(ex, true);
                return null;
            }
            finally
            {
                Auxiliar.FinalizarLoading();
            }
        }
    }
}
