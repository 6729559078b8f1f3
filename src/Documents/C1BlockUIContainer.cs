/*
 * Hosts one framework element as a block whose whole content is a single position: content runs
 * from offset 0 to 1 with a child and from 0 to 0 without one. GetContent and SetContent expose
 * the child only at index 0. Clones share the same Child instance, joining always throws, and
 * splitting always passes splitEdges as false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Defines a host container used to embed any element that inherits from <see cref="FrameworkElement"/> into a flow document.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("Child")]
    public class C1BlockUIContainer : C1Block
    {
        /// <summary>
        /// Gets or sets the UI element hosted by the <see cref="C1BlockUIContainer"/>.
        /// </summary>
        public FrameworkElement Child { get; set; }

        public override C1TextPointer ContentStart
        {
            get { return new C1TextPointer(this, 0); }
        }

        public override C1TextPointer ContentEnd
        {
            get { return new C1TextPointer(this, Child == null ? 0 : 1); }
        }

        public override C1TextElement Clone()
        {
            C1TextElement clone = ShallowClone();
            (clone as C1BlockUIContainer).Child = Child;

            return clone;
        }

        public override void JoinSibling()
        {
            throw new InvalidOperationException("Invalid join: BlockUIContainer cannot be joined");
        }

        public override C1TextPointer Split(int offset, bool splitEdges)
        {
            return base.Split(offset, false);
        }

        internal override object GetContent(int index)
        {
            if (index == 0)
                return Child;
            
            return null;
        }

        /// <summary>
        /// count is ignored; only the item at start is returned.
        /// </summary>
        internal override object GetContent(int start, int count)
        {
            return GetContent(start);
        }

        internal override void SetContent(int index, object content)
        {
            // Content that is not a framework element, or any index other than 0, is ignored
            // without error.
            var child = content as FrameworkElement;
            if (index == 0 && child != null)
                Child = child;
        }
    }
}
