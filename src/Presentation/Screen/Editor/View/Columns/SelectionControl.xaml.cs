using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Editor.View.Columns
{
    /// <summary>
    /// Interaction logic for SelectionControl.xaml
    /// </summary>
    public partial class SelectionControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionControl" /> class.
        /// </summary>
        public SelectionControl()
        {
            // All layout lives in the XAML. The search box and check box have no code-behind
            // logic.
            InitializeComponent();
        }
    }
}
