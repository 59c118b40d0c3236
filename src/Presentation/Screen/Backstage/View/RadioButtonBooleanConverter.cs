using System;
using System.Globalization;
using System.Windows.Data;

namespace LorraVo.Presentation.Screen.Backstage.View
{
    /// <summary>
    /// Binds one bool to a pair of radio buttons whose ConverterParameter is "True" or "False". For
    /// example, value false with parameter "False" checks that button. A null value checks neither
    /// button.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class RadioButtonBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? checkboxValue = (bool?)value;
            bool paramValue = bool.Parse((string)parameter);
            if (checkboxValue == paramValue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the button being checked writes its parameter back; the one being unchecked
            // leaves the value. A non-boolean parameter string throws.
            return (bool)value ? bool.Parse((string)parameter) : Binding.DoNothing;
        }
    }
}
