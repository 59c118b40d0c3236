using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Checks the radio button whose parameter ("True" or "False") is the bound answer; only a button
    /// being checked writes its answer back, so unchecking its partner changes nothing.
    /// </summary>
    public class AnswerToCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool answer && answer == bool.Parse((string)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? bool.Parse((string)parameter) : Binding.DoNothing;
        }
    }

    /// <summary>
    /// Indents an element by its indention level.
    /// </summary>
    public class IndentionToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Thickness((int)value * Constants.IndentWidth, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
