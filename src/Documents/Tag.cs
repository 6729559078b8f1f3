/*
 * Marks where a text element opens and closes. Two tags are equal only if they are of the same
 * kind and refer to the same element, so an element's StartTag never equals its EndTag. StartTag
 * sets the hash code's sign bit, so the two tags of one element usually hash differently.
 */
using System.Diagnostics;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a tag that marks an instance of <see cref="C1TextElement"/>.
    /// </summary>
    public abstract class Tag
    {
        /// <summary>
        /// Set once by the constructor.
        /// </summary>
        public C1TextElement Element { get; private set; }

        protected Tag(C1TextElement element)
        {
            Element = element;
        }
    }

    [DebuggerDisplay("StartTag {Element}")]
    public class StartTag : Tag
    {
        public StartTag(C1TextElement element)
            : base(element)
        {
        }

        public override bool Equals(object obj)
        {
            var tag = obj as StartTag;
            return tag != null && tag.Element == Element;
        }

        public override int GetHashCode()
        {
            // OR with int.MinValue sets the top bit: an element hash of 5 gives -2147483643 here
            // and 5 for the EndTag. If the element's hash already has that bit set, both tags hash
            // the same, and Equals still tells them apart.
            return Element.GetHashCode() | int.MinValue;
        }
    }

    [DebuggerDisplay("EndTag {Element}")]
    public class EndTag : Tag
    {
        public EndTag(C1TextElement element)
            : base(element)
        {
        }

        public override bool Equals(object obj)
        {
            var tag = obj as EndTag;
            return tag != null && tag.Element == Element;
        }

        public override int GetHashCode()
        {
            return Element.GetHashCode();
        }
    }
}
