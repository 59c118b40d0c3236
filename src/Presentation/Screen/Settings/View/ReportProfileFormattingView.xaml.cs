/*
 * Code-behind for the report profile formatting window; it only loads its XAML, so data and
 * actions come from the DataContext its opener assigns.
 */
namespace LorraVo.Presentation.Screen.Settings.View
{
    using System.Windows;
    using System.Windows.Controls;
    using Calsafen.RaySuite.Common.Controls.Shell;

    /// <summary>
    /// Interaction logic for ReportProfileFormattingView.xaml
    /// </summary>
    public partial class ReportProfileFormattingView : RayWindow
    {
        public ReportProfileFormattingView()
        {
            InitializeComponent();
        }
    }
}
