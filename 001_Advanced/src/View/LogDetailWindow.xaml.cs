/*
 * Shows the fields of one `CustomLog` entry in a read-only window. The constructor stores the
 * entry and appends its Id to the window title, and `Window_Loaded` fills the labels and the trace
 * box.
 */
using Advanced.Domain.Entities;
using System.Windows;

namespace Advanced.View;

public partial class LogDetailWindow : Window
{
    private CustomLog Log { get; set; }

    public LogDetailWindow(CustomLog log)
    {
        this.InitializeComponent();
        this.Log = log;
        this.Title += log.Id.ToString();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        this.CarregarInformacoes();
    }

    private void CarregarInformacoes()
    {
        this.lblId.Content = this.Log.Id;
        // Day-first format with a 24-hour clock, for example 05-03-2024 14:07:09.
        this.lblDataHora.Content = this.Log.HappenedAt.ToString("dd-MM-yyyy HH:mm:ss");
        this.lblClasse.Content = this.Log.FileName;
        this.lblLinha.Content = this.Log.Line;
        this.lblMensage.Text = this.Log.Message;

        if (this.Log.Trace is not null && this.Log.Trace.Length > 0)
        {
            // Joins the stack trace lines with newlines; a null or empty trace leaves the box
            // unchanged.
            this.txtTrace.Text = string.Join("\n", this.Log.Trace);
        }
    }
}
