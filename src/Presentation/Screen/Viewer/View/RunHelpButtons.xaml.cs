using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Interaction logic for RunHelpButtons.xaml
    /// </summary>
    public partial class RunHelpButtons : UserControl
    {
        /// <summary>
        /// The markup's run and help buttons bind to the element view model it inherits as DataContext.
        /// </summary>
        public RunHelpButtons()
        {
            InitializeComponent();
        }
    }
}
