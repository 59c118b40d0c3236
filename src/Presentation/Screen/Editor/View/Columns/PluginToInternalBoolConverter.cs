using System;
using System.Globalization;
using System.Windows.Data;

using LorraVo.Plugins;
using LorraVo.Plugins.Services;

namespace LorraVo.Presentation.Screen.Editor.View.Columns
{
    /// <summary>
    /// Simple <see cref="IValueConverter"/> to convert a plugin into a <see cref="bool"/> based 
    /// on if the <see cref="IPlugin"/> is internal or not
    /// </summary>
    public class PluginToInternalBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Direct cast, so a bound value that is not an IPlugin throws.
            IPlugin plugin = (IPlugin)value;

            // Internal means not native, so the result is the negated native check.
            return !PluginService.Instance.IsNativePlugin(plugin);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Leaves the source untouched on write-back.
            return Binding.DoNothing;
        }
    }
}
