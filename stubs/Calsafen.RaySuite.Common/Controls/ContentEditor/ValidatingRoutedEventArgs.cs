// Stand-in for the vendor's Calsafen.RaySuite.Common library: the arguments of ContentEditorControl.Validating.
using System.Windows;

namespace Calsafen.RaySuite.Common.Controls.ContentEditor
{
    /// <summary>
    /// Carries the value about to be committed; a handler refuses it by clearing IsValid and giving an Error.
    /// </summary>
    public class ValidatingRoutedEventArgs : RoutedEventArgs
    {
        public ValidatingRoutedEventArgs(RoutedEvent routedEvent, object source, object value)
            : base(routedEvent, source)
        {
            Value = value;
            IsValid = true;
        }

        public object Value { get; private set; }

        public bool IsValid { get; set; }

        public string Error { get; set; }
    }
}
