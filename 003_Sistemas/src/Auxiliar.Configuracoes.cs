/*
 * Keeps per-machine settings in a JSON file. CarregarConfiguracoesRegistro reads the file into the
 * Conexao singleton, the writable URL_ properties of Parametros and Parametros.Configuracao.
 * GravarConfiguracoesRegistro writes the same values back, merging them into the existing file.
 * Both resolve the path and the URL set again on every call, so the key names used must stay
 * identical in the two methods.
 */
using Advanced.Domain.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.IO;

namespace Advanced.Functions
{
    public static partial class Auxiliar
    {
        /// <summary>
        /// O arquivo de configurações desta máquina (no lugar do registro do Windows):
        /// a variável de ambiente ADVANCED_SETTINGS, ou Advanced.settings.json junto do executável.
        /// </summary>
        private static string ArquivoConfiguracoes
        {
            get
            {
                // Evaluated on each access, so a change to ADVANCED_SETTINGS redirects later loads
                // and saves; a blank variable counts as unset.
                string caminho = Environment.GetEnvironmentVariable("ADVANCED_SETTINGS");
                return string.IsNullOrWhiteSpace(caminho) ? Path.Combine(AppContext.BaseDirectory, "Advanced.settings.json") : caminho;
            }
        }

        /// <summary>As URLs de serviço de Parametros (propriedades URL_* com set) que o arquivo pode trocar.</summary>
        private static IEnumerable<PropertyInfo> UrlsParametros => typeof(Parametros).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.Name.StartsWith("URL_") && p.PropertyType == typeof(string) && p.CanWrite);

        /// <summary>Lê o arquivo de configurações: conexão (Conexao), URLs de Parametros e as configurações locais de Parametros.Configuracao.</summary>
        public static void CarregarConfiguracoesRegistro()
        {
            // With no file, every setting keeps its current value.
            if (!File.Exists(ArquivoConfiguracoes))
                return;

            // Malformed JSON throws out of this method before any setting changes.
            var dados = JObject.Parse(File.ReadAllText(ArquivoConfiguracoes));
            // Missing or null keys read as empty text, and that empty text is what the
            // IsInt/IsBool conversions and string fields below receive.
            string Ler(string chave) => dados.Value<string>(chave) ?? string.Empty;

            // The connection is only created when none exists yet and all four keys are filled;
            // otherwise the running connection is left alone.
            if (Conexao.GetInstance() is null && new[] { "Servidor", "BancoDados", "Usuario", "Senha" }.All(c => !string.IsNullOrEmpty(Ler(c))))
                Conexao.GetInstance(Ler("Servidor"), Ler("BancoDados"), Ler("Usuario"), Ler("Senha"));

            // Only URL keys with text override; blank or absent ones keep the current value.
            foreach (var url in UrlsParametros.Where(p => !string.IsNullOrWhiteSpace(Ler(p.Name))))
                url.SetValue(null, Ler(url.Name));

            var configuracao = Parametros.Configuracao;
            // From here on, keys are assigned whether present or not, so a missing DiretorioBackup
            // clears the current value; DiretorioExecutavelAnyDesk is the one exception.
            configuracao.CodigoUsuario = Ler("CodigoUsuario").IsInt();
            configuracao.SenhaUsuario = Ler("SenhaUsuario");
            configuracao.DiretorioBackup = Ler("DiretorioBackup");
            configuracao.AbaPadraoFrenteCaixa = Ler("AbaPadraoFrenteCaixa");
            configuracao.isIniciarSistemaWindows = Ler("isIniciarSistemaWindows").IsBool();
            configuracao.isAbrirFrenteCaixaModoJanela = Ler("isAbrirFrenteCaixaModoJanela").IsBool();
            if (!string.IsNullOrWhiteSpace(Ler("DiretorioExecutavelAnyDesk")))
                configuracao.DiretorioExecutavelAnyDesk = Ler("DiretorioExecutavelAnyDesk");
            configuracao.Balanca.CodigoBalanca = Ler("CodigoBalanca").IsInt();
            configuracao.ImpressoraComandas.CodigoImpressora = Ler("CodigoImpressoraComandas").IsInt();
            configuracao.ImpressoraConferencia.CodigoImpressora = Ler("CodigoImpressoraConferencia").IsInt();
            configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora = Ler("CodigoImpressoraDeliverysVellaVik").IsInt();
        }

        /// <summary>Grava no arquivo de configurações o que CarregarConfiguracoesRegistro lê (as demais chaves do arquivo ficam).</summary>
        public static void GravarConfiguracoesRegistro()
        {
            // Starts from the existing file, so keys this method doesn't write survive the save.
            var dados = File.Exists(ArquivoConfiguracoes) ? JObject.Parse(File.ReadAllText(ArquivoConfiguracoes)) : new JObject();

            var conexao = Conexao.GetInstance();
            // Without a connection instance, the stored connection keys are left as they were.
            if (conexao is not null)
            {
                dados["Servidor"] = conexao.Servidor;
                dados["BancoDados"] = conexao.BancoDados;
                dados["Usuario"] = conexao.Usuario;
                dados["Senha"] = conexao.Senha;
            }

            foreach (var url in UrlsParametros)
                dados[url.Name] = (string)url.GetValue(null);

            var configuracao = Parametros.Configuracao;
            // Values keep their own JSON types here; on load, Ler turns them back into text before
            // IsInt or IsBool reads them.
            dados["CodigoUsuario"] = configuracao.CodigoUsuario;
            dados["SenhaUsuario"] = configuracao.SenhaUsuario;
            dados["DiretorioBackup"] = configuracao.DiretorioBackup;
            dados["AbaPadraoFrenteCaixa"] = configuracao.AbaPadraoFrenteCaixa;
            dados["isIniciarSistemaWindows"] = configuracao.isIniciarSistemaWindows;
            dados["isAbrirFrenteCaixaModoJanela"] = configuracao.isAbrirFrenteCaixaModoJanela;
            dados["DiretorioExecutavelAnyDesk"] = configuracao.DiretorioExecutavelAnyDesk;
            // A null sub-object is saved as code 0.
            dados["CodigoBalanca"] = configuracao.Balanca?.CodigoBalanca ?? 0;
            dados["CodigoImpressoraComandas"] = configuracao.ImpressoraComandas?.CodigoImpressora ?? 0;
            dados["CodigoImpressoraConferencia"] = configuracao.ImpressoraConferencia?.CodigoImpressora ?? 0;
            dados["CodigoImpressoraDeliverysVellaVik"] = configuracao.ImpressoraDeliverysVellaVik?.CodigoImpressora ?? 0;

            // GetFullPath resolves a relative ADVANCED_SETTINGS path against the current
            // directory, and the folder is created before the whole file is rewritten.
            string pasta = Path.GetDirectoryName(Path.GetFullPath(ArquivoConfiguracoes));
            Directory.CreateDirectory(pasta);
            File.WriteAllText(ArquivoConfiguracoes, dados.ToString(Formatting.Indented));
        }
    }
}
