/*
 * Code-behind for a user control that adds no logic beyond loading its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Interaction logic for ChecklistUserCommentView.xaml
    /// </summary>
    public partial class ChecklistUserCommentView : UserControl
    {
        public ChecklistUserCommentView()
        {
            InitializeComponent();
        }
    }
}
