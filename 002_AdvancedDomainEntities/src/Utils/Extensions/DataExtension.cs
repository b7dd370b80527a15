/*
 * Extension methods that read typed values out of ADO.NET DataRow columns and XmlNode child
 * elements. Both return default(T) for a blank name or an absent value. Otherwise they convert the
 * raw value to T through helper conversions or Convert.ChangeType.
 */
using System.Data;
using System.Xml;

namespace Advanced.Domain.Entities.Utils.Extensions;

public static class DataExtension
{
    /// <summary>
    /// Looks up the column by name and converts it according to T's runtime type; a DBNull cell
    /// yields default, e.g. 0 for int or null for int?.
    /// </summary>
    public static T? GetDataRowProperty<T>(this DataRow row, string columnName)
    {
        if (string.IsNullOrWhiteSpace(columnName))
        {
            return default(T);
        }

        var value = row[columnName];

        if (value is DBNull)
        {
            return default(T);
        }

        // Enums are recognised by their base type being System.Enum and are cast directly rather
        // than going through the switch.
        if (typeof(T).BaseType == typeof(Enum))
        {
            return (T)Convert.ChangeType((T)value, typeof(T));
        }
        else
        {
            // Nullable.GetUnderlyingType strips a Nullable wrapper, so T = decimal? matches
            // "Decimal" just like decimal; any type not listed throws InvalidCastException.
            switch ((Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)).Name)
            {
                case "Int32":
                    return (T)(object)value.ToInteger();
                case "Int64":
                    return (T)(object)value.ToLong();
                case "String":
                    return (T)Convert.ChangeType(value.ToString() ?? string.Empty, typeof(T));
                case "DateTime":
                    return (T)(object)value.ToDate();
                case "Boolean":
                    return (T)(object)value.ToBool();
                case "Decimal":
                    return (T)(object)value.ToDecimal();
                case "Byte[]":
                    return (T)Convert.ChangeType(value, typeof(Byte[]));
                default:
                    throw new InvalidCastException($"não é possivel converter ${value} para ${typeof(T).Name}");
            }
        }
    }

     /// <summary>
     /// Reads the named child element's text; a blank name or a missing element returns default.
     /// Example: &lt;Qtd&gt;3&lt;/Qtd&gt; read as int converts "3" to 3.
     /// </summary>
     public static T? GetXmlDataProperty<T>(this XmlNode node, string propriedade)
     {
        if (string.IsNullOrWhiteSpace(propriedade) || node[propriedade] == null)
        {
            return default(T);
        }

        // DateTime and decimal text goes through the ToDate and ToDecimal helpers; ToDate's result
        // is unwrapped with .Value before conversion.
        if (typeof(T) == typeof(DateTime))
        {
            return (T)Convert.ChangeType(node[propriedade].InnerText.ToDate().Value, typeof(T));
        }

        if (typeof(T) == typeof(decimal))
        {
            return (T)Convert.ChangeType(node[propriedade].InnerText.ToDecimal(), typeof(T));
        }

        return (T)Convert.ChangeType(node[propriedade].InnerText, typeof(T));
    }
}
