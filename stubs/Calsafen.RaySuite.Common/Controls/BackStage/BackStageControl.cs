// Stand-in for the vendor's Calsafen.RaySuite.Common library: the backstage (File menu) that covers a window while shown.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Controls.BackStage.Items;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework.Services.UI;

namespace Calsafen.RaySuite.Common.Controls.BackStage
{
    /// <summary>
    /// A menu of pages and buttons on the left and the checked page on the right, shown in place of a window's content.
    /// </summary>
    public class BackStageControl : UserControl
    {
        private readonly StackPanel menu = new StackPanel();

        private readonly Image logo = new Image { MaxHeight = 48, Margin = new Thickness(12) };

        private readonly TextBlock title = new TextBlock { FontSize = 20, Margin = new Thickness(24, 12, 24, 12), TextTrimming = TextTrimming.CharacterEllipsis };

        private readonly ContentControl page = new ContentControl { Margin = new Thickness(24, 0, 24, 12) };

        private Window owner;

        private object ownerContent;

        public BackStageControl()
        {
            this.Items.CollectionChanged += this.OnItemsChanged;
            var left = new DockPanel { Width = 200, Background = SystemColors.ControlBrush };
            DockPanel.SetDock(this.logo, Dock.Top);
            left.Children.Add(this.logo);
            left.Children.Add(this.menu);
            var right = new DockPanel();
            DockPanel.SetDock(this.title, Dock.Top);
            right.Children.Add(this.title);
            right.Children.Add(this.page);
            var root = new DockPanel { Background = SystemColors.WindowBrush };
            DockPanel.SetDock(left, Dock.Left);
            root.Children.Add(left);
            root.Children.Add(right);
            this.Content = root;
        }

        public ObservableCollection<BackStageItem> Items { get; } = new ObservableCollection<BackStageItem>();

        public string Title
        {
            get { return this.title.Text; }
            set { this.title.Text = value; }
        }

        /// <summary>
        /// True while the backstage is shown.
        /// </summary>
        public bool IsOpened
        {
            get { return this.owner != null; }
        }

        /// <summary>
        /// Shows the backstage in place of the window's content, at its checked page.
        /// </summary>
        public void Show(Window window)
        {
            this.owner = window;
            this.ownerContent = window.Content;
            this.logo.Source = AppLogoProvider.Logo;
            this.BuildMenu();
            this.page.Content = this.Items.FirstOrDefault(i => i.IsChecked)?.PageContent;
            window.Content = this;
        }

        /// <summary>
        /// Gives the window its content back; does nothing while the backstage is not shown.
        /// </summary>
        public void Close()
        {
            if (this.owner == null)
            {
                return;
            }

            this.owner.Content = this.ownerContent;
            this.owner = null;
            this.ownerContent = null;
        }

        /// <summary>
        /// A button that closes the backstage.
        /// </summary>
        public BackStageItem GetCloseButton()
        {
            return new BackStageButton("\u2190", new RelayCommand(p => this.Close()));
        }

        private void BuildMenu()
        {
            this.menu.Children.Clear();
            foreach (var item in this.Items)
            {
                if (item is BackStageSeparator)
                {
                    this.menu.Children.Add(new Separator { Margin = new Thickness(12, 6, 12, 6) });
                    continue;
                }

                var button = item as BackStageButton;
                ButtonBase entry;
                if (button != null)
                {
                    entry = new Button { Command = button.Command };
                }
                else
                {
                    // Each page has its own group: which page is checked is kept by the items, not by WPF.
                    entry = new RadioButton { GroupName = Guid.NewGuid().ToString() };
                    entry.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(BackStageItem.IsChecked)) { Mode = BindingMode.TwoWay });
                }

                entry.Content = item.Header;
                entry.DataContext = item;
                entry.Padding = new Thickness(12, 6, 12, 6);
                entry.HorizontalContentAlignment = HorizontalAlignment.Left;
                entry.SetBinding(UIElement.IsEnabledProperty, nameof(BackStageItem.IsEnabled));
                this.menu.Children.Add(entry);
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (BackStageItem item in e.NewItems ?? new BackStageItem[0])
            {
                item.PropertyChanged += this.OnItemChanged;
            }
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (BackStageItem)sender;
            if (e.PropertyName != nameof(BackStageItem.IsChecked) || !item.IsChecked || item.PageContent == null)
            {
                return;
            }

            foreach (var other in this.Items.Where(i => i != item && i.IsChecked))
            {
                other.IsChecked = false;
            }

            this.page.Content = item.PageContent;
        }

        /// <summary>
        /// Runs a command from the backstage: closes the backstage first.
        /// </summary>
        public class BackStageCommand : ICommand
        {
            private readonly BackStageControl backStage;

            private readonly ICommand command;

            public BackStageCommand(BackStageControl backStage, ICommand command)
            {
                this.backStage = backStage;
                this.command = command;
            }

            public event EventHandler CanExecuteChanged
            {
                add { this.command.CanExecuteChanged += value; }
                remove { this.command.CanExecuteChanged -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return this.command.CanExecute(parameter);
            }

            public void Execute(object parameter)
            {
                this.backStage.Close();
                this.command.Execute(parameter);
            }
        }
    }
}
