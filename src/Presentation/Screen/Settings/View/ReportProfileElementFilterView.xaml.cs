/*
 * Code-behind for a RayWindow that edits a report profile's element filter; apart from loading its
 * XAML, its only logic closes the window when the close button is clicked.
 */
namespace LorraVo.Presentation.Screen.Settings.View
{
    using System.Windows;
    using System.Windows.Controls;
    using Calsafen.RaySuite.Common.Controls.Shell;

    /// <summary>
    /// Interaction logic for ReportProfileElementFilterView.xaml
    /// </summary>
    public partial class ReportProfileElementFilterView : RayWindow
    {
        public ReportProfileElementFilterView()
        {
            InitializeComponent();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
