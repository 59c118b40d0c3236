/*
 * One-way converter that yields a left indent of 32 for non-group items and no indent for groups.
 */
using LorraVo.Presentation.Checklist.ViewModel;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LorraVo.Presentation.Screen.Editor.View.Converters
{
    internal class GroupIndentConverter : IValueConverter
    {
        /// <summary>
        /// Both Thickness values are created once per converter and returned as the same instances
        /// on every call.
        /// </summary>
        private readonly Thickness _elementThickness = new Thickness(32, 0, 0, 0);

        private readonly Thickness _groupThickness = new Thickness(0);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a GroupViewModel, null included, gets the 32-unit element
            // indent.
            var vm = value as GroupViewModel;
            if (vm != null)
            {
                return _groupThickness;
            }
            else
            {
                return _elementThickness;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
