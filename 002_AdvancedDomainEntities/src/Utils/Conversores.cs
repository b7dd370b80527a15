/*
 * Extension methods that turn any object into an int, long, decimal, bool or nullable DateTime,
 * returning 0, false or null instead of throwing. ToInteger and ToDecimal first pass the text
 * through ToDecimalInvariantCulture. That method keeps only digits, dots and commas and leaves at
 * most one dot as the decimal point.
 */
using System.Globalization;
using System.Linq;

namespace Advanced.Domain.Entities.Utils
{
    public static class Conversores
    {
        public static int ToInteger(this object? txt)
        {
            if (txt == null) return 0;

            var strValor = txt.ToString();
            if (string.IsNullOrEmpty(strValor)) return 0;

            // The sign is captured here because normalization drops '-'. For example, "-1.234,56"
            // normalizes to "1234.56", is negated and truncates to -1234.
            var negativo = strValor.TrimStart().StartsWith("-");
            decimal.TryParse(ToDecimalInvariantCulture(strValor), NumberStyles.Number, CultureInfo.InvariantCulture, out var d);
            if (negativo) d = -d;
            // Values outside the int range give 0, and any fraction is cut toward zero.
            return d >= int.MinValue && d <= int.MaxValue ? (int)Math.Truncate(d) : 0;
        }

        public static long ToLong(this object? txt)
        {
            if (txt == null) return 0;

            // Parses under the current culture with no separator handling, and a failed parse
            // leaves 0.
            long.TryParse(txt.ToString(), out var r);
            return r;
        }

        public static DateTime? ToDate(this object? txt)
        {
            // Text is read with pt-BR rules, and a failed parse or DateTime.MinValue gives null.
            if (DateTime.TryParse(Convert.ToString(txt, new CultureInfo("pt-BR")), new CultureInfo("pt-BR"), DateTimeStyles.None, out var r) && r > DateTime.MinValue)
                return r;

            else
                return null;
        }

        public static decimal ToDecimal(this object? txt)
        {
            if (txt == null) return 0;

            // No sign is restored after normalization, so a leading '-' is lost.
            decimal.TryParse(ToDecimalInvariantCulture(txt.ToString()), System.Globalization.CultureInfo.InvariantCulture, out var r);
            return r;
        }

        public static bool ToBool(this object? txt)
        {
            if (txt == null) return false;

            var strValor = txt.ToString();

            bool.TryParse(strValor, out var r);

            // True for any text bool.TryParse reads as true, or for exactly "1".
            return r || strValor == "1";
        }

        private static string ToDecimalInvariantCulture(string input)
        {
            //34,3 , 34.3 , 3,4,3, 3.4.3 , 1.222,30, 1,222.33

            var strValor = new string(input.Where(c => char.IsDigit(c)
                    || c == '.'
                    || c == ',').ToArray());

            // With only dots, a single dot is the decimal point ("34.3" stays), and several are
            // removed ("3.4.3" becomes "343").
            if (strValor.Contains('.') && !strValor.Contains(','))
            {
                var arrValor = strValor.Split('.');

                if (arrValor.Length == 2)
                    strValor = strValor.Replace('.', ',');

                if (arrValor.Length > 2)
                    strValor = strValor.Replace(".", string.Empty);

                return strValor.Replace(',', '.');
            }
            else if (strValor.Contains(',') && !strValor.Contains('.'))
            {
                // With only commas, one becomes the decimal point ("34,3" becomes "34.3"), and
                // several are removed.
                var arrValor = strValor.Split(',');

                if (arrValor.Length > 2)
                    strValor = strValor.Replace(",", string.Empty);

                return strValor.Replace(',', '.');
            }

            else
            {
                // Text with no separator also reaches this branch and comes out unchanged.
                var arrValorPonto = strValor.Split('.');
                var arrValorVirgula = strValor.Split(',');

                var idxPonto = strValor.IndexOf('.');
                var idxVirgula = strValor.IndexOf(',');

                // A comma before a single dot is a grouping mark, so "1,222.33" becomes "1222.33".
                if (idxVirgula < idxPonto && arrValorVirgula.Length == 2 && arrValorPonto.Length == 2)
                {
                    strValor = strValor.Replace(",", string.Empty).Replace('.', ',');
                    return strValor.Replace(',', '.');
                }

                // A dot before a single comma is a grouping mark, so "1.222,30" becomes "1222.30".
                if (arrValorPonto.Length > 2 || idxPonto < idxVirgula && arrValorVirgula.Length == 2 && arrValorPonto.Length == 2)
                {
                    strValor = strValor.Replace(".", string.Empty);
                }

                if (arrValorVirgula.Length > 2 || (arrValorVirgula.Length > 2 && arrValorPonto.Length == 2))
                {
                    strValor = strValor.Replace(",", string.Empty).Replace('.', ',');
                }

                return strValor.Replace(',', '.');
            }
        }
    }
}
