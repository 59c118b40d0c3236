// Stand-in for the vendor's Calsafen.RaySuite.Common library: drag and drop between items controls.
// Attached properties hook a drag source and a drop handler to an element; the manager fills the
// drag and drop information from the mouse and runs WPF's DragDrop.DoDragDrop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Calsafen.RaySuite.Common.DragDrop
{
    /// <summary>
    /// Attached drag and drop support and the types its handlers work with.
    /// </summary>
    public static class DragAndDropManager
    {
        #region Types

        /// <summary>
        /// Where a drop lands: on empty space, before, after or onto the item under the mouse; or refused.
        /// </summary>
        public enum DropType
        {
            None,
            Before,
            After,
            InsertInto,
            Disallow
        }

        /// <summary>
        /// Judges a hover (Handle may change DropType, DropObject and the tooltip) and performs the drop.
        /// </summary>
        public interface IDropHandler
        {
            void Handle(DropInfo dropInfo, DragInfo dragInfo);

            bool DoDrop(DropInfo dropInfo, DragInfo dragInfo);
        }

        /// <summary>
        /// Decides whether a drag may start (CanDrag) and is told of a completed drop.
        /// </summary>
        public interface IDragHandler
        {
            void Handle(DragInfo dragInfo);

            bool DoDrag(DragInfo dragInfo, DropInfo dropInfo);
        }

        /// <summary>
        /// The dragged items; the tooltip is shown to the user while it is not empty.
        /// </summary>
        public class DragInfo
        {
            public DragInfo(IEnumerable<object> draggedObjects)
            {
                DraggedObjects = draggedObjects;
                CanDrag = true;
            }

            public IEnumerable<object> DraggedObjects { get; private set; }

            public bool CanDrag { get; set; }

            public string ToolTip { get; set; }

            internal DropInfo LastDrop { get; set; }
        }

        /// <summary>
        /// The target of a drop: the item under the mouse (or the target element when it is no items
        /// control), the collection holding it and the position.
        /// </summary>
        public class DropInfo
        {
            public DropInfo(DropType dropType, object dropObject, IEnumerable targetCollection)
            {
                DropType = dropType;
                DropObject = dropObject;
                TargetCollection = targetCollection;
                Effect = DragDropEffects.Move;
            }

            public DropType DropType { get; set; }

            public object DropObject { get; set; }

            public IEnumerable TargetCollection { get; private set; }

            public DragDropEffects Effect { get; set; }
        }

        #endregion

        #region Attached properties

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragAndDropManager), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragHandler), typeof(DragAndDropManager), new PropertyMetadata(null));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropHandler), typeof(DragAndDropManager), new PropertyMetadata(null, OnDropHandlerChanged));

        public static bool GetIsDragSource(DependencyObject element)
        {
            return (bool)element.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject element, bool value)
        {
            element.SetValue(IsDragSourceProperty, value);
        }

        public static IDragHandler GetDragHandler(DependencyObject element)
        {
            return (IDragHandler)element.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(DependencyObject element, IDragHandler value)
        {
            element.SetValue(DragHandlerProperty, value);
        }

        public static IDropHandler GetDropHandler(DependencyObject element)
        {
            return (IDropHandler)element.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(DependencyObject element, IDropHandler value)
        {
            element.SetValue(DropHandlerProperty, value);
        }

        #endregion

        #region Drag source

        private static Point dragStart;
        private static object pressedSource;
        private static List<object> pressedItems;
        private static Popup toolTipPopup;

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnSourceMouseDown;
            element.PreviewMouseMove -= OnSourceMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnSourceMouseDown;
                element.PreviewMouseMove += OnSourceMouseMove;
            }
        }

        private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Taken before the list changes its selection, so a selection of several items drags as a whole.
            var source = (FrameworkElement)sender;
            object item = ItemAt(source, e.OriginalSource as DependencyObject, out _, out _) ?? (source is ItemsControl ? null : source.DataContext);
            var listBox = source as ListBox;
            pressedItems = item == null ? null
                : listBox != null && listBox.SelectedItems.Contains(item) ? listBox.SelectedItems.Cast<object>().ToList()
                : new List<object> { item };
            pressedSource = source;
            dragStart = e.GetPosition(source);
        }

        private static void OnSourceMouseMove(object sender, MouseEventArgs e)
        {
            var source = (FrameworkElement)sender;
            Vector moved = e.GetPosition(source) - dragStart;
            if (pressedItems == null || pressedSource != source || e.LeftButton != MouseButtonState.Pressed
                || (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }

            var dragInfo = new DragInfo(pressedItems);
            pressedItems = null;
            IDragHandler handler = GetDragHandler(source);
            if (handler != null)
            {
                handler.Handle(dragInfo);
            }

            if (!dragInfo.CanDrag)
            {
                return;
            }

            DragDropEffects result = System.Windows.DragDrop.DoDragDrop(source, new DataObject(typeof(DragInfo), dragInfo), DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
            if (handler != null && result != DragDropEffects.None && dragInfo.LastDrop != null)
            {
                handler.DoDrag(dragInfo, dragInfo.LastDrop);
            }
        }

        #endregion

        #region Drop target

        private static void OnDropHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.RemoveHandler(UIElement.DragEnterEvent, (DragEventHandler)OnDragOver);
            element.RemoveHandler(UIElement.DragOverEvent, (DragEventHandler)OnDragOver);
            element.RemoveHandler(UIElement.DragLeaveEvent, (DragEventHandler)OnDragLeave);
            element.RemoveHandler(UIElement.DropEvent, (DragEventHandler)OnDrop);
            element.AllowDrop = e.NewValue != null;
            if (e.NewValue != null)
            {
                // Handled events too, since a text box inside the target marks drag events handled.
                element.AddHandler(UIElement.DragEnterEvent, (DragEventHandler)OnDragOver, true);
                element.AddHandler(UIElement.DragOverEvent, (DragEventHandler)OnDragOver, true);
                element.AddHandler(UIElement.DragLeaveEvent, (DragEventHandler)OnDragLeave, true);
                element.AddHandler(UIElement.DropEvent, (DragEventHandler)OnDrop, true);
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var target = (FrameworkElement)sender;
            var dragInfo = e.Data.GetData(typeof(DragInfo)) as DragInfo;
            DropInfo dropInfo = dragInfo == null ? null : HandleDrop(target, e, dragInfo);
            e.Effects = dropInfo == null || dropInfo.DropType == DropType.Disallow ? DragDropEffects.None : dropInfo.Effect;
            e.Handled = true;
            ShowToolTip(target, e.GetPosition(target), dragInfo == null ? null : dragInfo.ToolTip);
        }

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            ShowToolTip(null, default(Point), null);
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            ShowToolTip(null, default(Point), null);
            var target = (FrameworkElement)sender;
            var dragInfo = e.Data.GetData(typeof(DragInfo)) as DragInfo;
            e.Handled = true;
            e.Effects = DragDropEffects.None;
            if (dragInfo == null)
            {
                return;
            }

            // The hover is judged once more, since Handle may set the drop object that DoDrop uses.
            DropInfo dropInfo = HandleDrop(target, e, dragInfo);
            if (dropInfo.DropType != DropType.Disallow && GetDropHandler(target).DoDrop(dropInfo, dragInfo))
            {
                dragInfo.LastDrop = dropInfo;
                e.Effects = dropInfo.Effect;
            }
        }

        /// <summary>
        /// Fills the drop information from the mouse position and lets the target's handler judge it.
        /// </summary>
        private static DropInfo HandleDrop(FrameworkElement target, DragEventArgs e, DragInfo dragInfo)
        {
            DropInfo dropInfo;
            object item = ItemAt(target, e.OriginalSource as DependencyObject, out FrameworkElement container, out ItemsControl owner);
            if (container != null)
            {
                // The upper quarter of a list's row means before it, the lower quarter after it, the rest
                // onto it; an item of any other items control takes the drop onto itself.
                double y = e.GetPosition(container).Y;
                double height = container.ActualHeight;
                DropType type = !(owner is ListBox) ? DropType.InsertInto : y < height / 4 ? DropType.Before : y > height * 3 / 4 ? DropType.After : DropType.InsertInto;
                dropInfo = new DropInfo(type, item, owner.Items);
            }
            else if (target is ListBox)
            {
                dropInfo = new DropInfo(DropType.None, null, ((ItemsControl)target).Items);
            }
            else
            {
                dropInfo = new DropInfo(DropType.InsertInto, target, null);
            }

            dragInfo.ToolTip = null;
            GetDropHandler(target).Handle(dropInfo, dragInfo);
            return dropInfo;
        }

        /// <summary>
        /// The data item of the innermost item container between the hit element and the host.
        /// </summary>
        private static object ItemAt(FrameworkElement host, DependencyObject hit, out FrameworkElement container, out ItemsControl owner)
        {
            for (DependencyObject current = hit; current != null && current != host; current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
            {
                owner = ItemsControl.ItemsControlFromItemContainer(current);
                if (owner != null)
                {
                    container = (FrameworkElement)current;
                    return owner.ItemContainerGenerator.ItemFromContainer(current);
                }
            }

            container = null;
            owner = null;
            return null;
        }

        private static void ShowToolTip(FrameworkElement target, Point position, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                if (toolTipPopup != null)
                {
                    toolTipPopup.IsOpen = false;
                }

                return;
            }

            toolTipPopup = toolTipPopup ?? new Popup
            {
                AllowsTransparency = true,
                Placement = PlacementMode.Relative,
                IsHitTestVisible = false,
                Child = new Border
                {
                    Background = SystemColors.InfoBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(4, 2, 4, 2),
                    Child = new TextBlock { Foreground = SystemColors.InfoTextBrush }
                }
            };
            ((TextBlock)((Border)toolTipPopup.Child).Child).Text = text;
            toolTipPopup.PlacementTarget = target;
            toolTipPopup.HorizontalOffset = position.X + 16;
            toolTipPopup.VerticalOffset = position.Y + 16;
            toolTipPopup.IsOpen = true;
        }

        #endregion
    }
}
