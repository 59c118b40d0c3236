/*
 * Code-behind for the SaveAs view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Backstage.View
{
    public partial class SaveAs : UserControl
    {
        public SaveAs()
        {
            InitializeComponent();
        }
    }
}
