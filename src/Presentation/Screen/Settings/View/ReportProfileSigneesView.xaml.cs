/*
 * Code-behind for a RayWindow that edits a report profile's signees; besides loading its XAML, its
 * only logic closes the window on a button click.
 */
namespace LorraVo.Presentation.Screen.Settings.View
{
    using System.Windows;
    using Calsafen.RaySuite.Common.Controls.Shell;

    /// <summary>
    /// Interaction logic for ReportProfileSigneesView.xaml
    /// </summary>
    public partial class ReportProfileSigneesView : RayWindow
    {
        public ReportProfileSigneesView()
        {
            InitializeComponent();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
