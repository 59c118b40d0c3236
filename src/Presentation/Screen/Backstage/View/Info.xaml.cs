/*
 * Code-behind for the Info view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Backstage.View
{
    public partial class Info : UserControl
    {
        public Info()
        {
            InitializeComponent();
        }
    }
}
