using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace System.Windows.Data
{
    /// <summary>
    /// ObservableCollection that adds a range of items with one change notification, and raises its
    /// notifications on the UI thread, so that a change made on a worker thread reaches the view
    /// </summary>
    public class WpfObservableRangeCollection<T> : ObservableCollection<T>
    {
        public WpfObservableRangeCollection()
        {
        }

        public WpfObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RalvaNix.UI.SyncNotifyExtension.InvokeInUIThread(() => base.OnCollectionChanged(e), synchronous: true);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            RalvaNix.UI.SyncNotifyExtension.InvokeInUIThread(() => base.OnPropertyChanged(e), synchronous: true);
        }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
