/*
 * Code-behind for the Save view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Backstage.View
{
    public partial class Save : UserControl
    {
        public Save()
        {
            InitializeComponent();
        }
    }
}
