/*
 * Gives every second visible item of a ListBox an alternate background, counting only items whose
 * view model is visible so the stripes stay even when items are hidden. Once the list has loaded,
 * the behavior listens to the items source's collection changes and to each item view model's
 * PropertyChanged. A collection change queues a repaint on the dispatcher. A property change
 * starts a delayed repaint on a worker task that marshals back to the UI thread. The isUpdating
 * flag keeps a second delayed repaint from starting while one is pending, and detaching removes
 * the same subscriptions.
 */
namespace LorraVo.Presentation.Screen.Viewer.View.Alternation
{
    using System.Windows.Controls;
    using System.Windows.Interactivity;
    using System.Windows.Media;
    using System.Windows;
    using LorraVo.Presentation.Checklist.ViewModel.Items;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System;
    using System.Threading.Tasks;
    using System.Threading;
    using System.Windows.Threading;

    public class AlternationBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Shared by all instances and created on first use.
        /// </summary>
        private static Brush alterBackgroundColor;
        /// <summary>
        /// True when no delayed repaint is pending; cleared when one starts and set again after it
        /// has run.
        /// </summary>
        private bool isUpdating = true;

        private static Brush AlterBackgroundColor
        {
            get
            {
                if (alterBackgroundColor == null)
                {
                    BrushConverter converter = new BrushConverter();
                    alterBackgroundColor = (Brush)converter.ConvertFromString("#FFF1F1F1");
                }

                return alterBackgroundColor;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObjectLoaded;
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed at once, so a later Loaded event, such as after the list is shown
            // again, does not add the handlers twice.
            AssociatedObject.Loaded -= AssociatedObjectLoaded;

            // Precondition: ItemsSource is set, implements INotifyCollectionChanged and holds
            // BaseElementViewModel items; otherwise these casts throw.
            INotifyCollectionChanged items = (INotifyCollectionChanged)AssociatedObject.ItemsSource;
            items.CollectionChanged += ItemsSourceChanged;
            foreach (BaseElementViewModel model in (IEnumerable<BaseElementViewModel>)items)
            {
                model.PropertyChanged += ModelPropertyChanged;
            }

            UpdateAllItems();
        }

        private void ItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // add another event handler for new main checklist item entries
            if (e.NewItems != null)
            {
                // OfType skips entries that are not BaseElementViewModel, unlike the cast used on
                // load.
                foreach (BaseElementViewModel model in e.NewItems.OfType<BaseElementViewModel>())
                {
                    model.PropertyChanged += ModelPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (BaseElementViewModel model in e.OldItems.OfType<BaseElementViewModel>())
                {
                    model.PropertyChanged -= ModelPropertyChanged;
                }
            }

            // Any change of the list moves the shading of the items after it. The repaint waits
            // until layout has made the containers of added items.
            AssociatedObject.Dispatcher.BeginInvoke(new Action(UpdateItems), DispatcherPriority.Loaded);
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change on a hidden item cannot move the stripes, unless the change is to IsVisible
            // itself, which adds the item to the count or removes it.
            if (e.PropertyName != "IsVisible" && (sender as BaseElementViewModel).IsVisible == false)
            {
                return;
            }

            // A burst of changes, such as many items toggling visibility, collapses into one
            // repaint: the first change starts the task, and later ones are dropped until it
            // finishes.
            if (isUpdating)
            {
                isUpdating = false;

                Task.Factory.StartNew(DelayedUpdate);
            }
        }

        private void DelayedUpdate()
        {
            // The 100 ms pause lets the rest of a burst arrive before the single repaint.
            Thread.Sleep(100);
            UpdateAllItems();
            // Reset only after the repaint, so changes that arrived during the pause are already
            // covered by it.
            isUpdating = true;
        }

        private void UpdateAllItems()
        {
            Action action = new Action(UpdateItems);

            if (Application.Current.Dispatcher != null)
            {
                // Called from the worker task, the repaint runs synchronously on the UI thread; on
                // the UI thread, or with no dispatcher, it runs directly.
                if (Application.Current.Dispatcher.CheckAccess() == false)
                {
                    Application.Current.Dispatcher.Invoke(action);

                    return;
                }
            }

            action.Invoke();
        }

        private void UpdateItems()
        {
            int count = 0;
            // Parity follows position among visible items with containers: for A visible, B
            // hidden, C visible, A gets count 1 and a transparent background, and C gets count 2
            // and the alternate brush.
            for (int index = 0; index < AssociatedObject.Items.Count; index++)
            {
                ListBoxItem item = AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                // Items whose container has not been generated are neither painted nor counted.
                if (item != null)
                {
                    BaseElementViewModel element = item.Content as BaseElementViewModel;
                    // Hidden items keep whatever background they last had.
                    if (element != null && element.IsVisible)
                    {
                        ++count;

                        if ((count % 2) == 0)
                        {
                            item.Background = AlterBackgroundColor;
                        }
                        else
                        {
                            item.Background = Brushes.Transparent;
                        }
                    }
                }
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObjectLoaded;
            INotifyCollectionChanged items = AssociatedObject.ItemsSource as INotifyCollectionChanged;
            if (items != null)
            {
                items.CollectionChanged -= ItemsSourceChanged;
                // Same cast precondition as on load; this runs before base.OnDetaching, while
                // AssociatedObject is still set.
                foreach (BaseElementViewModel model in (IEnumerable<BaseElementViewModel>)items)
                {
                    model.PropertyChanged -= ModelPropertyChanged;
                }
            }

            base.OnDetaching();
        }
    }
}
