using System;
using System.Globalization;
using System.Windows.Data;

namespace LorraVo.Presentation.Screen.Editor.View
{
    /// <summary>
    /// Hands a list's selected item to the view model as a selection of one (none when nothing is selected).
    /// </summary>
    public class ItemToArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : new[] { value };
        }
    }
}
