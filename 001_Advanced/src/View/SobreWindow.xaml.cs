/*
 * Fills the About window's text blocks at construction from Parametros constants and
 * configuration: system name, version, licensee with CPF/CNPJ, licence days and contact.
 */
using Advanced.Domain.Entities;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View
{
    /// <summary>Sobre o sistema: nome, versão, licenciado, dias de licença e contato.</summary>
    public partial class SobreWindow : Window
    {
        public SobreWindow()
        {
            InitializeComponent();
            lblSistema.Text = Parametros.NOME_SISTEMA;
            lblVersao.Text = $"Versão: {Parametros.Configuracao.VersaoSistema}";
            lblLicenciado.Text = $"Licenciado: {Parametros.Configuracao.NomeLicenciado} ({Parametros.Configuracao.CpfCnpjCliente})";
            lblLicenca.Text = $"Dias de licença: {Parametros.QuantidadeDiasLicenca}";
            lblContato.Text = $"Contato: {Parametros.EMAIL_CONTATO}";
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Escape closes the window like the Fechar button.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }
}
