/*
 * Shows a timed or modal message box whose icon, colours, buttons and size are chosen from the
 * constructor options when the window loads. While it is open, other application windows are
 * dimmed to half opacity. Window_Closing restores opacity either for every window or only for
 * WindowAnterior, depending on whether a window titled "Frente de Caixa" exists. Closing requests
 * from the timer, mouse, keys, image button and deactivation all go through RealizarFechamento,
 * which ignores them when IsDialog is set.
 */
using Advanced.Domain.Entities;
using MahApps.Metro.IconPacks;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Advanced.Functions.View
{
    public partial class MessageBoxWindow : Window
    {
        /// <summary>
        /// Seconds before the box closes itself; 0 or less starts no timer.
        /// </summary>
        private int Tempo { get; set; } = 1;
        private DispatcherTimer Timer { get; set; } = new DispatcherTimer();
        private string Mensagem { get; set; } = string.Empty;
        /// <summary>
        /// Set once Window_Closing runs, so later closing requests such as deactivation do not call
        /// Close again.
        /// </summary>
        private bool IsClosingWindow { get; set; }
        private MessageBoxTipo MessageBoxTipo { get; set; } = MessageBoxTipo.Confirmar;
        private MessageBoxImagem MessageBoxImagem { get; set; }
        private MessageBoxTamanho MessageBoxTamanho { get; set; }
        /// <summary>
        /// When false, a mouse-up anywhere on the window no longer closes it.
        /// </summary>
        private bool IsFecharMouseUp { get; set; } = true;
        /// <summary>
        /// When true, automatic closing is suppressed and only the buttons or key shortcuts end the
        /// window.
        /// </summary>
        public bool IsDialog { get; set; }
        /// <summary>
        /// Window restored to full opacity on close while a "Frente de Caixa" window is open.
        /// </summary>
        public Window? WindowAnterior { get; set; }

        #region Inicialização
        public MessageBoxWindow(string mensagem
          , MessageBoxTipo messageBoxTipo = MessageBoxTipo.Confirmar
          , MessageBoxImagem messageBoxImagem = MessageBoxImagem.Erro
          , int tempo = 0
          , MessageBoxTamanho messageBoxTamanho = MessageBoxTamanho.Pequeno
          , bool isFecharMouseUp = true)
        {
            this.Mensagem = mensagem;
            this.MessageBoxTipo = messageBoxTipo;
            this.MessageBoxImagem = messageBoxImagem;
            this.MessageBoxTamanho = messageBoxTamanho;
            this.Tempo = tempo;
            IsFecharMouseUp = isFecharMouseUp;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Dims every other open window to half opacity; other MessageBoxWindow instances keep
            // theirs.
            foreach (var window in Application.Current.Windows)
            {
                if (window is Window && !(window is MessageBoxWindow))
                {
                    (window as Window)!.Opacity = 0.5;
                }
            }

            lblTitulo.Content = this.Title;
            lblMensagem.Text = this.Mensagem;
            // The Exclamacao case below replaces lblMensagem's text with a prompt, so the caller's
            // full text then remains only here.
            txtMensagem.Text = this.Title + "\n" + this.Mensagem;

            if (this.Tempo > 0)
            {
                Timer.Tick += new EventHandler(timer_Tick);
                // The interval is in whole seconds, so Tempo = 5 closes the box after 5 seconds
                // through timer_Tick.
                Timer.Interval = new TimeSpan(0, 0, this.Tempo);
                Timer.Start();
            }

            switch (MessageBoxTipo)
            {
                // Informar swaps the single Fechar button for the Sim and Não pair; every other
                // type keeps the XAML layout.
                case MessageBoxTipo.Informar:
                    btnFechar.Visibility = Visibility.Hidden;
                    btnSim.Visibility = btnNao.Visibility = Visibility.Visible;
                    break;
            }

            PackIconModern icone = new PackIconModern();

            switch (MessageBoxImagem)
            {
                case MessageBoxImagem.Erro:
                    icone = new PackIconModern { Width = 64, Height = 64, Kind = PackIconModernKind.Exclude };
                    icone.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF"));
                    break;
                // Exclamacao overrides the caller's title and message with a fixed error prompt
                // and reveals the Detalhes button.
                case MessageBoxImagem.Exclamacao:
                    icone = new PackIconModern { Width = 64, Height = 64, Kind = PackIconModernKind.ExclamationMarkTriangle };
                    icone.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF"));
                    btnImagem.Background = btnImagem.BorderBrush = (SolidColorBrush)FindResource("CorVermelha");
                    Canvas.SetLeft(btnFechar, 275);
                    btnDetalhes.Visibility = Visibility.Visible;
                    this.Title = "Ops! Ocorreu um erro. :( ";
                    lblTitulo.Content = this.Title;
                    lblMensagem.Text = " Clique em 'Detalhes' para visualizar mais informações.";
                    break;
                case MessageBoxImagem.Atencao:
                    icone = new PackIconModern { Width = 64, Height = 64, Kind = PackIconModernKind.ExclamationAlt };
                    icone.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF"));
                    btnImagem.Background = btnImagem.BorderBrush = (SolidColorBrush)FindResource("CorAmarela");
                    break;
                case MessageBoxImagem.Informacao:
                    icone = new PackIconModern { Width = 64, Height = 64, Kind = PackIconModernKind.Information };
                    icone.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF"));
                    break;
                case MessageBoxImagem.Interrogacao:
                    icone = new PackIconModern { Width = 64, Height = 64, Kind = PackIconModernKind.QuestionAlt };
                    icone.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF"));
                    btnImagem.Background = btnImagem.BorderBrush = (SolidColorBrush)FindResource("CorLaranja");
                    break;
            }

            btnImagem.Content = icone;

            // The large layout applies only to non-Exclamacao boxes, so an Exclamacao box keeps
            // its XAML size even when Grande is requested.
            if (!MessageBoxImagem.Equals(MessageBoxImagem.Exclamacao))
            {
                if (MessageBoxTamanho.Equals(MessageBoxTamanho.Grande))
                {
                    this.Height = 380;
                    this.Width = 640;

                    Canvas.SetLeft(btnImagem, 270);

                    lblTitulo.Width = 618;
                    svMensagem.Width = 621;
                    svMensagem.Height = 170;

                    Canvas.SetLeft(btnFechar, 270);
                    Canvas.SetTop(btnFechar, 284);

                    Canvas.SetLeft(btnSim, 214);
                    Canvas.SetTop(btnSim, 284);

                    Canvas.SetLeft(btnNao, 319);
                    Canvas.SetTop(btnNao, 284);

                    Canvas.SetLeft(btnDetalhes, 45);
                    Canvas.SetTop(btnDetalhes, 284);

                    txtMensagem.Visibility = Visibility.Hidden;

                    // Recentres on the primary screen after resizing; a 1920-pixel-wide screen
                    // gives Left = 960 - 320 = 640.
                    this.Left = (SystemParameters.PrimaryScreenWidth / 2) - (this.Width / 2);
                    this.Top = (SystemParameters.PrimaryScreenHeight / 2) - (this.Height / 2);
                }
            }
        }
        #endregion

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // In dialog mode, Escape, N or Right close without setting DialogResult, while Y, S,
            // Enter or Left set it to true, which also closes a window shown with ShowDialog;
            // other keys are ignored.
            if (IsDialog)
            {
                if (e.Key.Equals(Key.Escape) || e.Key.Equals(Key.N) || e.Key.Equals(Key.Right))
                {
                    this.Close();
                }
                else if (e.Key.Equals(Key.Y) || e.Key.Equals(Key.S) || e.Key.Equals(Key.Enter) || e.Key.Equals(Key.Left))
                {
                    this.DialogResult = true;
                }
            }
            else
            {
                // Outside dialog mode, any key closes the box.
                RealizarFechamento();
            }
        }
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsFecharMouseUp)
            {
                RealizarFechamento();
            }
        }
        private void timer_Tick(object? sender, EventArgs e)
        {
            // In dialog mode RealizarFechamento returns at once, so the timer never closes a
            // dialog.
            RealizarFechamento();
        }
        private void btnImagem_Click(object sender, RoutedEventArgs e)
        {
            RealizarFechamento();
        }
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            // Dialog mode calls Close directly because RealizarFechamento ignores dialogs.
            if (!IsDialog)
            {
                RealizarFechamento();
            }
            else
            {
                this.Close();
            }
        }
        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                IsClosingWindow = true;

                // Turns the count of windows titled "Frente de Caixa" into 1 when at least one
                // exists and 0 otherwise.
                var windows = Convert.ToBoolean(Application.Current.Windows.Cast<Window>().Where(w => w.Title.Equals("Frente de Caixa")).ToList().Count()) ? 1 : 0;

                if (windows > 0)
                {
                    // With a "Frente de Caixa" window open, only WindowAnterior is restored,
                    // unless it is the FrenteCaixaWindow type, in which case all windows are; a
                    // null WindowAnterior leaves the others dimmed.
                    if (WindowAnterior != null)
                    {
                        WindowAnterior.Opacity = 1;
                        if (WindowAnterior.GetType().ToString() == "Advanced.View.Vendas.FrenteCaixaWindow")
                        {
                            AlterarOpacidadeWindows();
                        }
                    }
                }
                else
                {
                    AlterarOpacidadeWindows();
                }
            }
            catch (Exception ex)
            {
                // Errors go to Auxiliar.RecuperarErro, and the close is not cancelled.
                Auxiliar.RecuperarErro(ex, false);
            }
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            RealizarFechamento();
        }
        private void btnSim_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void btnNao_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void btnDetalhes_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between 300 and 416 pixels; any other height, such as 380 from the large
            // layout, becomes 300 on the first click.
            if (this.Height == 300)
            {
                this.Height = 416;
            }
            else
            {
                this.Height = 300;
            }
        }

        private void RealizarFechamento()
        {
            if (IsDialog)
            {
                return;
            }
            // Stops the timer so it cannot fire again against a window that is already closing.
            if (Timer.IsEnabled)
            {
                Timer.Stop();
            }
            // Skips Close once Window_Closing has set IsClosingWindow, since deactivation during
            // closing would otherwise call Close a second time.
            if (!IsClosingWindow)
            {
                this.Close();
            }
        }
        private void AlterarOpacidadeWindows()
        {
            foreach (var window in Application.Current.Windows)
            {
                // Restores every open window, this one included, to full opacity.
                if (window is Window)
                {
                    (window as Window)!.Opacity = 1;
                }
            }
        }
    }
}
