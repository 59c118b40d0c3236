/*
 * Code-behind for a RayWindow that edits a report profile's page filter; besides loading its XAML,
 * its only logic is a handler that closes the window on a button click.
 */
namespace LorraVo.Presentation.Screen.Settings.View
{
    using System.Windows;
    using System.Windows.Controls;
    using Calsafen.RaySuite.Common.Controls.Shell;

    /// <summary>
    /// Interaction logic for ReportProfilePageFilterView.xaml
    /// </summary>
    public partial class ReportProfilePageFilterView : RayWindow
    {
        public ReportProfilePageFilterView()
        {
            InitializeComponent();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
