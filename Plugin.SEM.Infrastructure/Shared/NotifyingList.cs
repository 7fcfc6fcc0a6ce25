using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Plugin.SEM.Infrastructure.Shared
{
    public interface INotifyingList<T> : IList<T>, INotifyCollectionChanged
    {
        List<T> ToSafeList();
    }

    /// <summary>
    /// A list that raises CollectionChanged for each edit (Reset on Clear); edits and snapshots
    /// are taken under one lock, and it loads and saves as a plain collection.
    /// </summary>
    public class NotifyingList<T> : ObservableCollection<T>, INotifyingList<T>
    {
        private readonly object lockObject = new object();

        public List<T> ToSafeList()
        {
            lock (lockObject)
            {
                return this.ToList();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            lock (lockObject)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (lockObject)
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (lockObject)
            {
                base.SetItem(index, item);
            }
        }

        protected override void ClearItems()
        {
            lock (lockObject)
            {
                base.ClearItems();
            }
        }
    }
}
