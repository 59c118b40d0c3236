/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes
{
    /// <summary>
    /// Interaction logic for ConditionsControl.xaml
    /// </summary>
    public partial class ConditionsControl : UserControl
    {
        public ConditionsControl()
        {
            this.InitializeComponent();
        }
    }
}
