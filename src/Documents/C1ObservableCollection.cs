/*
 * Wraps every change of a Collection in a pair of events: CollectionChanging fires before the
 * items change and CollectionChanged after, both with empty arguments and no detail of which items
 * moved. Inserting, removing, setting and clearing each raise one pair, and ResetItems raises one
 * pair around a whole clear and refill.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A collection that raises CollectionChanging before and CollectionChanged after each change.
    /// </summary>
    public class C1ObservableCollection<T> : Collection<T>
    {
        public event EventHandler CollectionChanging;
        public event EventHandler CollectionChanged;

        /// <summary>
        /// Replaces all items as one change.
        /// </summary>
        public void ResetItems(IEnumerable<T> items)
        {
            OnChanging();
            // Writing to Items directly bypasses the overrides below, so the refill raises no pair
            // per item; an empty sequence leaves the collection empty after the one pair.
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);
            OnChanged();
        }

        protected override void InsertItem(int index, T item)
        {
            OnChanging();
            base.InsertItem(index, item);
            OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            OnChanging();
            base.RemoveItem(index);
            OnChanged();
        }

        protected override void SetItem(int index, T item)
        {
            OnChanging();
            base.SetItem(index, item);
            OnChanged();
        }

        protected override void ClearItems()
        {
            OnChanging();
            base.ClearItems();
            OnChanged();
        }

        private void OnChanging()
        {
            if (CollectionChanging != null)
                CollectionChanging(this, EventArgs.Empty);
        }

        private void OnChanged()
        {
            if (CollectionChanged != null)
                CollectionChanged(this, EventArgs.Empty);
        }
    }
}
