// Stand-in for the vendor's Calsafen.RaySuite.Common library: the message box service, a plain WPF dialog built in code.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Core.Services;

namespace Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox
{
    /// <summary>
    /// Shows message boxes owned by a window, on that window's thread whatever the caller's thread.
    /// </summary>
    public class MessageBoxServiceImpl : IMessageBoxService
    {
        private readonly Window owner;

        public MessageBoxServiceImpl(Window owner)
        {
            this.owner = owner;
        }

        public MessageBoxResult Show(BaseMessageBoxData data)
        {
            return this.owner.Dispatcher.Invoke(() => new MessageBoxWindow(this.owner, data).ShowAndWait());
        }

        public MessageBoxResult Show(string text, string title, string details, MessageBoxButton buttons, MessageBoxImage image)
        {
            return this.Show(new MessageBoxTextData(text, image, buttons) { Title = title, More = details });
        }

        public void ShowErrorMessage(Exception exception)
        {
            this.Show(exception.Message, null, exception.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowErrorMessage(string message)
        {
            this.Show(message, null, null, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The dialog: image, text, the data's template, details and the buttons.
        /// </summary>
        private sealed class MessageBoxWindow : Window
        {
            private readonly BaseMessageBoxData data;

            private readonly StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(12, 0, 12, 12) };

            private readonly EventHandler requery;

            private MessageBoxResult result;

            public MessageBoxWindow(Window owner, BaseMessageBoxData data)
            {
                this.data = data;
                this.Title = data.Title ?? owner.Title;
                this.SizeToContent = SizeToContent.WidthAndHeight;
                this.ResizeMode = ResizeMode.NoResize;
                this.ShowInTaskbar = false;
                this.MaxWidth = 640;
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (owner.IsVisible)
                {
                    this.Owner = owner;
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                // Closing the window without a button answers as the system message box does.
                this.result = data.Buttons == MessageBoxButton.OK ? MessageBoxResult.OK : data.Buttons == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;

                var textData = data as MessageBoxTextData;
                var body = new StackPanel { Margin = new Thickness(12) };
                body.Children.Add(new TextBlock { Text = data.Content, TextWrapping = TextWrapping.Wrap });
                if (data.MessageContentTemplate != null)
                {
                    body.Children.Add(new ContentPresenter { Content = data, ContentTemplate = data.MessageContentTemplate, Margin = new Thickness(0, 8, 0, 0) });
                }

                if (!string.IsNullOrEmpty(textData?.More))
                {
                    var details = new TextBox { Text = textData.More, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, MaxHeight = 240, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
                    body.Children.Add(new Expander { Header = "Details", Content = details, IsExpanded = textData.IsMoreExpandedByDefault, Margin = new Thickness(0, 8, 0, 0) });
                }

                var ok = textData?.OkCaption ?? "OK";
                var yes = textData?.YesCaption ?? "Yes";
                var no = textData?.NoCaption ?? "No";
                var cancel = textData?.CancelCaption ?? "Cancel";
                switch (data.Buttons)
                {
                    case MessageBoxButton.OK:
                        this.AddButton(MessageBoxResult.OK, ok);
                        break;
                    case MessageBoxButton.OKCancel:
                        this.AddButton(MessageBoxResult.OK, ok);
                        this.AddButton(MessageBoxResult.Cancel, cancel);
                        break;
                    case MessageBoxButton.YesNo:
                        this.AddButton(MessageBoxResult.Yes, yes);
                        this.AddButton(MessageBoxResult.No, no);
                        break;
                    default:
                        this.AddButton(MessageBoxResult.Yes, yes);
                        this.AddButton(MessageBoxResult.No, no);
                        this.AddButton(MessageBoxResult.Cancel, cancel);
                        break;
                }

                var image = new TextBlock { Text = Glyph(data.Type), FontSize = 32, Margin = new Thickness(12, 12, 0, 12) };
                var root = new DockPanel { MinWidth = 320 };
                DockPanel.SetDock(this.buttonPanel, Dock.Bottom);
                DockPanel.SetDock(image, Dock.Left);
                root.Children.Add(this.buttonPanel);
                root.Children.Add(image);
                root.Children.Add(body);
                this.Content = root;

                // Button states follow the data: on its changes and on the input WPF reports.
                this.requery = (s, e) => this.UpdateButtons();
                CommandManager.RequerySuggested += this.requery;
                data.PropertyChanged += this.OnDataChanged;
                this.Closed += (s, e) =>
                {
                    CommandManager.RequerySuggested -= this.requery;
                    data.PropertyChanged -= this.OnDataChanged;
                };
                this.UpdateButtons();
            }

            public MessageBoxResult ShowAndWait()
            {
                this.ShowDialog();
                return this.result;
            }

            private static string Glyph(MessageBoxImage image)
            {
                switch (image)
                {
                    case MessageBoxImage.Error:
                        return "\u26D4";
                    case MessageBoxImage.Question:
                        return "?";
                    case MessageBoxImage.Warning:
                        return "\u26A0";
                    case MessageBoxImage.Information:
                        return "\u2139";
                    default:
                        return string.Empty;
                }
            }

            private void AddButton(MessageBoxResult buttonResult, string caption)
            {
                var button = new Button
                {
                    Content = caption,
                    Tag = buttonResult,
                    MinWidth = 80,
                    Margin = new Thickness(8, 0, 0, 0),
                    IsDefault = this.buttonPanel.Children.Count == 0
                };
                button.Click += (s, e) =>
                {
                    this.result = buttonResult;
                    this.DialogResult = true;
                };
                this.buttonPanel.Children.Add(button);
            }

            private void OnDataChanged(object sender, PropertyChangedEventArgs e)
            {
                this.UpdateButtons();
            }

            private void UpdateButtons()
            {
                foreach (Button button in this.buttonPanel.Children)
                {
                    button.IsEnabled = this.data.ButtonStatePredicate == null || this.data.ButtonStatePredicate((MessageBoxResult)button.Tag);
                }
            }
        }
    }
}
