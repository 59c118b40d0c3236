/*
 * Code-behind for a RayWindow dialog. Its only added behavior is a routed event handler that
 * closes the window.
 */
using System.Windows;
using Calsafen.RaySuite.Common.Controls.Shell;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Interaction logic for ChecklistBypassInputView.xaml
    /// </summary>
    public partial class ChecklistBypassInputView : RayWindow
    {
        public ChecklistBypassInputView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Has the RoutedEventHandler signature and calls Close without setting a DialogResult.
        /// </summary>
        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
