// Stand-in for the vendor's Calsafen.RaySuite.Common library: content shown modally over a dimmed window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Calsafen.RaySuite.Common.Controls.ModalWindow
{
    /// <summary>
    /// A borderless window that covers the owner's window, dims it and shows the content in a panel
    /// of ContentWidth; a click beside the panel closes it when ClickOutsideCloses is set.
    /// </summary>
    public class ModalWindowControl : Window
    {
        public static readonly DependencyProperty ClickOutsideClosesProperty = DependencyProperty.Register(
            "ClickOutsideCloses", typeof(bool), typeof(ModalWindowControl), new PropertyMetadata(true));

        public static readonly DependencyProperty IsCloseButtonShownProperty = DependencyProperty.Register(
            "IsCloseButtonShown", typeof(bool), typeof(ModalWindowControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ContentWidthProperty = DependencyProperty.Register(
            "ContentWidth", typeof(double), typeof(ModalWindowControl), new PropertyMetadata(double.NaN));

        private readonly Border panel;

        public ModalWindowControl(FrameworkElement content, FrameworkElement owner)
        {
            Window ownerWindow = GetWindow(owner);
            if (ownerWindow != null)
            {
                Owner = ownerWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Width = ownerWindow.ActualWidth;
                Height = ownerWindow.ActualHeight;
            }

            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0));

            var closeButton = new Button { Content = "\u2715", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(6, 0, 6, 0) };
            closeButton.Click += (s, e) => Close();
            closeButton.SetBinding(VisibilityProperty, new Binding("IsCloseButtonShown") { Source = this, Converter = new BooleanToVisibilityConverter() });
            var dock = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Top);
            dock.Children.Add(closeButton);
            dock.Children.Add(content);

            panel = new Border
            {
                Background = SystemColors.WindowBrush,
                Padding = new Thickness(16),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = dock
            };
            panel.SetBinding(WidthProperty, new Binding("ContentWidth") { Source = this });
            Content = panel;
        }

        public bool ClickOutsideCloses
        {
            get { return (bool)GetValue(ClickOutsideClosesProperty); }
            set { SetValue(ClickOutsideClosesProperty, value); }
        }

        public bool IsCloseButtonShown
        {
            get { return (bool)GetValue(IsCloseButtonShownProperty); }
            set { SetValue(IsCloseButtonShownProperty, value); }
        }

        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (ClickOutsideCloses && !panel.IsMouseOver)
            {
                Close();
            }
        }
    }
}
