// Stand-in for the vendor's Calsafen.RaySuite.Common library: the tile panel of a start screen.
using System.Windows;
using System.Windows.Controls;

namespace Calsafen.RaySuite.Common.Controls.Dashboard
{
    /// <summary>
    /// Lays its items (tiles such as buttons) out in wrapping rows.
    /// </summary>
    public class DashboardControl : ItemsControl
    {
        static DashboardControl()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(DashboardControl), new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)))));
        }
    }
}
