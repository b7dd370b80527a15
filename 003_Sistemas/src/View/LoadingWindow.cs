/*
 * Builds the loading window in code: a wrapping message, an indeterminate progress bar, an
 * optional history list and an optional close button, stacked in one panel. Atualizar replaces the
 * message, appends coloured history lines, or both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Advanced.Functions.View
{
    /// <summary>Janela de carregamento (Auxiliar.IniciarLoading/AtualizarLoading/FinalizarLoading): mensagem atual e, se pedido, o histórico.</summary>
    public class LoadingWindow : Window
    {
        private readonly TextBlock lblMensagem = new() { TextWrapping = TextWrapping.Wrap, FontSize = 14 };
        private readonly ListBox lstHistorico = new() { Height = 180, Margin = new Thickness(0, 10, 0, 0) };

        public LoadingWindow(string mensagem, bool activeCloseButton, bool isExibirHistorico)
        {
            Title = "Carregando";
            Width = 440;
            SizeToContent = SizeToContent.Height;
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;

            lblMensagem.Text = mensagem;
            // Collapsed takes no space. Atualizar still adds entries to the list when it is
            // hidden.
            lstHistorico.Visibility = isExibirHistorico ? Visibility.Visible : Visibility.Collapsed;

            var painel = new StackPanel { Margin = new Thickness(16) };
            painel.Children.Add(lblMensagem);
            painel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 8, Margin = new Thickness(0, 10, 0, 0) });
            painel.Children.Add(lstHistorico);
            if (activeCloseButton)
            {
                var btnFechar = new Button { Content = "Fechar", Width = 100, Margin = new Thickness(0, 10, 0, 0) };
                btnFechar.Click += (s, e) => Close();
                painel.Children.Add(btnFechar);
            }
            Content = painel;
        }

        public void Atualizar(string mensagem, TipoLoading tipo, bool isAtualizarMensagem)
        {
            if (isAtualizarMensagem)
                lblMensagem.Text = mensagem;

            // A Normal update that also replaces the message adds no history line. Any other type,
            // or any call with isAtualizarMensagem false, appends one: ("Gravando", Erro, true)
            // sets the message and adds a Firebrick line.
            if (tipo == TipoLoading.Normal && isAtualizarMensagem)
                return;

            var item = new ListBoxItem
            {
                Content = mensagem,
                Foreground = tipo switch { TipoLoading.Erro => Brushes.Firebrick, TipoLoading.Sucesso => Brushes.ForestGreen, _ => Brushes.Black }
            };
            lstHistorico.Items.Add(item);
            // Keeps the newest line visible once the list grows past its 180-pixel height.
            lstHistorico.ScrollIntoView(item);
        }
    }
}
