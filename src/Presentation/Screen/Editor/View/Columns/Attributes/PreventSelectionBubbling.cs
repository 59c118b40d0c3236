/*
 * Attached boolean property that, when true on a Selector, marks its SelectionChanged events
 * handled, so ancestor handlers of that routed event that ignore handled events no longer receive
 * them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes
{
    public class PreventSelectionBubbling : DependencyObject
    {
        public static readonly DependencyProperty IsBubblingDisabledProperty =
            DependencyProperty.RegisterAttached("IsBubblingDisabled",
                typeof (bool),
                typeof (PreventSelectionBubbling),
                new PropertyMetadata(false, OnIsBubblingDisabledChanged));

        public static bool GetIsBubblingDisabled(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsBubblingDisabledProperty);
        }

        public static void SetIsBubblingDisabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBubblingDisabledProperty, value);
        }

        private static void OnIsBubblingDisabledChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            // The property only works on Selector elements; attaching it to anything else throws
            // on this cast.
            var selector = (Selector) obj;
            // The callback runs only when the value actually changes, so setting true twice does
            // not subscribe twice.
            if ((bool) e.NewValue)
            {
                selector.SelectionChanged += OnSelectionChanged;
            }
            else
            {
                selector.SelectionChanged -= OnSelectionChanged;
            }
        }

        private static void OnSelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
