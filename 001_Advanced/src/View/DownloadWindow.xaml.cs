/*
 * Downloads the file at Arquivo to the path in Destino as soon as the window loads, using
 * WebClient's asynchronous download. The progress bar and labels are updated as bytes arrive. When
 * the download ends, DialogResult is set to report success or failure to the caller.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using Advanced.Functions;

namespace Advanced.View
{
    public partial class DownloadWindow
    {
        public string Arquivo { get; set; } = string.Empty;

        public string Destino { get; set; } = string.Empty;

        #region Construtor
        public DownloadWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region Métodos

        #region Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFileCompleted += Completed;
                    wc.DownloadProgressChanged += ProgressChanged;

                    // Arquivo must be an absolute URI. Otherwise the Uri constructor throws, and
                    // the catch reports the error.
                    Uri uri = new Uri(Arquivo);
                    wc.DownloadFileAsync(uri, Destino);
                }
            }
            catch (Exception x)
            {
                Auxiliar.RecuperarErro(x, true);
            }
        }
        #endregion

        private void ProgressChanged(object? sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            lblPorcentagem.Content = $"{e.ProgressPercentage.ToString()}%";
            // Converts byte counts to megabytes with two decimals: 5,242,880 bytes shows as "5.00
            // MBs".
            lblStatus.Content = $"{e.BytesReceived / 1024d / 1024d:0.00} MBs / {e.TotalBytesToReceive / 1024d / 1024d:0.00} MBs";
        }

        private void Completed(object? sender, AsyncCompletedEventArgs e)
        {
            // False is returned on cancel or error and true otherwise. Setting DialogResult closes
            // a window opened with ShowDialog.
            if (e.Cancelled || e.Error != null)
            {
                DialogResult = false;
                return;
            }

            DialogResult = true;
        }
        #endregion
    }
}
