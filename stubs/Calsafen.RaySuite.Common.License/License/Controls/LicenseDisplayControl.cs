// Stand-in for the vendor's Calsafen.RaySuite.Common.License library: the licence display.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Calsafen.RaySuite.Common.License.Controls
{
    /// <summary>
    /// Shows the LicenseViewModel in its DataContext: the licence state, then one line per row.
    /// </summary>
    public class LicenseDisplayControl : UserControl
    {
        public LicenseDisplayControl()
        {
            var state = new TextBlock { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) };
            state.SetBinding(TextBlock.TextProperty, new Binding("StateText"));
            var lines = new ItemsControl();
            lines.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Lines"));
            var panel = new StackPanel();
            panel.Children.Add(state);
            panel.Children.Add(lines);
            Content = panel;
        }
    }
}
