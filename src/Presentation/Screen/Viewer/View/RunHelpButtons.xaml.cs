using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Interaction logic for RunHelpButtons.xaml
    /// </summary>
    public partial class RunHelpButtons : UserControl
    {
        /// <summary>
        /// Markup holds only an empty grid, so this control has no behaviour of its own.
        /// </summary>
        public RunHelpButtons()
        {
            InitializeComponent();
        }
    }
}
