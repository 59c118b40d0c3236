/*
 * Adds a bindable string property to a WPF RichTextBox: whenever InternalText changes, the box's
 * document is rebuilt from the new string through the ToFlowDocument extension. The conversion
 * runs only in that direction, so edits made in the box do not flow back into InternalText.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LorraVo.Core;

namespace LorraVo.Presentation.Controls
{
    public class RichTextBoxExt : RichTextBox
    {
        #region InternalTextProperty

        public static readonly DependencyProperty InternalTextProperty =
         DependencyProperty.Register("InternalText",
         typeof(string), typeof(RichTextBoxExt), new FrameworkPropertyMetadata(null,
         new PropertyChangedCallback(InternalTextChanged)));

        public string InternalText
        {
            get { return (string)GetValue(InternalTextProperty); }
            set { SetValue(InternalTextProperty, value); }
        }

        private static void InternalTextChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
        {
            RichTextBoxExt rte = (RichTextBoxExt)dependencyObject;

            rte.Document = new FlowDocument();
            FlowDocument flowDoc = ((string)e.NewValue).ToFlowDocument();
            rte.Document = flowDoc;
        }

        #endregion
    }
}
