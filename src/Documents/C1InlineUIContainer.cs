/*
 * Wraps one framework element as an inline document element whose content is that single child.
 * Content positions run from 0 to 1 when a child is present and collapse to 0 when it is absent.
 * GetContent and SetContent act only at index 0, so the child is read and replaced as one unit.
 * Joining with a sibling is refused, and splitting always passes false for splitEdges to the base.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Markup;

    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("Child")]
    public class C1InlineUIContainer : C1Inline
    {
        public FrameworkElement Child
        {
            get;
            set;
        }

        public override C1TextPointer ContentStart
        {
            get
            {
                return new C1TextPointer(this, 0);
            }
        }

        public override C1TextPointer ContentEnd
        {
            get
            {
                // The end offset counts the child as one position, so an empty container has start
                // and end both at 0.
                return new C1TextPointer(this, (Child == null) ? 0 : 1);
            }
        }

        public override C1TextElement Clone()
        {
            var el = this.ShallowClone();
            var ui = el as C1InlineUIContainer;
            // The clone is given the same Child instance as the original, so both containers refer
            // to one element.
            ui.Child = this.Child;

            return el;
        }

        public override void JoinSibling()
        {
            throw new System.InvalidOperationException("Invalid join: InlineUIContainer cannot be joined");
        }

        public override C1TextPointer Split(int offset, bool splitEdges)
        {
            // The splitEdges argument is ignored and replaced by false.
            return base.Split(offset, false);
        }

        internal override object GetContent(int index)
        {
            if (index != 0)
            {
                return null;
            }

            return Child;
        }

        internal override object GetContent(int start, int count)
        {
            // The count is ignored and only the content at start is returned, so a range from 0
            // yields the child and any other start yields null.
            return this.GetContent(start);
        }

        internal override void SetContent(int index, object content)
        {
            // Content that is not a framework element, or any index other than 0, leaves Child
            // unchanged.
            FrameworkElement fe = content as FrameworkElement;
            if (index == 0 && fe != null)
            {
                Child = fe;
            }
        }
    }
}
