using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The children of an element. Adding, inserting, removing and replacing go through the owner,
    /// which sets the parent and raises the change; an added child is not taken out of the list
    /// it came from.
    /// </summary>
    public class C1ElementCollection<T> : Collection<T> where T : C1TextElement
    {
        private C1TextElement _owner;

        internal C1ElementCollection(C1TextElement owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The list itself, changed without events by the owner's recorded changes.
        /// </summary>
        internal IList<T> Raw { get { return Items; } }

        protected override void InsertItem(int index, T item)
        {
            _owner.InsertChild(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            _owner.ReplaceChild(index, item);
        }

        protected override void RemoveItem(int index)
        {
            _owner.RemoveChildren(index, 1);
        }

        protected override void ClearItems()
        {
            _owner.RemoveChildren(0, Count);
        }
    }
}
