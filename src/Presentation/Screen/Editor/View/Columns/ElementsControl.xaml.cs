/*
 * Code-behind for a screen control in the editor's columns. Its constructor just loads the layout
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
namespace LorraVo.Presentation.Screen.Editor.View.Columns
{
	/// <summary>
    /// Interaction logic for ElementsControl.xaml
    /// </summary>
    public partial class ElementsControl:Calsafen.RaySuite.Common.PresentationFramework.RayScreenControl
    {
      public ElementsControl()
      {
          InitializeComponent();
      }
    }
}
