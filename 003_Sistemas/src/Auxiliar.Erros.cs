/*
 * Records exceptions as JSON log files and can also show them to the user. RecuperarErro and
 * RecuperarErroServidor both end in GravarLogErro, which reads the whole file, adds one entry and
 * rewrites it under a shared lock, so each file holds a growing JSON array. The returned Task is
 * already complete, because the work runs synchronously.
 */
using Advanced.Domain.Entities;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Advanced.Functions
{
    public static partial class Auxiliar
    {
        /// <summary>
        /// Serializes the read-append-rewrite in GravarLogErro so two threads writing the same log
        /// file don't interleave; it guards this process only.
        /// </summary>
        private static readonly object TravaLog = new();

        /// <summary>Pasta dos logs de erro: C:\AlveTra\log no Windows (onde a janela de configurações os lê), senão "log" junto do executável.</summary>
        private static string PastaLogs => OperatingSystem.IsWindows() ? @"C:\AlveTra\log" : Path.Combine(AppContext.BaseDirectory, "log");

        /// <summary>Grava o erro em erros.json (lista de RawException) e, se pedido, mostra a mensagem.</summary>
        public static Task RecuperarErro(Exception ex, bool exibirMensagem = false, bool saveOnDisk = true)
        {
            if (ex is null)
                return Task.CompletedTask;

            if (saveOnDisk)
                GravarLogErro(ex, "erros.json");
            else
                Trace.WriteLine($"[Erro] {ex}");

            if (exibirMensagem)
                ExibirMensagem(ex.Message + "\n\n" + ex.StackTrace, "Erro", MessageBoxTipo.Confirmar, MessageBoxImagem.Exclamacao);

            return Task.CompletedTask;
        }

        /// <summary>Grava o erro do servidor (API) em errosservidor.json.</summary>
        public static void RecuperarErroServidor(Exception ex)
        {
            if (ex is not null)
                GravarLogErro(ex, "errosservidor.json");
        }

        private static void GravarLogErro(Exception ex, string nomeArquivo)
        {
            Trace.WriteLine($"[Erro] {ex}");
            try
            {
                lock (TravaLog)
                {
                    Directory.CreateDirectory(PastaLogs);
                    string arquivo = Path.Combine(PastaLogs, nomeArquivo);
                    // A missing file, or one that deserializes to null, starts an empty list. A
                    // file that fails to parse throws to the catch below and is left as it was.
                    var logs = File.Exists(arquivo) ? JsonConvert.DeserializeObject<List<RawException>>(File.ReadAllText(arquivo)) ?? new() : new List<RawException>();
                    // Index is the 1-based position in the file: with 4 entries already there, the
                    // new entry gets 5.
                    logs.Add(new RawException
                    {
                        ExceptionDateTime = DateTime.Now.ToString(CultureInfo.CurrentCulture),
                        Exception = CustomException.GetException(ex),
                        Index = logs.Count + 1
                    });
                    File.WriteAllText(arquivo, JsonConvert.SerializeObject(logs, ConfiguracaoJson));
                }
            }
            catch (Exception erroLog)
            {
                // Failures to write the log stop here, so reporting an error never throws back to
                // the caller.
                Trace.WriteLine($"[Erro] Não foi possível gravar o log de erros: {erroLog.Message}");
            }
        }
    }
}
