/*
 * Code-behind for a shell window holding the toolbox. It loads its XAML layout and closes itself
 * when its close button handler runs.
 */
using System.Windows;
using System.Windows.Controls;
namespace LorraVo.Presentation.Screen.Editor.View
{
    /// <summary>
    /// Interaction logic for ToolboxWindow.xaml
    /// </summary>
    public partial class ToolboxWindow:Calsafen.RaySuite.Common.Controls.Shell.RayWindow
    {
			public ToolboxWindow()
      {
          InitializeComponent();
      }

      void OnCloseButtonClick(object sender, RoutedEventArgs e)
      {
        Close();
      }
    }
}
