using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Base of the block elements: each starts a new line and fills it.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public abstract class C1Block : C1TextElement
    {
        // Inherited, so cells, list items and the document pass it on to their paragraphs.
        public static readonly StyleProperty TextAlignmentProperty = new StyleProperty(C1TextAlignment.Left);
        public static readonly StyleProperty TextIndentProperty = new StyleProperty(0.0);

        public C1TextAlignment TextAlignment
        {
            get { return GetValue<C1TextAlignment>(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
    }
}
