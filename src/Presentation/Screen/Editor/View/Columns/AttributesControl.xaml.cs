/*
 * Lets other parts of the editor switch this control's tabs through the shared GoToTabHelper
 * event, selecting the Conditions or Plugin tab only while it is visible. When the selected tab
 * becomes hidden, the selection moves back to the first tab.
 */
using System.Windows;
using System.Windows.Controls;

using LorraVo.Presentation.Screen.Editor.Helpers;

namespace LorraVo.Presentation.Screen.Editor.View.Columns
{
    /// <summary>
    /// Interaction logic for AttributesControl.xaml
    /// </summary>
    public partial class AttributesControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributesControl"/> class.
        /// </summary>
        public AttributesControl()
        {
            InitializeComponent();

            GoToTabHelper.Instance.GoToTab += InstanceOnGoToTab;
        }

        private void InstanceOnGoToTab(object sender, GoToTabHelper.GoToTabEventArgs e)
        {
            TabItem tabItem = null;

            switch (e.Tab)
            {
                case Tab.Conditions:
                    tabItem = TabCondition;
                    break;
                case Tab.Plugin:
                    tabItem = TabPlugin;
                    break;
            }

            // A tab not handled by the switch leaves tabItem null, and a hidden tab is not
            // selected, so in both cases the request is ignored.
            if (tabItem == null || !tabItem.IsVisible)
            {
                return;
            }

            tabItem.IsSelected = true;
        }

        private void TabItemOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TabItem tabItem = (TabItem)sender;

            if (tabItem.IsSelected && tabItem.Visibility != Visibility.Visible)
            {
                // Index 0 is the fallback, so a tab that has just been hidden does not stay
                // selected.
                TabControl.SelectedIndex = 0;
            }
        }
    }
}
