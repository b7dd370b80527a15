/*
 * Shows a modal prompt that reads one value, as plain text or masked as a password, and hands it
 * back through `Valor`. The caller sets the properties before showing the window, and
 * `Window_Loaded` copies them into the controls. While the prompt is open, every other application
 * window is dimmed. Confirming trims the typed value into `Valor` and sets `DialogResult`, which
 * closes the dialog. `Window_Closing` puts the opacity back on whichever path closed it.
 */
using Advanced.Functions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View;

public partial class InputBoxWindow : Window
{
    public string Titulo { get; set; } = string.Empty;
    public string Mensagem { get; set; } = string.Empty;
    /// <summary>
    /// Serves as both the initial text shown in `txtValor` and the confirmed result, so the caller
    /// should read it only when `ShowDialog` returns true.
    /// </summary>
    public string Valor { get; set; } = string.Empty;
    /// <summary>
    /// When true, the value is read from and shown in `pswValor` instead of `txtValor`.
    /// </summary>
    public bool IsOcultaValor { get; set; }
    /// <summary>
    /// Zero or negative leaves `txtValor.MaxLength` untouched, and the limit is never applied to
    /// `pswValor`.
    /// </summary>
    public int TamanhoMaximo { get; set; }
    /// <summary>
    /// On closing, this window's opacity is restored instead of every window's, but only while a
    /// window titled "Frente de Caixa" is open.
    /// </summary>
    public Window WindowAnterior { get; set; }

    public InputBoxWindow()
    {
        this.InitializeComponent();
    }

    private void btnConfirmar_Click(object sender, RoutedEventArgs e)
    {
        this.Valor = string.Empty;

        if (this.IsOcultaValor)
        {
            this.Valor = this.pswValor.Password.Trim();
        }
        else
        {
            this.Valor = this.txtValor.Text.Trim();
        }

        // Setting `DialogResult` closes the dialog and makes `ShowDialog` return true;
        // `Window_Closing` still runs afterward.
        this.DialogResult = true;
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
        // Closing without `DialogResult` makes `ShowDialog` return false, and `Valor` keeps
        // whatever the caller put there.
        this.Close();
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key.Equals(Key.Escape))
        {
            this.Close();
        }

        if (e.Key.Equals(Key.Enter))
        {
            // Passes null arguments; the handler never reads them.
            this.btnConfirmar_Click(null, null);
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Dims every open application window except this prompt to half opacity.
        foreach (var item in Application.Current.Windows)
        {
            if (item is Window)
            {
                if (!(item is InputBoxWindow))
                {
                    (item as Window).Opacity = 0.5;
                }
            }
            else if (item is MahApps.Metro.Controls.MetroWindow)
            {
                (item as MahApps.Metro.Controls.MetroWindow).Opacity = 0.5;
            }
        }

        // The chained assignment sets the window title and the title label from the same `Titulo`.
        this.lblTitulo.Content = this.Title = this.Titulo;
        this.lblMensagem.Text = this.Mensagem;
        this.txtValor.Text = this.Valor;

        if (this.TamanhoMaximo is > 0)
        {
            this.txtValor.MaxLength = this.TamanhoMaximo;
        }

        if (this.IsOcultaValor)
        {
            this.txtValor.Visibility = Visibility.Hidden;
            this.pswValor.Visibility = Visibility.Visible;
        }
        else
        {
            this.txtValor.Visibility = Visibility.Visible;
            this.pswValor.Visibility = Visibility.Hidden;
        }

        // Selects the preset text so that typing replaces it rather than appending to it.
        this.txtValor.SelectAll();

        this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            // A nonzero count of windows titled "Frente de Caixa" converts to true. In that case
            // only `WindowAnterior` is restored, plus every window when `WindowAnterior`'s full
            // type name is the sales window's; otherwise every window is restored.
            if (Convert.ToBoolean(Application.Current.Windows.Cast<Window>().ToList().Where(w => w.Title.Equals("Frente de Caixa")).Count()))
            {
                if (this.WindowAnterior is not null)
                {
                    this.WindowAnterior.Opacity = 1;

                    if (this.WindowAnterior.GetType().ToString().Equals("Advanced.View.Vendas.FrenteCaixaWindow"))
                    {
                        this.AlterarOpacidadeWindows();
                    }
                }
            }
            else
            {
                this.AlterarOpacidadeWindows();
            }
        }
        catch (Exception exception)
        {
            // Any failure while restoring opacity is passed to `Auxiliar.RecuperarErro`, so
            // closing still goes ahead.
            Auxiliar.RecuperarErro(exception);
        }
    }

    /// <summary>
    /// Sets opacity back to fully opaque on every window in `Application.Current.Windows`,
    /// including this prompt.
    /// </summary>
    private void AlterarOpacidadeWindows()
    {
        foreach (var item in Application.Current.Windows)
        {
            if (item is Window)
            {
                (item as Window).Opacity = 1;
            }
            else if(item is MahApps.Metro.Controls.MetroWindow)
            {
                (item as MahApps.Metro.Controls.MetroWindow).Opacity = 1;
            }
        }
    }
}
