/*
 * Grants an emergency license for a number of days, either online or offline. The online button
 * calls `AuthenticationService.VerificarLicenca` and then judges success by the shared
 * `Parametros.QuantidadeDiasLicenca`. The offline path shows a random request number, and the user
 * must type an 8-digit authentication number. That number has to match one derived from the
 * request number, the day count and the length of the licensee name. On success, the expiry date
 * and day count are written into `Parametros` and the dialog closes with `DialogResult` true.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository.Services;
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View;

public partial class LicencaEmergenciaWindow : Window
{
    private readonly AuthenticationService _authencationService;

    public LicencaEmergenciaWindow(AuthenticationService authenticationService)
	{
        this._authencationService = authenticationService;
        this.InitializeComponent();
        this.txtNumeroAutenticacao.Focus();
        // `GetInt32`'s upper bound is exclusive, so the request number is always 8 digits, from
        // 10000000 to 99999998.
        this.txtNumeroSolicitacao.Text = RandomNumberGenerator.GetInt32(10000000, 99999999).ToString();
        // Starts at 30, the largest count `VerificarAutenticacao` accepts.
        this.txtQuantidadeDias.Text = "30";
    }

    private void btnAutenticarOffline_Click(object sender, RoutedEventArgs e)
    {
        this.VerificarAutenticacao();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            this.Close();
        }
    }

    private void txtQuantidadeDias_LostFocus(object sender, RoutedEventArgs e)
    {
        // Rewrites the field with the text of `Auxiliar.IsInt`'s result, so the box always shows a
        // normalized integer.
        this.txtQuantidadeDias.Text = Auxiliar.IsInt(this.txtQuantidadeDias.Text).ToString();
    }

    private async void btnAutenticarOnline_Click(object sender, RoutedEventArgs e)
    {
        // The outcome is not returned; it is read afterward from
        // `Parametros.QuantidadeDiasLicenca`, which this call is expected to update.
        await this._authencationService.VerificarLicenca(false);

        if (Parametros.QuantidadeDiasLicenca <= 0)
        {
            Auxiliar.ExibirMensagem("Não foi possível autenticar a licença através do modo online. Por favor, tente pelo modo offline.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
        }
        else
        {
            Auxiliar.ExibirMensagem($"A licença foi autenticada com sucesso. Dias licenciados: {Parametros.QuantidadeDiasLicenca}", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
            this.DialogResult = true;
        }
    }

    private void VerificarAutenticacao()
    {
        try
        {
            int qtdDiasLicenca = Auxiliar.IsInt(this.txtQuantidadeDias.Text);

            // Only 1 to 30 days are accepted.
            if (qtdDiasLicenca <= 0 || qtdDiasLicenca > 30)
            {
                this.txtQuantidadeDias.Focus();
                Auxiliar.ExibirMensagem("A quantidade de dias deve ser entre 1 e 30.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            int numeroSolicitacao = Auxiliar.IsInt(this.txtNumeroSolicitacao.Text);
            int numeroAutenticacao = Auxiliar.IsInt(this.txtNumeroAutenticacao.Text);

            // A value with leading zeros parses to fewer than 8 digits and is rejected here.
            if (numeroAutenticacao == 0 || numeroAutenticacao.ToString().Length != 8)
            {
                this.txtNumeroAutenticacao.Focus();
                Auxiliar.ExibirMensagem("O número de autenticação está em formato inválido.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            // Joins the three numbers as digit text, for example request 12345678, 30 days and a
            // 5-character name give "12345678305". That text is parsed as a decimal, divided by 60
            // and multiplied by 62.
            decimal validarNumero = Auxiliar.IsDecimal(string.Format("{0}{1}{2}", numeroSolicitacao, qtdDiasLicenca, Parametros.Configuracao.NomeLicenciado.Length)) / 60 * 62;
            // Element 0 is the text before the first comma, or the whole text when there is none.
            string[] arrayNumeroValidacao = validarNumero.ToString().Split(',');
            string validarRetorno = string.Empty;
            int qtdRepeticoes = 0;

            // For a single digit d, "the last digit of d" is d itself, so each step appends the
            // last digit of d squared. For example, 7 gives 49, which appends "9". `qtdRepeticoes`
            // ends equal to the digit count.
            for (int i = 0; i < arrayNumeroValidacao[0].Length; i++)
            {
                var iChar = Auxiliar.IsInt(arrayNumeroValidacao[0].Substring(i, 1).ToString());
                validarRetorno += (iChar * Auxiliar.IsInt(iChar.ToString().Substring(iChar.ToString().Length - 1, 1)))
                    .ToString()
                    .Substring(
                        (iChar * Auxiliar.IsInt(iChar.ToString().Substring(iChar.ToString().Length - 1, 1))).ToString().Length - 1, 1);
                qtdRepeticoes++;
            }

            // Adds the square of the digit count, for example 9 digits add 81.
            long resultado = Auxiliar.IsLong(validarRetorno) + (qtdRepeticoes * qtdRepeticoes);

            // Only the last 8 characters are compared. A result shorter than 8 characters makes
            // the range throw, and that error is reported by the catch block below.
            if (resultado.ToString()[^8..].ToString() != numeroAutenticacao.ToString())
            {
                this.txtNumeroAutenticacao.Focus();
                Auxiliar.ExibirMensagem("O número de autenticação é inválido.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            // Stored as a culture-dependent short date string, counted from the current local
            // time.
            Parametros.Configuracao.DataExpiracaoLicenca = DateTime.Now.AddDays(qtdDiasLicenca).ToShortDateString();
            Parametros.QuantidadeDiasLicenca = qtdDiasLicenca;

            this.DialogResult = true;
        }
        catch (Exception exception)
        {
            Auxiliar.RecuperarErro(exception, exibirMensagem: true);
        }
    }
}
