/*
 * Desktop-only members of Auxiliar: an open-window check, control of the Windows service named in
 * Parametros through ServiceController and sc.exe, firewall rules through netsh, removal of the
 * settings file, the LAN address and text checks. IniciarServico, PararServico and the
 * sc.exe/netsh helpers catch failures and pass them to RecuperarErro rather than throwing.
 * IniciarServico fails on a service that CriarServico has not yet created.
 * AuxiliarExtensoesDesktop forwards to Auxiliar, except for the CPF, IP and display-name checks it
 * computes itself.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Utils;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Windows;

namespace Advanced.Functions
{
    /// <summary>Só no build net10.0-windows: os membros de Auxiliar que só o programa (001) chama — janelas, serviço do Windows, firewall, rede.</summary>
    public static partial class Auxiliar
    {
        #region Janelas
        /// <summary>
        /// OfType also counts subclasses of T. Application.Current.Windows belongs to the UI
        /// thread, so call this from there.
        /// </summary>
        public static bool IsAbertoWindow<T>() where T : Window => Application.Current.Windows.OfType<T>().Any();

        /// <summary>
        /// Passes true where AlterarServico passes its exibirMensagem flag.
        /// </summary>
        public static Task GerenciarErroAsync(Exception ex) => RecuperarErro(ex, true);
        #endregion

        #region Serviço do Windows (Advanced Servidor)
        private static string ExecutavelServico => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Parametros.NOME_EXECUTAVEL_SERVICO);

        public static bool VerificarExistenciaServico(string nomeServico) =>
            ServiceController.GetServices().Any(s => s.ServiceName.Equals(nomeServico, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// For a name that is not installed, reading Status throws; VerificarConsumirServidor
        /// checks existence first, which avoids that.
        /// </summary>
        public static ServiceControllerStatus RecuperarStatusServico(string nomeServico)
        {
            using var servico = new ServiceController(nomeServico);
            return servico.Status;
        }

        public static bool IniciarServico(string nomeServico, bool exibirMensagem = false) =>
            AlterarServico(nomeServico, ServiceControllerStatus.Running, s => s.Start(), exibirMensagem);

        public static bool PararServico(string nomeServico, bool exibirMensagem = false) =>
            AlterarServico(nomeServico, ServiceControllerStatus.Stopped, s => s.Stop(), exibirMensagem);

        /// <summary>
        /// If the service is already in the target status, nothing runs and the result is true.
        /// Otherwise the action runs and the wait is capped at 30 seconds; a timeout, a missing
        /// service or refused access all land in the catch and return false.
        /// </summary>
        private static bool AlterarServico(string nomeServico, ServiceControllerStatus status, Action<ServiceController> acao, bool exibirMensagem)
        {
            try
            {
                using var servico = new ServiceController(nomeServico);
                if (servico.Status != status)
                {
                    acao(servico);
                    servico.WaitForStatus(status, TimeSpan.FromSeconds(30));
                }
                return true;
            }
            catch (Exception ex)
            {
                RecuperarErro(ex, exibirMensagem);
                return false;
            }
        }

        /// <summary>Cria o serviço do servidor (o executável junto do programa), com início automático.</summary>
        public static void CriarServico() =>
            ExecutarComandoSistema("sc.exe", $"create \"{Parametros.NOME_SERVICO}\" binPath= \"\\\"{ExecutavelServico}\\\"\" start= auto");

        /// <summary>
        /// Only a failure to start sc.exe reaches RecuperarErro; an error reported by sc.exe itself
        /// is not read back.
        /// </summary>
        public static void ExcluirServico() => ExecutarComandoSistema("sc.exe", $"delete \"{Parametros.NOME_SERVICO}\"");

        /// <summary>Antes de imprimir ou consultar pelo servidor: nesta máquina servidora, o serviço parado é iniciado.</summary>
        public static void VerificarConsumirServidor()
        {
            // The order of the checks matters: a missing connection counts as not server, and the
            // status is read only once the service is known to exist.
            if (Conexao.GetInstance()?.IsServidor == true && VerificarExistenciaServico(Parametros.NOME_SERVICO)
                && RecuperarStatusServico(Parametros.NOME_SERVICO) != ServiceControllerStatus.Running)
                IniciarServico(Parametros.NOME_SERVICO);
        }

        /// <summary>Libera no firewall do Windows o MySQL (3306) e o executável do servidor.</summary>
        public static void LiberarPortasFirewall()
        {
            // Two separate netsh calls; the second allows the service executable by its current
            // path, so moving the program folder leaves that rule pointing at the old path.
            ExecutarComandoSistema("netsh", "advfirewall firewall add rule name=\"Advanced MySQL\" dir=in action=allow protocol=TCP localport=3306");
            ExecutarComandoSistema("netsh", $"advfirewall firewall add rule name=\"{Parametros.NOME_SERVICO}\" dir=in action=allow program=\"{ExecutavelServico}\" enable=yes");
        }

        /// <summary>
        /// Runs hidden without the shell and waits at most 30 seconds, then returns even if the
        /// program is still running. The exit code is not read; only a start failure, such as the
        /// program not being found, goes to RecuperarErro.
        /// </summary>
        private static void ExecutarComandoSistema(string programa, string argumentos)
        {
            try
            {
                using var processo = Process.Start(new ProcessStartInfo(programa, argumentos) { CreateNoWindow = true, UseShellExecute = false });
                processo?.WaitForExit(30_000);
            }
            catch (Exception ex)
            {
                RecuperarErro(ex);
            }
        }
        #endregion

        #region Configurações e rede
        /// <summary>Apaga o arquivo de configurações desta máquina (o programa volta à configuração inicial).</summary>
        public static void LimparConfiguracoesRegistro()
        {
            // With no file there is nothing to do, and the next CarregarConfiguracoesRegistro then
            // keeps every current value.
            if (File.Exists(ArquivoConfiguracoes))
                File.Delete(ArquivoConfiguracoes);
        }

        /// <summary>
        /// Takes the first IPv4 address the resolver lists for this host, or empty text when there
        /// is none.
        /// </summary>
        public static string RecuperarIPLan() =>
            Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
        #endregion

        #region Texto
        public static bool IsEmail(string email) => Regex.IsMatch(email ?? string.Empty, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static string FormatarCelular(string celular) => Formatacao.FormatarCelular(celular);

        /// <summary>Celular com DDD: 11 dígitos, o terceiro é 9.</summary>
        public static bool IsValidoCelular(string celular)
        {
            // e.g. "(11) 98765-4321" gives the digits 11987654321: length 11 with '9' at index 2,
            // so true; a 10-digit landline fails.
            string digitos = new string((celular ?? string.Empty).Where(char.IsDigit).ToArray());
            return digitos.Length == 11 && digitos[2] == '9';
        }

        /// <summary>
        /// Uses the absolute value, so -1 takes the singular and 0 the plural; int.MinValue makes
        /// Math.Abs throw.
        /// </summary>
        public static string StrSingularPlural(int quantidade, string singular, string plural) => Math.Abs(quantidade) == 1 ? singular : plural;

        /// <summary>Tira os zeros à direita das casas decimais (1,500 → 1,5).</summary>
        public static decimal Normalize(decimal valor) => valor / 1.000000000000000000000000000000000m;

        /// <summary>
        /// Month 1 gives "Janeiro" after title-casing; 13 gives empty text, and values below 1 or
        /// above 13 throw.
        /// </summary>
        public static string RecuperarNomeMes(int mes) => CultureInfo.GetCultureInfo("pt-BR").TextInfo.ToTitleCase(CultureInfo.GetCultureInfo("pt-BR").DateTimeFormat.GetMonthName(mes));

        /// <summary>Sigla do dia da semana (0 = domingo, como DayOfWeek).</summary>
        public static string RecuperarSiglaDiaSemana(int diaSemana) => new[] { "Dom", "Seg", "Ter", "Qua", "Qui", "Sex", "Sáb" }[diaSemana % 7];
        #endregion
    }

    /// <summary>Extensões de texto que só o programa chama (ver AuxiliarExtensoes).</summary>
    public static class AuxiliarExtensoesDesktop
    {
        /// <summary>
        /// These members only forward to Auxiliar with the same arguments.
        /// </summary>
        public static bool IsEmail(this string email) => Auxiliar.IsEmail(email);
        public static void StartProcess(this string caminho) => Auxiliar.StartProcess(caminho);

        public static bool ExibirMensagem(this string mensagem, string titulo = "", MessageBoxTipo retorno = MessageBoxTipo.Confirmar,
            MessageBoxImagem imagem = MessageBoxImagem.Informacao, int tempo = 0, bool isFecharMouseUp = true,
            MessageBoxTamanho tamanho = MessageBoxTamanho.Pequeno, bool isBloquearTela = true, bool isUtilizarLog = false) =>
            Auxiliar.ExibirMensagem(mensagem, titulo, retorno, imagem, tempo, isFecharMouseUp, tamanho, isBloquearTela, isUtilizarLog);

        public static void IniciarLoading(this string mensagem, bool activeCloseButton = false, bool isExibirHistorico = false) =>
            Auxiliar.IniciarLoading(mensagem, activeCloseButton, isExibirHistorico);

        /// <summary>CPF com 11 dígitos e os dois dígitos verificadores certos.</summary>
        public static bool IsCpf(this string cpf)
        {
            // Keeps digits only. A wrong count, or one digit repeated eleven times, fails early,
            // since e.g. all ones would pass the check-digit arithmetic.
            string numeros = new string((cpf ?? string.Empty).Where(char.IsDigit).ToArray());
            if (numeros.Length != 11 || numeros.Distinct().Count() == 1)
                return false;
            // Digit 9 uses weights 10 down to 2 over the first nine digits, and digit 10 uses 11
            // down to 2 over ten. A sum of 295 gives 2950 % 11 = 2, and % 10 keeps it 2; a
            // remainder of 10 becomes 0.
            for (int digito = 9; digito <= 10; digito++)
            {
                int soma = 0;
                for (int i = 0; i < digito; i++)
                    soma += (numeros[i] - '0') * (digito + 1 - i);
                int resto = soma * 10 % 11 % 10;
                if (numeros[digito] - '0' != resto)
                    return false;
            }
            return true;
        }

        /// <summary>Endereço IPv4 (quatro números de 0 a 255 separados por pontos).</summary>
        public static bool IsIP(this string ip)
        {
            string[] partes = (ip ?? string.Empty).Trim().Split('.');
            return partes.Length == 4 && partes.All(p => p.Length > 0 && p.All(char.IsDigit) && int.TryParse(p, out int n) && n <= 255);
        }

        /// <summary>O nome de [Display(Name)] do valor, ou o nome do valor.</summary>
        public static string ObterDisplayEnum(this Enum valor) =>
            valor.GetType().GetField(valor.ToString())?.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), false)
                .OfType<System.ComponentModel.DataAnnotations.DisplayAttribute>().FirstOrDefault()?.Name ?? valor.ToString();
    }
}
