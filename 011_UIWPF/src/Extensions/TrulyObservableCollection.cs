/*
 * Observable collection that also reports changes inside its items. Whenever an item raises
 * PropertyChanged, the collection raises a Replace notification for that item at its index, so
 * bound views refresh it. It hooks its own CollectionChanged to subscribe to added items and
 * unsubscribe from removed ones.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace UI_WPF.Extensions
{
    public sealed class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public TrulyObservableCollection()
        {
            CollectionChanged += FullObservableCollectionCollectionChanged;
        }

        /// <summary>
        /// Items go through Add after this() has hooked CollectionChanged, so each one gets
        /// subscribed.
        /// </summary>
        public TrulyObservableCollection(System.Collections.Generic.IEnumerable<T> pItems) : this()
        {
            foreach (var item in pItems)
            {
                this.Add(item);
            }
        }

        protected override void ClearItems()
        {
            // This runs before base.ClearItems, while the items are still in the collection and
            // can be enumerated.
            foreach (var item in this)
            {
                item.PropertyChanged -= ItemPropertyChanged;
            }
            base.ClearItems();
        }

        /// <summary>
        /// Subscribes to added items and unsubscribes from removed ones. Reset carries no OldItems,
        /// so items cleared by Clear are unsubscribed in ClearItems.
        /// </summary>
        private void FullObservableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Object item in e.NewItems)
                {
                   ((INotifyPropertyChanged)item).PropertyChanged += ItemPropertyChanged;                    
                }
            }
            if (e.OldItems != null)
            {
                foreach (Object item in e.OldItems)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged -= ItemPropertyChanged;
                }
            }
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The Replace event names sender as both the new and the old item, so the handler
            // above adds and then removes one subscription, leaving the count unchanged.
            NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, this.IndexOf((T)sender));
            OnCollectionChanged(args);
        }
    }
}
