/*
 * Shows the editor's checklist in a tree list and brings requested elements into view. The tree's
 * model follows the EditorViewModel in DataContext: it is set on every data-context change and
 * again whenever ChecklistViewModel is reported as changed. Requests come from the GoToTabHelper
 * GoToElement event, which only scrolls, and from ShowEditorElementEvent, which first switches to
 * this control's screen if needed, then selects and highlights. Mouse-down, drag-over and mouse-up
 * handlers share fields that reselect the pressed item once a drag starts. Search-box handlers
 * keep the result popup open while typing and close it on Return, Escape or a mouse pick.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LorraVo.Messaging;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Controls.tree;
using LorraVo.Presentation.Screen.Editor.Helpers;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using System.Linq;
using System.Windows.Controls;
using Calsafen.RaySuite.Common.PresentationFramework;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Elements
{
    /// <summary>
    /// Interaktionslogik für ListControl.xaml
    /// </summary>
    public partial class ListControl : RayScreenControl
    {
        /// <summary>
        /// Position at the last mouse-down, which drag-over compares against the system drag
        /// thresholds.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Item that was selected when the mouse went down, restored as the selection once a drag
        /// moves far enough.
        /// </summary>
        private object _tempDraggedItem;
        /// <summary>
        /// True from mouse-down until mouse-up or the first move past the threshold, so the
        /// reselection happens at most once per press.
        /// </summary>
        private bool _dragToBeStart;
        /// <summary>
        /// Set when a search result is clicked so that the selection change closes the popup; every
        /// key press in the search box clears it again.
        /// </summary>
        private bool _searchBoxPopupVisibilityChangedFromMouse = false;
        private bool _showEditElementSubscribed;

        public ListControl()
        {


            this.InitializeComponent();
            // GoToElement requests only take effect while this control is visible, because
            // ShowSelectableElement returns early otherwise.
            GoToTabHelper.Instance.GoToElement +=
                OnGoToElement;
            ListBox.PreviewDragOver += OnListPreviewDragOver;
            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the previous view model so that a replaced model no longer resets this
            // tree's model.
            var oldViewModel = e.OldValue as EditorViewModel;
            if (oldViewModel != null)
                oldViewModel.PropertyChanged -= OnVmPropertyChanged;
            var vm = e.NewValue as EditorViewModel;
            if (vm == null)
                return;
            // Subscribes once per control, so switching between view models, or back from null,
            // does not add a second handler.
            if (!_showEditElementSubscribed)
            {
                vm.Application.EventAggregator.GetEvent<ShowEditorElementEvent>()
                    .Subscribe(ShowEditElementHandler,
                        Calsafen.RaySuite.Common.Practises.EventAggregator.ThreadOption.UIThread);
                _showEditElementSubscribed = true;
            }

            vm.PropertyChanged += OnVmPropertyChanged;
            // A null checklist leaves the current model in place; OnVmPropertyChanged sets the
            // model once ChecklistViewModel changes.
            if (vm.ChecklistViewModel != null)
            {
                ListBox.Model = vm.ChecklistViewModel.RootModel;
            }
        }

        private void ShowEditElementHandler(ShowEditorElementPayLoad showEditElementPayLoad)
        {
            var viewModel = DataContext as EditorViewModel;
            if (viewModel == null)
                return;
            if (viewModel.RayScreen.RayApplication.CurrentScreen.Id.Equals(viewModel.RayScreen.Id))
            {
                ShowEditorElement(showEditElementPayLoad.Item);
            }
            else
            {
                // Declared before it is assigned so the lambda can remove itself and run for only
                // the next ScreenOpened; it is attached before GoTo so it is in place whenever the
                // screen reports it was opened.
                ScreenOpenedHandler screenOpenedHandler = null;
                screenOpenedHandler = (sender, args) =>
                {
                    viewModel.RayScreen.ScreenOpened -= screenOpenedHandler;
                    ShowEditorElement(showEditElementPayLoad.Item);
                };

                viewModel.RayScreen.ScreenOpened += screenOpenedHandler;
                viewModel.RayScreen.GoTo(viewModel.RayScreen.Id, false);
            }
        }

        private void ShowEditorElement(SelectableItem item)
        {
            // Groups are found among the rows directly, and other items through their group's row,
            // with selection; the item is highlighted in both cases.
            if (item is GroupViewModel model)
            {
                SelectGroupAndScrollToIt(model);
            }
            else
            {
                ShowSelectableElement(this, new GoToTabHelper.GoToElementEventArgs(item), true);
            }
            item.Highlight();
        }

        private void OnVmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EditorViewModel.ChecklistViewModel))
            {
                var vm = DataContext as EditorViewModel;
                if (vm != null && vm.ChecklistViewModel != null)
                {
                    ListBox.Model = vm.ChecklistViewModel.RootModel;
                }
            }
        }

        private void OnListPreviewDragOver(object sender, DragEventArgs e)
        {
            // Acts only between mouse-down and the first move past the threshold, and only if an
            // item was selected at press time.
            if (!_dragToBeStart || _tempDraggedItem == null) return;

            var tvd = (TreeList)sender;
            Point point = e.GetPosition(tvd);

            // Example: if both minimums are 4, a move from (10,10) to (15,11) passes horizontally
            // and restores the pressed item.
            if (Math.Abs(point.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(point.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                this.ListBox.SelectedItem = _tempDraggedItem;
                _dragToBeStart = false;
            }
        }

        private void OnGoToElement(object sender, GoToTabHelper.GoToElementEventArgs goToElementEventArgs)
        {
            ShowSelectableElement(sender, goToElementEventArgs);
        }

        private void SelectGroupAndScrollToIt(GroupViewModel viewModel)
        {

            // Only a row whose Tag equals this group matches; without one, nothing is selected or
            // scrolled.
            var node = ListBox.Rows.FirstOrDefault(x => x.Tag is GroupViewModel && x.Tag.Equals(viewModel));
            if (node == null)
                return;
            this.ListBox.SelectedItem = viewModel;
            this.ListBox.ScrollIntoView(node);
            node.IsSelected = true;
        }

        private void ShowSelectableElement(object sender, GoToTabHelper.GoToElementEventArgs goToElementEventArgs, bool selectItem = false)
        {
            var obj = goToElementEventArgs.Element as BaseElementViewModel;
            // Only element view models are handled, and nothing happens while the control is
            // hidden.
            if (obj == null || !this.IsVisible)
                return;
            // Finds the row of the element's group, expands it, then searches that row's flattened
            // subtree for the element.
            var node = ListBox.Rows.FirstOrDefault(x => x.Tag is GroupViewModel group && group.Equals(obj.GroupViewModel));
            if (node != null)
            {
                if(!node.IsExpanded)
                    node.IsExpanded = true;
                // First throws if no row under the group carries the element.
                var nodeItem = node.FlattenTree().First(x => x.Tag.Equals(obj));
                this.ListBox.ScrollIntoView(nodeItem);
                // GoToElement passes false and only scrolls; ShowEditorElement passes true to also
                // select.
                if (selectItem)
                {
                    ListBox.SelectedItem = nodeItem.Tag;
                    nodeItem.IsSelected = true;
                }

            }
        }


        private void OnListPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the selection before the click can change it, stores the start point and
            // arms the drag check; it also clears the view model's drag-and-drop flag.
            _tempDraggedItem = this.ListBox.SelectedItem;
            ((EditorViewModel)DataContext).IsDragAndDrop = false;
            var listView = (ListBox)sender;
            _startPoint = e.GetPosition(listView);
            _dragToBeStart = true;
        }

        private void OnListPreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void OnListPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button ends the chance to reselect the pressed item.
            _dragToBeStart = false;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double left-click toggles the expansion of the tree row that holds the clicked
            // element.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                DependencyObject dep = sender as DependencyObject;

                // Walks up the visual tree to the nearest TreeListItem, ending at null if there is
                // none.
                while (dep != null && !(dep is TreeListItem))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                var treeListItem = dep as TreeListItem;
                if (treeListItem != null && treeListItem.Node != null)
                {
                    treeListItem.Node.IsExpanded = !treeListItem.Node.IsExpanded;
                    e.Handled = true;
                }
            }
        }


        private void ListBox_OnDragOver(object sender, DragEventArgs e)
        {
            var scrollViewer = GetVisualChild<ScrollViewer>(sender as ListBox);

            // Auto-scrolls during a drag. Within 50 of the top or bottom edge, each drag-over
            // moves the offset by 10. Example: at Y=30 in a 400-high list the offset drops by 10,
            // and at Y=380 (above 350) it rises by 10.
            double tolerance = 50.0;
            double verticalPos = e.GetPosition(sender as ListBox).Y;
            double offset = 10;

            if (verticalPos < tolerance) // Top of visible list? 
            {
                //Scroll up 
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset);
            }
            else if (verticalPos > (sender as ListBox).ActualHeight - tolerance) //Bottom of visible list? 
            {
                //Scroll down 
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
            }
        }

        private TChildItem GetVisualChild<TChildItem>(DependencyObject obj) where TChildItem : DependencyObject
        {
            // Depth-first: each child and its whole subtree are searched before the next sibling,
            // and null is returned when nothing matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is TChildItem childItem)
                {
                    return childItem;
                }
                else
                {
                    TChildItem childOfChild = GetVisualChild<TChildItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }





        private void SearchBoxControlOnKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return || e.Key == Key.Escape)
                SearchListPopup.IsOpen = false;
        }
        private void SearchBoxControlOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key reopens the results and marks the next selection change as
            // keyboard-driven, so that change keeps the popup open.
            SearchListPopup.IsOpen = true;
            _searchBoxPopupVisibilityChangedFromMouse = false;
            // Down moves focus into the results, onto the selected item's container when it has
            // one.
            if (e.Key == Key.Down)
            {
                if (SearchListBox.SelectedItem == null)
                {
                    SearchListBox.Focus();
                }
                else
                {
                    var container = (ListBoxItem) SearchListBox.ItemContainerGenerator.ContainerFromItem(SearchListBox.SelectedItem);
                    // A virtualized item or a closed popup has no container; the list takes focus then.
                    if (container != null)
                        container.Focus();
                    else
                        SearchListBox.Focus();
                }
            }
            if (e.Key == Key.Escape)
                SearchListPopup.IsOpen = false;
        }

        private void SearchListBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Maps the clicked visual to its ListBoxItem; a click outside every item leaves the
            // flag unchanged.
            var parent = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject);

            if (parent is ListBoxItem)
            {
                _searchBoxPopupVisibilityChangedFromMouse = true;                
            }
        }

        private void SearchListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // Only a mouse pick closes the popup and marks the event handled; a keyboard selection
            // leaves the popup open.
            if (_searchBoxPopupVisibilityChangedFromMouse)
            {
                SearchListPopup.IsOpen = false;
                e.Handled = true;
            }
        }
    }

}
