/*
 * Holds process-wide state as static members: the loaded configuration and user, license days,
 * menu permissions, the pending system message with its image and type, and fixed names,
 * addresses, limits and timeouts. Settable members are shared by every caller and are not guarded
 * by any lock, so any code can replace the configuration or change a sync flag at any time.
 * Get-only members stay fixed for the life of the process.
 */
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Domain.Entities
{
    public static class Parametros
    {
        /// <summary>
        /// A string, to match the string size argument that CampoBD takes. Configuracao's item size
        /// columns also declare "10".
        /// </summary>
        public const string QTD_CARACTERES_TAMANHO_MERCADORIA = "10";

        /// <summary>
        /// Starts as a new Configuracao, so readers see its defaults, such as CRT 1 and AmbienteNF
        /// Homologacao, until it is replaced.
        /// </summary>
        public static Configuracao Configuracao { get; set; } = new();

        public static long AutoIncrement { get; set; } = 0;

        public static Usuario Usuario { get; set; } = new();

        public static bool IsUtilizandoBackgroundWorker { get; set; } = false;

        public static int QuantidadeDiasLicenca { get; set; } = 0;

        /// <summary>
        /// Starts as an empty list rather than null, so checks against it find no permission until
        /// it is filled.
        /// </summary>
        public static List<PermissaoMenu> PermissoesMenu { get; set; } = new();

        public static string MensagemSistema { get; set; } = string.Empty;

        public static string TituloMensagemSistema { get; set; } = string.Empty;

        /// <summary>
        /// The message members form one pending message. The image and type start as Sucesso and
        /// Confirmar until they are set.
        /// </summary>
        public static MessageBoxImagem ImagemMensagemSistema { get; set; } = MessageBoxImagem.Sucesso;

        public static MessageBoxTipo TipoMensagemSistema { get; set; } = MessageBoxTipo.Confirmar;

        public static bool IsDebug { get; set; } = false;

        public static string VersaoAtualizada { get; set; } = string.Empty;

        public static string VersaoMinima { get; set; } = string.Empty;

        public static string NOME_SISTEMA { get; set; } = "Loja Exemplo";

        public static string NOME_USUARIO { get; } = "ADMIN";

        public static string SENHA_USUARIO { get; } = "SENHA_PLACEHOLDER";

        public static string URL_API_GERENCIADOR { get; set; } = "https://api.loja.example/v1";

        public static string URL_API_VELLAVIK { get; set; } = "https://www.delivery-platform.example";

        public static string URL_PORTAL_PEDIDOS { get; set; } = "https://www.portal-pedidos.example";

        /// <summary>Servidor de e-mail (smtp://servidor:porta) por onde o programa envia e-mails (Functions.EnviarEmail).</summary>
        public static string URL_SMTP { get; set; } = "smtp://127.0.0.1:25";

        /// <summary>Serviço de consulta de CNPJ da Receita (GET {URL}/{cnpj}), usado por PesquisaCNPJReceita.</summary>
        public static string URL_RECEITA_CNPJ { get; set; } = "https://www.receita-cnpj.example/v1/cnpj";

        /// <summary>Serviço de consulta de CEP (GET {URL}/{cep}/xml/, como o ViaCEP), usado pela EnderecoWindow.</summary>
        public static string URL_CEP { get; set; } = "https://viacep.com.br/ws";

        /// <summary>Serviço de consulta de CEP da República Virtual (GET {URL}?cep={cep}&amp;formato=xml), usado pela SelecaoEntidadeWindow.</summary>
        public static string URL_CEP_REPUBLICA_VIRTUAL { get; set; } = "http://cep.republicavirtual.com.br/web_cep.php";

        public static string EMPRESA_IMPRESSAO { get; } = "Loja Exemplo";

        public static string CONTATO_IMPRESSAO { get; } = "www.loja.example";

        public static string ACAO_INATIVAR { get; } = "INATIVAR";

        public static string ACAO_ATIVAR { get; } = "ATIVAR";

        public static string NOME_SERVICO { get; } = "Advanced Servidor";

        public static string NOME_EXECUTAVEL_SERVICO { get; } = "Advanced.Servidor.exe";

        public static string SERIAL_SERVIDOR { get; } = "SERIAL_PLACEHOLDER";

        /// <summary>
        /// MIN_RANDOM_IMPRESSAO and MAX_RANDOM_IMPRESSAO bound a random value used for printing.
        /// With these defaults both bounds have four digits.
        /// </summary>
        public static int MIN_RANDOM_IMPRESSAO { get; set; } = 1000;

        public static int MAX_RANDOM_IMPRESSAO { get; set; } = 9999;

        public static string URL_DOWNLOADS { get; set; } = "https://www.loja.example/downloads";

        /// <summary>
        /// The underscore is only a digit separator, so the value is 20000.
        /// </summary>
        public static int TEMPO_TIMEOUT { get; set; } = 20_000;

        public static bool IsSincronizandoDadosVellaVik { get; set; } = false;

        public static bool IsSincronizarImagensVellaVik { get; set; } = false;

        public static string EMAIL_CONTATO { get; set; } = "contato@loja.example";
    }
}
