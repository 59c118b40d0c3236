/*
 * Code-behind for the Open view, which does nothing beyond loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LorraVo.Presentation.Screen.Backstage.View
{
    public partial class Open : UserControl
    {
        public Open()
        {
            InitializeComponent();
        }
    }
}
