// Stand-in for the vendor's Calsafen.RaySuite.Common library: a text editor that validates before it commits.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Calsafen.RaySuite.Common.Controls.ContentEditor
{
    /// <summary>
    /// Edits Text in a text box. On Enter or when focus leaves, Validating is raised with the edited
    /// value; a valid value is written to Text, an invalid one stays in the box with its error shown.
    /// Escape restores Text.
    /// </summary>
    public class ContentEditorControl : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ContentEditorControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ContentEditorControl)d).Revert()));

        public static readonly RoutedEvent ValidatingEvent = EventManager.RegisterRoutedEvent(
            "Validating", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContentEditorControl));

        private readonly TextBox textBox = new TextBox();
        private readonly Brush normalBorder;

        public ContentEditorControl()
        {
            normalBorder = textBox.BorderBrush;
            textBox.LostKeyboardFocus += (s, e) => Commit();
            textBox.KeyDown += OnTextBoxKeyDown;
            Content = textBox;
        }

        public event RoutedEventHandler Validating
        {
            add { AddHandler(ValidatingEvent, value); }
            remove { RemoveHandler(ValidatingEvent, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Revert();
                e.Handled = true;
            }
        }

        private void Commit()
        {
            if (textBox.Text == (Text ?? string.Empty))
            {
                ShowError(true, null);
                return;
            }

            var args = new ValidatingRoutedEventArgs(ValidatingEvent, this, textBox.Text);
            RaiseEvent(args);
            if (args.IsValid)
            {
                Text = textBox.Text;
            }

            ShowError(args.IsValid, args.Error);
        }

        private void Revert()
        {
            textBox.Text = Text ?? string.Empty;
            ShowError(true, null);
        }

        private void ShowError(bool isValid, string error)
        {
            textBox.ToolTip = isValid || string.IsNullOrEmpty(error) ? null : error;
            textBox.BorderBrush = isValid ? normalBorder : Brushes.Red;
        }
    }
}
