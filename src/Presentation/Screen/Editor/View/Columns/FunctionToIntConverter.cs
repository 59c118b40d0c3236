using System;
using System.Globalization;
using System.Windows.Data;

using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Presentation.Screen.Editor.View.Columns
{
    /// <summary>
    /// Simple converter to check if a function is used or not.
    /// </summary>
    public class FunctionToIntConverter : IValueConverter
    {
        /// <summary>
        /// Returns 1 if it IS used and 0 if it is not.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }

            // Only a FunctionCommunicationInfo gives 1. Every other non-null value gives 0, the
            // same as null.
            return value is FunctionCommunicationInfo ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotImplementedException();
        }
    }
}
