/*
 * Sets the Yes and No toggle buttons from the CheckpointViewModel when the view loads, and keeps
 * the RichTextBox as wide as its stack panel.
 */
using System.Windows;
using System.Windows.Controls;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Checklist.ViewModel.Items;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Interaction logic for CheckpointView.xaml
    /// </summary>
    public partial class CheckpointView : UserControl
    {
        CheckpointViewModel detailsModel;

        public CheckpointView()
        {
            InitializeComponent();

            this.Loaded += this.CheckpointViewLoaded;

            // Change of Width of RichTextBox
            RtbStackPanel.SizeChanged += this.StackPanelSizeChanged;
        }

        /// <summary>
        /// Copies the panel's width to the RichTextBox each time the panel is resized.
        /// </summary>
        private void StackPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Change of Width of RichTextBox
            RichTextBox.Width = RtbStackPanel.ActualWidth;
        }

        private void CheckpointViewLoaded(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext is another type, and a null DataContext fails
            // at the first property read.
            detailsModel = (CheckpointViewModel) DataContext;

            //Yes State
            if (detailsModel.CheckpointState == CheckpointState.Yes)
            {
               // SwitchValue inverts the check, so a Yes checkpoint with SwitchValue true starts
               // with Yes unchecked.
               IsYesButton.IsChecked = !detailsModel.SwitchValue;
            }

            //No State
            if (detailsModel.CheckpointState == CheckpointState.No)
            {
               IsNoButton.IsChecked = !detailsModel.SwitchValue;
            }

            //Yes & No State
            if (detailsModel.CheckpointState == CheckpointState.YesNo)
            {
                // Exactly one button ends up checked: SwitchValue true checks Yes, and false
                // checks No.
                IsYesButton.IsChecked   = detailsModel.SwitchValue;
                IsNoButton.IsChecked    = !detailsModel.SwitchValue;
            }
        }
    }
}
