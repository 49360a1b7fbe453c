/*
 * Extends KeyedCollection so every insert, remove, replace and clear raises a collection-changed
 * event. All of these except replace also raise a property change for Count. KeyedCollection
 * routes Add, Remove, the indexer setter and Clear through these four overrides, so the events
 * fire only after the base class has updated both its list and its key lookup. Derived types must
 * still supply the key of each item.
 */
namespace SelreVel.Collections.ObjectModel
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// A keyed collection that tells its listeners when items are added or removed and when a property changes.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys.</typeparam>
    /// <typeparam name="TValue">The type of the items.</typeparam>
    public abstract class ObservableKeyedCollection<TKey, TValue> : KeyedCollection<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void InsertItem(int index, TValue item)
        {
            base.InsertItem(index, item);
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal, so the Remove event can report it together with its
            // former index.
            var item = this[index];
            base.RemoveItem(index);
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, TValue item)
        {
            // Count is unchanged on a replace, so only the collection event is raised, carrying
            // both the new and the old item.
            var oldItem = this[index];
            base.SetItem(index, item);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            // Reset carries no items, so listeners must reread the whole collection after a clear.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, e);
            }
        }
    }
}
