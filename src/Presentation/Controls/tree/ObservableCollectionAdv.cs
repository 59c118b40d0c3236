/*
 * Observable collection that adds or removes a whole range with one notification: both range
 * methods change the backing List<T> directly, then raise Count and Item[] property changes and a
 * single Reset collection change. CheckReentrancy runs first, so changes made from inside a
 * CollectionChanged handler with several listeners are rejected as in the base collection.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace LorraVo.Presentation.Controls.tree
{
    public class ObservableCollectionAdv<T> : ObservableCollection<T>
    {
        public void RemoveRange(int index, int count)
        {
            CheckReentrancy();
            (this.Items as List<T>).RemoveRange(index, count);
            OnPropChangedAndResetAction();
        }

        public void InsertRange(int index, IEnumerable<T> collection)
        {
            CheckReentrancy();
            (this.Items as List<T>).InsertRange(index, collection);
            OnPropChangedAndResetAction();
        }

        private void OnPropChangedAndResetAction()
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
