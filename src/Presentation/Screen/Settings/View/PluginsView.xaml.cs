/*
 * Code-behind for the plugin settings control, plus a converter that shows a bound file path as
 * just its file name.
 */
namespace LorraVo.Presentation.Screen.Settings.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using ZetaLongPaths;
    using System.Globalization;

    /// <summary>
    /// Defines the plugin settings.
    /// </summary>
    public partial class PluginsView : UserControl
    {
        public PluginsView()
        {
            InitializeComponent();
        }
    }

    public class FileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string reaches the helper as null.
            return ZlpPathHelper.GetFileNameFromFilePath(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched, so the converter only works one way.
            return Binding.DoNothing;
        }
    }
}
