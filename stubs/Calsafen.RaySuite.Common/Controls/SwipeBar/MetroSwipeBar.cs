// Stand-in for the vendor's Calsafen.RaySuite.Common library: the command bar at the bottom of a screen.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calsafen.RaySuite.Common.Controls.SwipeBar
{
    /// <summary>
    /// A dark bar that lays its items (buttons) out in a row from the right.
    /// </summary>
    public class MetroSwipeBar : ItemsControl
    {
        static MetroSwipeBar()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            ItemsPanelProperty.OverrideMetadata(typeof(MetroSwipeBar), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }

        public MetroSwipeBar()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
            Foreground = Brushes.White;
            Padding = new Thickness(8);
            MinHeight = 48;
        }
    }
}
