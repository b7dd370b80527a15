/*
 * Shows the WPF message and loading windows through Application.Current.Dispatcher.Invoke, so a
 * caller on a worker thread blocks until the UI work is done. One loading window is held in
 * JanelaLoading. Starting a new one closes the old one first, and a Closed handler clears the
 * field so later updates and closes do nothing.
 */
using Advanced.Domain.Entities;
using Advanced.Functions.View;
using System.Windows;

namespace Advanced.Functions
{
    /// <summary>Só no build net10.0-windows: as janelas de mensagem e de carregamento chamadas por Auxiliar.Mensagens.</summary>
    public static partial class Auxiliar
    {
        private static LoadingWindow JanelaLoading { get; set; }

        private static bool ExibirMensagemJanela(string mensagem, string titulo, MessageBoxTipo retorno, MessageBoxImagem imagem,
            int tempo, bool isFecharMouseUp, MessageBoxTamanho tamanho, bool isBloquearTela)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                bool isPergunta = retorno is MessageBoxTipo.Informar or MessageBoxTipo.YesNo;
                // Informar and YesNo are treated as questions: the window is built with type
                // Informar whatever was asked and opened modal, and its result becomes the answer.
                // A window closed without true counts as false.
                var janela = new MessageBoxWindow(mensagem, isPergunta ? MessageBoxTipo.Informar : retorno, imagem, tempo, tamanho, isFecharMouseUp)
                {
                    IsDialog = isPergunta,
                    WindowAnterior = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                };
                if (!string.IsNullOrEmpty(titulo))
                    janela.Title = titulo;

                if (isPergunta)
                    return janela.ShowDialog() == true;

                // For a plain message the result is always true; isBloquearTela only chooses
                // between a modal ShowDialog, which waits for the window to close, and Show, which
                // returns at once.
                if (isBloquearTela)
                    janela.ShowDialog();
                else
                    janela.Show();
                return true;
            });
        }

        private static void IniciarLoadingJanela(string mensagem, bool activeCloseButton, bool isExibirHistorico)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                JanelaLoading?.Close();
                JanelaLoading = new LoadingWindow(mensagem, activeCloseButton, isExibirHistorico);
                // Clearing the field on Closed covers every way the window can close, including
                // its own close button.
                JanelaLoading.Closed += (s, e) => JanelaLoading = null;
                JanelaLoading.Show();
            });
        }

        /// <summary>Atualiza a janela de carregamento aberta; sem janela aberta, não faz nada.</summary>
        private static void AtualizarLoadingJanela(string mensagem, TipoLoading tipo, bool isAtualizarMensagem)
        {
            Application.Current.Dispatcher.Invoke(() => JanelaLoading?.Atualizar(mensagem, tipo, isAtualizarMensagem));
        }

        private static void FinalizarLoadingJanela()
        {
            Application.Current.Dispatcher.Invoke(() => JanelaLoading?.Close());
        }
    }
}
