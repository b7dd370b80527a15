/*
 * Static text helpers that strip symbols, mask CPF/CNPJ and phone numbers, and print decimals,
 * currency and date-times in fixed cultures, whatever the machine's settings.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Advanced.Domain.Entities.Utils
{
    public static class Formatacao
    {
        public static string RemoverCaracteresEspeciais(string texto)
        {
            // Keeps only ASCII letters and digits, so accents and spaces go too: "São Paulo"
            // becomes "SoPaulo".
            return string.IsNullOrEmpty(texto) ? string.Empty : Regex.Replace(texto, "[^0-9a-zA-Z]", string.Empty);
        }

        public static string FormatarCpfCnpj(string cpfCnpj)
        {
            // Masks by digit count only: 11 digits give the CPF form, 14 the CNPJ form, and any
            // other count returns the input as given. The zero placeholders restore leading zeros
            // lost in the ToUInt64 round trip, e.g. 01234567890 → 012.345.678-90.
            string numeros = Regex.Replace(cpfCnpj ?? string.Empty, "[^0-9]", string.Empty);
            return numeros.Length switch
            {
                11 => Convert.ToUInt64(numeros).ToString(@"000\.000\.000\-00"),
                14 => Convert.ToUInt64(numeros).ToString(@"00\.000\.000\/0000\-00"),
                _ => cpfCnpj ?? string.Empty
            };
        }

        public static string FormatarCelular(string celular)
        {
            // Same scheme: 11987654321 → (11) 98765-4321, and 10 digits get the four-digit middle
            // group.
            string numeros = Regex.Replace(celular ?? string.Empty, "[^0-9]", string.Empty);
            return numeros.Length switch
            {
                11 => Convert.ToUInt64(numeros).ToString(@"\(00\) 00000\-0000"),
                10 => Convert.ToUInt64(numeros).ToString(@"\(00\) 0000\-0000"),
                _ => celular ?? string.Empty
            };
        }

        /// <summary>Valor com ponto decimal e a quantidade de casas pedida (padrão da NF-e e do SQL).</summary>
        public static string FormatarValorNF(decimal valor, int casas)
        {
            // Rounds halves away from zero before formatting, always with a point: 2.345 with 2
            // places gives "2.35".
            return Math.Round(valor, casas, MidpointRounding.AwayFromZero).ToString("F" + casas, CultureInfo.InvariantCulture);
        }

        public static string FormatarMoeda(decimal valor)
        {
            // Comma decimal and dot grouping, e.g. 1234.5 → R$ 1.234,50; the space after the
            // symbol comes from the culture data.
            return valor.ToString("C2", CultureInfo.GetCultureInfo("pt-BR"));
        }

        public static string FormatarDateTimeStr(DateTime dataHora)
        {
            return dataHora.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
