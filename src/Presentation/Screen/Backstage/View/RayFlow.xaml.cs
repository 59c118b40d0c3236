/*
 * Code-behind for the RayFlow view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Backstage.View
{
    public partial class RayFlow : UserControl
    {
        public RayFlow()
        {
            InitializeComponent();
        }
    }
}
