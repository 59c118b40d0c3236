using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Interaction logic for ChecklistMultiOptionView.xaml
    /// </summary>
    public partial class ChecklistMultiOptionView : UserControl
    {
        public ChecklistMultiOptionView()
        {
            InitializeComponent();

            // Change of Width of RichTextBox
            Grid.SizeChanged += this.OnSizeChanged;
        }

        /// <summary>
        /// On each grid resize, the width comes from the star column around the stack panel that
        /// holds the text box.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Change of Width of RichTextBox
            RichTextBox.Width = RtbColumn.ActualWidth;
        }
    }
}
