using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Interaction logic for InformationView.xaml
    /// </summary>
    public partial class InformationView : UserControl
    {
        public InformationView()
        {
            InitializeComponent();

            // Change of Width of RichTextBox
            Grid.SizeChanged += this.OnSizeChanged;
        }

        /// <summary>
        /// On every grid resize, the star column's width is copied so the text box follows the
        /// column instead of sizing to its content.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Change of Width of RichTextBox
            RichTextBox.Width = RtbColumn.ActualWidth;
        }
    }
}
