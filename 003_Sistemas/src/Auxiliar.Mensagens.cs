using Advanced.Domain.Entities;
using System.Diagnostics;

namespace Advanced.Functions
{
    public enum TipoLoading { Normal, Msg, Inicio, Final, Erro, Sucesso, Atualizacao }

    /// <summary>
    /// Mensagens e carregamento. No build net10.0-windows, com uma aplicação WPF aberta, abrem as janelas (View/);
    /// fora dela (API, testes), a mensagem e o progresso vão para o log: a mensagem ao console e ao Trace, o progresso ao Trace.
    /// </summary>
    public static partial class Auxiliar
    {
        /// <summary>Mostra a mensagem. Em pergunta (Informar/YesNo) devolve a resposta; sem janela, devolve true.</summary>
        public static bool ExibirMensagem(string mensagem, string titulo = "", MessageBoxTipo retorno = MessageBoxTipo.Confirmar,
            MessageBoxImagem imagem = MessageBoxImagem.Informacao, int tempo = 0, bool isFecharMouseUp = true,
            MessageBoxTamanho tamanho = MessageBoxTamanho.Pequeno, bool isBloquearTela = true, bool isUtilizarLog = false)
        {
#if WINDOWS
            if (System.Windows.Application.Current is not null)
            {
                if (isUtilizarLog)
                    Trace.WriteLine($"[Mensagem] {titulo}: {mensagem}");
                return ExibirMensagemJanela(mensagem, titulo, retorno, imagem, tempo, isFecharMouseUp, tamanho, isBloquearTela);
            }
#endif
            string linha = $"[Mensagem] {(string.IsNullOrEmpty(titulo) ? string.Empty : titulo + ": ")}{mensagem}";
            Console.WriteLine(linha);
            Trace.WriteLine(linha);
            return true;
        }

        public static void IniciarLoading(string mensagem, bool activeCloseButton = false, bool isExibirHistorico = false)
        {
#if WINDOWS
            if (System.Windows.Application.Current is not null)
            {
                IniciarLoadingJanela(mensagem, activeCloseButton, isExibirHistorico);
                return;
            }
#endif
            Trace.WriteLine($"[Loading] {mensagem}");
        }

        /// <summary>Atualiza o carregamento; com isAtualizarMensagem=false a linha vai só para o histórico.</summary>
        public static void AtualizarLoading(string mensagem, TipoLoading tipo = TipoLoading.Normal, bool isAtualizarMensagem = true)
        {
#if WINDOWS
            if (System.Windows.Application.Current is not null)
            {
                AtualizarLoadingJanela(mensagem, tipo, isAtualizarMensagem);
                return;
            }
#endif
            Trace.WriteLine($"[Loading] {tipo}: {mensagem}");
        }

        public static void FinalizarLoading()
        {
#if WINDOWS
            if (System.Windows.Application.Current is not null)
            {
                FinalizarLoadingJanela();
                return;
            }
#endif
            Trace.WriteLine("[Loading] fim");
        }
    }
}
