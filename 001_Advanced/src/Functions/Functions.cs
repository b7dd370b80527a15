using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.View;
using System.Net.Mail;
using System.Windows;
using System.Windows.Media;

namespace Advanced.Functions
{
    /// <summary>
    /// As funções de janela que o programa chama como Functions.Functions.*. Ficam no programa (e não em Advanced.Functions)
    /// porque abrem janelas dele: InputBoxWindow, OpcoesWindow, PermissaoWindow. Partial: outras partes juntam seus membros.
    /// </summary>
    public static partial class Functions
    {
        /// <summary>A janela aberta do tipo T, ou null.</summary>
        public static T ObterWindow<T>() where T : Window => Application.Current.Windows.OfType<T>().FirstOrDefault();

        /// <summary>
        /// The window that has focus, or null when none has it (for example, while the program is
        /// in the background).
        /// </summary>
        private static Window JanelaAtiva => Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);

        /// <summary>Pede um valor ao usuário; Confirmado é falso quando a janela é fechada sem confirmar.</summary>
        public static (bool Confirmado, string Valor) ExibirInput(string mensagem, string titulo = "", bool isOcultaValor = false, string valor = "", int tamanhoMaximo = 0)
        {
            var janela = new InputBoxWindow
            {
                Mensagem = mensagem,
                Titulo = titulo,
                IsOcultaValor = isOcultaValor,
                Valor = valor ?? string.Empty,
                TamanhoMaximo = tamanhoMaximo,
                WindowAnterior = JanelaAtiva
            };
            // ShowDialog returns bool?, so both false and null count as not confirmed. The value
            // is then returned empty.
            bool confirmado = janela.ShowDialog() == true;
            return (confirmado, confirmado ? janela.Valor : string.Empty);
        }

        /// <summary>Mostra as opções (chave, texto); devolve se uma foi escolhida e a sua chave.</summary>
        public static Tuple<bool, int> ExibirOpcoes(string titulo, Dictionary<int, string> opcoes)
        {
            var janela = new OpcoesWindow { Title = titulo, Opcoes = opcoes };
            bool escolhida = janela.ShowDialog() == true;
            // 0 also comes back when nothing was chosen, so use Item1 to tell a real key 0 from no
            // choice.
            return Tuple.Create(escolhida, escolhida ? janela.OpcaoSelecionada : 0);
        }

        /// <summary>Pede o login de um dos usuários com a permissão; devolve o código do que entrou, ou 0.</summary>
        public static int ExibirPermissaoLogin(string mensagem, List<Usuario> usuarios)
        {
            // A null list becomes an empty one. The result is whatever CodigoUsuario the window
            // holds once it closes.
            var janela = new PermissaoWindow(mensagem, usuarios ?? new List<Usuario>());
            janela.ShowDialog();
            return janela.CodigoUsuario;
        }

        /// <summary>Envia um e-mail (com anexos, se houver) pelo servidor de Parametros.URL_SMTP, em nome de Parametros.EMAIL_CONTATO.</summary>
        public static void EnviarEmail(string para, string assunto, string mensagem, params string[] anexos)
        {
            // URL_SMTP must be an absolute URI, or the constructor throws. Only its host and port
            // are used.
            var servidor = new Uri(Parametros.URL_SMTP);
            using var email = new MailMessage(Parametros.EMAIL_CONTATO, para, assunto, mensagem) { IsBodyHtml = true };
            foreach (string anexo in anexos)
                email.Attachments.Add(new Attachment(anexo));
            // Uri.Port is -1 for an unknown scheme with no explicit port, so port 25 is used in
            // that case.
            using var smtp = new SmtpClient(servidor.Host, servidor.Port > 0 ? servidor.Port : 25);
            // Synchronous. The caller waits for the send, and any SMTP failure reaches the caller
            // as an exception.
            smtp.Send(email);
        }

        /// <summary>
        /// Accepts any string ColorConverter understands, for example "#FF0000" or "#80FF0000".
        /// Anything else throws.
        /// </summary>
        public static Brush DefinirHexColor(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}
