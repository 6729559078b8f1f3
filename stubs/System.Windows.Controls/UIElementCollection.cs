// Stand-in for Silverlight: the children of a panel.
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    /// <summary>
    /// Adding sets the child's parent (a child that already has one throws, as in Silverlight);
    /// removing clears it. Every change makes the panel measure again.
    /// </summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            Attach(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            Attach(item);
            Detach(this[index]);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                Detach(item);
            }
            base.ClearItems();
        }

        private void Attach(UIElement item)
        {
            if (item.VisualParent != null || item is FrameworkElement fe && fe.LogicalParent != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            item.VisualParent = _owner;
            _owner.InvalidateMeasure();
        }

        private void Detach(UIElement item)
        {
            item.VisualParent = null;
            LayoutManager.Detach(item);
            _owner.InvalidateMeasure();
        }
    }
}
