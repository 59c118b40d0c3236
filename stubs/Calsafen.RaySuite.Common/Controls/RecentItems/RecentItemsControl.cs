// Stand-in for the vendor's Calsafen.RaySuite.Common library: the list of recently used files.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Calsafen.RaySuite.Common.Controls.RecentItems
{
    /// <summary>
    /// Shows IRecentItem entries (ItemsSource); a click opens one, and the row buttons pin, unpin,
    /// show in the explorer and remove through the RecentItemManager.
    /// </summary>
    public class RecentItemsControl : ItemsControl
    {
        public static readonly DependencyProperty RecentItemManagerProperty = DependencyProperty.Register(
            "RecentItemManager", typeof(IRecentItemManager), typeof(RecentItemsControl), new PropertyMetadata(null, (d, e) => ((RecentItemsControl)d).Items.Refresh()));

        public IRecentItemManager RecentItemManager
        {
            get { return (IRecentItemManager)GetValue(RecentItemManagerProperty); }
            set { SetValue(RecentItemManagerProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var recentItem = item as IRecentItem;
            IRecentItemManager manager = RecentItemManager;
            if (recentItem == null || manager == null)
            {
                return;
            }

            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            if (manager.SupportsRemoving)
            {
                AddButton(row, "\u2715", "Remove", () => RecentItemManager.Remove(recentItem));
            }

            if (manager.SupportsExplorer)
            {
                AddButton(row, "\u2026", "Show in explorer", () => RecentItemManager.Explorer(recentItem));
            }

            if (manager.SupportsPinning)
            {
                var pin = new ToggleButton { Content = "\u2605", ToolTip = "Pin", Width = 28, Margin = new Thickness(2, 0, 0, 0) };
                pin.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsPinned") { Mode = BindingMode.OneWay });
                pin.Click += (s, e) =>
                {
                    if (recentItem.IsPinned)
                    {
                        RecentItemManager.Unpin(recentItem);
                    }
                    else
                    {
                        RecentItemManager.Pin(recentItem);
                    }
                };
                DockPanel.SetDock(pin, Dock.Right);
                row.Children.Add(pin);
            }

            var text = new StackPanel();
            text.Children.Add(new TextBlock { Text = recentItem.DisplayName, FontWeight = FontWeights.SemiBold });
            text.Children.Add(new TextBlock { Text = recentItem.File + "  " + recentItem.Date.ToString("g"), Opacity = 0.7 });
            var open = new Button { Content = text, HorizontalContentAlignment = HorizontalAlignment.Left, ToolTip = recentItem.File };
            open.Click += (s, e) => RecentItemManager.Open(recentItem);
            row.Children.Add(open);
            ((ContentControl)element).Content = row;
        }

        private static void AddButton(DockPanel row, string caption, string toolTip, Action action)
        {
            var button = new Button { Content = caption, ToolTip = toolTip, Width = 28, Margin = new Thickness(2, 0, 0, 0) };
            button.Click += (s, e) => action();
            DockPanel.SetDock(button, Dock.Right);
            row.Children.Add(button);
        }
    }
}
