/*
 * Moves every edit of the collection onto the application dispatcher's thread and delivers change
 * notifications to each subscriber on that subscriber's own thread. Each mutating override checks
 * dispatcher access. When called off the dispatcher thread, it synchronously invokes the base
 * operation there and returns. When called on that thread, it runs the base operation under a lock
 * on the instance. The base operation raises OnCollectionChanged, which walks the handler list and
 * dispatches per subscriber.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using log4net;
using System.Windows.Threading;

namespace LorraVo.Presentation
{
    // Calls the *thread safe* delegates in the current dispatcher in a synchronous manner.
    // in the single, calling thread
    // http://stackoverflow.com/questions/670217/how-do-i-raise-event-in-ui-thread
    // http://stackoverflow.com/questions/1822025/observablecollection-disabling-cross-thread-exceptions
    // http://msdn.microsoft.com/de-de/library/ms748220.aspx
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Overridden so that subscribers are stored here and only the OnCollectionChanged below
        /// invokes them.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Looked up from the current application on every access, so all instances marshal to the
        /// same application dispatcher.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get
            {
                return System.Windows.Application.Current.Dispatcher;
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // BlockReentrancy marks the collection as busy while handlers run, so the base class's
            // reentrancy check can refuse changes made from inside a handler.
            using (BlockReentrancy())
            {
                var eventHandler = CollectionChanged;
                if (eventHandler != null)
                {
                    var delegates = eventHandler.GetInvocationList();
                    // Walk thru invocation list
                    foreach (NotifyCollectionChangedEventHandler handler in delegates)
                    {
                        // When a handler's target is not a DispatcherObject, for example a static
                        // method or a plain object, the handler is called directly on the current
                        // thread.
                        var dispatcherObject = handler.Target as DispatcherObject;
                        // If the subscriber is a DispatcherObject and different thread
                        if (dispatcherObject != null && dispatcherObject.CheckAccess() == false)
                        {
                        // Invoke handler in the target dispatcher's thread
                            dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, e);
                        }
                        else // Execute handler as is
                        {
                            handler(this, e);
                        }
                    }
                }
            }
        }

        #region Thread safety
        // http://blogs.msdn.com/b/pfxteam/archive/2010/01/21/9955521.aspx
        // http://stackoverflow.com/questions/2143593/observablecollection-of-t-doenst-provide-the-event-handler-required-to-make
        public ThreadSafeObservableCollection()
        {
        }

        /// <summary>
        /// Both constructors copy the given items through the base constructor, so the initial
        /// contents raise no change notifications.
        /// </summary>
        public ThreadSafeObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public ThreadSafeObservableCollection(List<T> collection)
            : base(collection)
        {
        }

        protected override void ClearItems()
        {
            // Off the dispatcher thread, the base method runs there synchronously and this call
            // returns without taking the lock; the notification is then raised on the dispatcher
            // thread.
            if (Dispatcher != null && Dispatcher.CheckAccess() == false)
            {
                Dispatcher.Invoke(new Action(base.ClearItems));
                return;
            }
            // Locking on the instance serializes edits made on the dispatcher thread with any
            // other code that locks the same object.
            lock (this)
            {
                base.ClearItems();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            if (Dispatcher != null && Dispatcher.CheckAccess() == false)
            {
                // The lambda captures index and item, so they are applied to the list as it stands
                // when the dispatcher runs the insert.
                Dispatcher.Invoke(new Action(() => base.InsertItem(index, item)));
                return;
            }
            lock(this)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (Dispatcher != null && Dispatcher.CheckAccess() == false)
            {
                Dispatcher.Invoke(new Action(() => base.MoveItem(oldIndex, newIndex)));
                return;
            }
            lock(this)
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }

        protected override void RemoveItem(int index)
        {
            if (Dispatcher != null && Dispatcher.CheckAccess() == false)
            {
                Dispatcher.Invoke(new Action(() => base.RemoveItem(index)));
                return;
            }
            lock(this)
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            if (Dispatcher != null && Dispatcher.CheckAccess() == false)
            {
                Dispatcher.Invoke(new Action(() => base.SetItem(index, item)));
                return;
            }
            lock(this)
            {
                base.SetItem(index, item);
            }
        }
        #endregion
    }
}
