/*
 * Code-behind for the viewer screen. It registers slide animations and listens for go-to-element
 * requests. On first load it takes its view model from the screen presenter, subscribes to
 * show-element events and, if a checklist file came from the command line, loads it and moves to
 * the view or start screen. Navigating to an element turns the target group or element into a
 * pixel offset by adding up the heights of realized rows above it. It then scrolls there, animated
 * through an attached property when animations are on. It also gives the view model a handler that
 * opens the virtual-machines overlay in a modal window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using log4net;
using Calsafen.RaySuite.Common.Animation;
using Calsafen.RaySuite.Common.Controls.ModalWindow;
using Calsafen.RaySuite.Common.Controls.Specialized.VirtualMachines.View;
using Calsafen.RaySuite.Common.Controls.Specialized.VirtualMachines.ViewModel;
using Calsafen.RaySuite.Common.Localization;
using Calsafen.RaySuite.Common.Practises.EventAggregator;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.Themes.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Configuration;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Messaging;
using LorraVo.Plugins.Services;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Screen.Editor.Helpers;
using LorraVo.Presentation.Screen.Editor.View.Columns.Elements;
using LorraVo.Presentation.Screen.Viewer.ViewModel;
using LorraVo.Services.CommandLine;
using LorraVo.Services.Dialogs;
using LorraVo.Services.RecentFile;

namespace LorraVo.Presentation.Screen.Viewer.View
{
    /// <summary>
    /// Interaktionslogik für ViewerViewControl.xaml
    /// </summary>
    public partial class ViewerViewControl : RayScreenControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ViewerViewControl));

        private readonly ICommandLineService _commandLineService;
        private readonly IChecklistService _checklistService;

        public ViewerViewControl()
        {
            // Both services come from their shared Instance properties and are used only when the
            // control first loads.
            _commandLineService = CommandLineService.Instance;
            _checklistService = ChecklistService.Instance;

            // A failure while building the visual tree or animations is logged and shown, but
            // construction carries on, so the DataContextChanged and Loaded subscriptions below
            // still happen.
            try
            {
                InitializeComponent();
                Animations.Add(new SlideLeftAnimation(MainView, 200));
                Animations.Add(new SlideUpAnimation(StatusView, 200));
                Animations.Add(new BottomBarAnimation(SwipeBar, 200));

                // GoToElement arrives through a shared helper, so requests may come while this
                // screen is hidden; the handler ignores them unless the control is visible.
                GoToTabHelper.Instance.GoToElement += HandleGoToElement;

            }
            catch (Exception e)
            {
                Log.Error(Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString("LBL_ERROR_FOUND", "0b6432e5-66d1-48a1-9f7b-2fc3fb7b638f#PresentationLayer"), e);

                DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, e, false);
            }

            DataContextChanged += ViewerView_DataContextChanged;
            Loaded += ViewerViewControl_Loaded;
        }

        #region Event Handlers

        private void ViewerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This is a hard cast: a DataContext of another type throws InvalidCastException, and
            // a null one throws at the assignment below.
            var dataContext = (ViewerViewModel) DataContext;
            // Lets the view model open the overlay dialog without referencing the view.
            dataContext.VirtualMachinesHandler = ShowVirtualMachinesWindow;
        }

        private void HandleShowViewerElementEvent(ShowViewerElementPayLoad showViewerElementPayLoad)
        {
            var dataContext = DataContext as ViewerViewModel;
            if (dataContext == null)
            {
                return;
            }

            // If this screen is already current, the item is selected at once; otherwise selection
            // waits until the screen has been opened.
            if (dataContext.RayScreen.RayApplication.CurrentScreen.Id.Equals(dataContext.RayScreen.Id) == true)
            {
                SelectViewerElementAndNotify(showViewerElementPayLoad.Item);
                return;
            }

            // The variable is declared before it is assigned so the anonymous handler can
            // unsubscribe itself, which makes it act only on the next ScreenOpened.
            ScreenOpenedHandler screenOpenedHandler = null;
            screenOpenedHandler = delegate(object sender, ScreenOpenedEventArgs args)
            {
                dataContext.RayScreen.ScreenOpened -= screenOpenedHandler;
                SelectViewerElementAndNotify(showViewerElementPayLoad.Item);
            };

            // The handler is subscribed before GoTo, so a ScreenOpened raised during the GoTo call
            // is not missed.
            dataContext.RayScreen.ScreenOpened += screenOpenedHandler;
            dataContext.RayScreen.GoTo(dataContext.RayScreen.Id, false);
        }

        private void SelectViewerElementAndNotify(SelectableItem item)
        {
            // Reads the view model from the screen presenter, the same source the Loaded handler
            // assigns to DataContext.
            var dataContext = ((IRayScreenMvvm<RayScreenControl, RayViewModel>)RayScreen).Presenter.DataContext as ViewerViewModel;
            if (dataContext == null)
            {
                return;
            }

            if (item is BaseElementViewModel elementViewModel)
            {
                dataContext.SelectedElement = elementViewModel;
                // Expands the owning group before scrolling, so the selected element sits in an
                // open group.
                dataContext.SelectedElement.GroupViewModel.IsExpanded = true;
            }

            // Calls the scroll logic directly instead of raising the helper event; its visibility
            // check still applies.
            HandleGoToElement(this, new GoToTabHelper.GoToElementEventArgs(item));

            item.Highlight();
        }

        private void HandleGoToElement(object sender, GoToTabHelper.GoToElementEventArgs e)
        {
            if (IsVisible == false || e.Element == null)
            {
                return;
            }

            // Top-level rows are groups, so a non-group element is located by finding the first
            // group whose Items contains it.
            var groups = Items.Items.OfType<GroupViewModel>().ToList();
            GroupViewModel group;
            if (e.Element is GroupViewModel)
            {
                group = e.Element as GroupViewModel;
            }
            else
            {
                group = groups.FirstOrDefault(x => x.Items.Contains(e.Element));
            }

            if (group == null)
            {
                return;
            }

            var offset = 0d;

            var index = groups.IndexOf(group);
            // A null container means the group's row has not been generated, and then nothing
            // scrolls.
            var container = Items.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            if (container == null)
            {
                return;
            }

            // The offset is the sum of ActualHeight of the rows above; for example, rows of 120
            // and 80 above index 2 give 200. Rows without a container add nothing.
            for (var i = 0; i < Items.Items.Count && i < index; i++)
            {
                var host = Items.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (host != null)
                {
                    offset += host.ActualHeight;
                }
            }

            // A group target scrolls to the top of its own row; an element target goes on into the
            // group's inner list.
            if (e.Element is GroupViewModel)
            {
                ScrollToVerticalOffset(offset);
                return;
            }

            var templateContainer = container.GetVisualDescendent<ContentPresenter>();
            // Looks up the inner ListBox named ItemsListBox inside the data template of the
            // group's row.
            var itemListBox = templateContainer.ContentTemplate.FindName("ItemsListBox", templateContainer) as ListBox;
            if (itemListBox == null)
            {
                return;
            }

            var childIndex = itemListBox.Items.OfType<BaseElementViewModel>().ToList().IndexOf(e.Element as BaseElementViewModel);
            // An element that is not in that list leaves the scroll position unchanged, even
            // though the group offset is known.
            if (childIndex == -1)
            {
                return;
            }

            // Adds the heights of the sibling rows above the element to the offset the group has
            // already built up.
            for (var i = 0; i < itemListBox.Items.Count && i < childIndex; i++)
            {
                var host = itemListBox.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (host != null)
                {
                    offset += host.ActualHeight;
                }
            }

            ScrollToVerticalOffset(offset);
        }

        private void ScrollToVerticalOffset(double verticalOffset)
        {
            var scrollViewer = ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            }

            // Every target is shifted by the current height of DescriptionRtb, which the row sums
            // do not include.
            var descriptionHeight = DescriptionRtb.ActualHeight;

            verticalOffset += descriptionHeight;

            if (RaySuiteCommonAnimationManager.Instance.AnimationsEnabled)
            {
                var storyboard = new Storyboard();

                // Distances under 500 px take 250 ms, and longer ones take half the distance in
                // milliseconds, capped at 600. For example, a 900 px jump takes 450 ms and a 2000
                // px jump takes 600 ms.
                var duration = Math.Abs(verticalOffset - scrollViewer.VerticalOffset) < 500 ? 250 : Math.Min(600, Math.Abs(verticalOffset - scrollViewer.VerticalOffset) / 2);

                var verticalAnimation =
                    new DoubleAnimation(
                        scrollViewer.VerticalOffset,
                        verticalOffset,
                        TimeSpan.FromMilliseconds(duration));
                // ScrollViewer.VerticalOffset is read-only, so the animation drives the attached
                // ScrollAnimationBehavior.VerticalOffset, whose change callback calls
                // ScrollToVerticalOffset.
                Storyboard.SetTarget(verticalAnimation, scrollViewer);
                Storyboard.SetTargetProperty(verticalAnimation,
                    new PropertyPath(ScrollAnimationBehavior.VerticalOffsetProperty));

                storyboard.Children.Add(verticalAnimation);
                // A storyboard targeting a live scroll viewer cannot be frozen.
                if (storyboard.CanFreeze)
                {
                    storyboard.Freeze();
                }

                // The animation starts from the viewer's current offset, so the scroll moves on
                // from where it already is.
                storyboard.Begin();
            }
            else
            {
                // With animations off, the viewer jumps straight to the target.
                scrollViewer.ScrollToVerticalOffset(verticalOffset);
            }
        }

        /// <summary>
        /// Hands the DataContext of the element under the mouse to the list's context menu so its
        /// commands act on the clicked item; with no menu, no hit or no data, Handled cancels the
        /// opening.
        /// </summary>
        private void ListBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                e.Handled = true;
                return;
            }

            var element = VisualTreeHelper.HitTest(listBox, Mouse.GetPosition(listBox)).VisualHit as FrameworkElement;

            if (listBox.ContextMenu != null && element != null && element.DataContext != null)
            {
                listBox.ContextMenu.DataContext = element.DataContext;
            }
            else
            {
                e.Handled = true;
            }
        }
        #endregion

        private void ViewerViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once: a later Loaded (each time the screen is shown again) must not subscribe
            // again or reload the command-line checklist.
            Loaded -= ViewerViewControl_Loaded;
            // If this value differs from the current DataContext, the assignment raises
            // DataContextChanged, which installs the overlay handler.
            var dataContext = ((IRayScreenMvvm<RayScreenControl, RayViewModel>)RayScreen).Presenter.DataContext as ViewerViewModel;
            DataContext = dataContext;

            // ThreadOption.UIThread delivers the event on the UI thread, which the handler needs
            // because it touches controls and scrolling.
            RayScreen.RayApplication.EventAggregator.GetEvent<ShowViewerElementEvent>().Subscribe(HandleShowViewerElementEvent, ThreadOption.UIThread);

            // Without a command-line checklist, only the subscription is made and this handler
            // navigates nowhere.
            if (_commandLineService.ChecklistFile.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                var checklistPath = _commandLineService.ChecklistFile;
                _checklistService.Load(checklistPath);

                // Records the opened file under the title of the checklist that was just loaded.
                RecentFileService.Instance.AddRecentFile(checklistPath, _checklistService.CurrentChecklist.Title);

                List<string> messages = null;
                // ExecutionCheck fills messages, and its result is compared with the plugins'
                // minimum PowerShell version. A lower result is treated as a failed load, with the
                // messages as details.
                if (PluginService.Instance.MinPowerShellVersion > PowerShellService.Instance.ExecutionCheck(ref messages))
                {
                    var exception = new ChecklistLoadException(Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString("LBL_ERROR_FOUND", "0b6432e5-66d1-48a1-9f7b-2fc3fb7b638f#PowerShell execution test failed!"));
                    exception.SetDetails(messages);
                    throw exception;
                }


            }
            catch (Exception ex)
            {
                Log.Error(Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper.GetLocalizedString("LBL_ERROR_FOUND", "0b6432e5-66d1-48a1-9f7b-2fc3fb7b638f#Unable to execute selected Checklist"), ex);

                // Any failure during load or the check is logged, the recent-file list is cleaned
                // up and the error is shown; the navigation below still runs.
                RecentFileService.Instance.CleanUpRecentFileList();

                DialogHelper.ShowError(RayScreen.RayApplication.MessageBoxService, ex, true);
            }

            // Goes to the view screen when a checklist is active afterwards, and otherwise to the
            // start screen.
            RayScreen.RayApplication.GoTo(_checklistService.HasActiveChecklist ? Constants.Ids.Screen.View : Constants.Ids.Screen.Start, true);
        }



        private void ShowVirtualMachinesWindow(VirtualMachinesOverlayViewModel viewModel)
        {
            var virtualMachinesOverlayView = new VirtualMachinesOverlayView() { DataContext = viewModel };

            var dialog = new ModalWindowControl(virtualMachinesOverlayView, this) { ContentWidth = 600 };
            // Clicking outside closes the dialog only while the view model's IsInEditMode is true.
            dialog.SetBinding(ModalWindowControl.ClickOutsideClosesProperty, new Binding("IsInEditMode") { Source = viewModel });
            dialog.IsCloseButtonShown = false;

            // The view model may call CloseHandler from any thread; off the UI thread the close is
            // passed to the application dispatcher with a blocking Invoke.
            Action closer = () =>
            {
                var dispatcher = Application.Current.Dispatcher;
                if (dispatcher.CheckAccess())
                {
                    dialog.Close();
                    return;
                }

                dispatcher.Invoke(() => { dialog.Close(); });
            };
            viewModel.CloseHandler = closer;

            // ShowDialog returns only after the dialog has been closed, usually by the view model
            // through CloseHandler.
            dialog.ShowDialog();
        }
    }

    /// <summary>
    /// An attached property that lets a storyboard animate the scroll position: each new value is
    /// passed on to ScrollViewer.ScrollToVerticalOffset.
    /// </summary>
    public static class ScrollAnimationBehavior
    {
        public static DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(ScrollAnimationBehavior),
                new UIPropertyMetadata(0d, OnVerticalOffsetChanged));

        public static void SetVerticalOffset(FrameworkElement target, double value)
        {
            target.SetValue(VerticalOffsetProperty, value);
        }

        public static double GetVerticalOffset(FrameworkElement target)
        {
            return (double) target.GetValue(VerticalOffsetProperty);
        }

        /// <summary>
        /// On a target that is not a ScrollViewer, the value is stored with no effect.
        /// </summary>
        private static void OnVerticalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = target as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
            }
        }
    }
}
