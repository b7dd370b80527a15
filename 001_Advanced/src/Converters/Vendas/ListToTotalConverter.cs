/*
 * Turns a bound item collection into a one-line summary of the total quantity and subtotal of
 * items not flagged as excluded. Any other value gives an empty string, and ConvertBack returns
 * its input unchanged.
 */
using static Advanced.Domain.Entities.Vendas.Pedido;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Advanced.Converters.Vendas
{
    public class ListToTotalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ReadOnlyObservableCollection<object> list)
            {
                // Cast throws InvalidCastException if any element is not an Item, and the lazy
                // filter runs again for each Sum.
                var itensNaoExcluidos = list.Cast<Item>().ToList().Where(i => !i.IsExcluido);
                decimal totalItens = itensNaoExcluidos.Sum(i => i.Quantidade);
                decimal subtotal = itensNaoExcluidos.Sum(i => i.Subtotal);
                return $"Itens: {totalItens} Subtotal: {subtotal:C}";
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
