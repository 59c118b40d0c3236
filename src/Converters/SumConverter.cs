/*
 * Adds up the int values of a WPF multi-binding and cannot convert back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace LorraVo.Converters
{
    internal class SumConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Entries that are not int are skipped, so no ints gives 0.
            return values.OfType<int>().Sum();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
