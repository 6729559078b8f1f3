// Stand-in for Silverlight: the inlines of a TextBlock; a change re-measures the TextBlock.
using System.Collections.ObjectModel;

namespace System.Windows.Documents
{
    /// <summary>
    /// Replacing an inline skips re-measuring in this stub, unlike Silverlight.
    /// </summary>
    public sealed class InlineCollection : Collection<Inline>
    {
        private readonly UIElement _owner;

        internal InlineCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Inline item)
        {
            base.InsertItem(index, item);
            _owner.InvalidateMeasure();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _owner.InvalidateMeasure();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.InvalidateMeasure();
        }
    }
}
