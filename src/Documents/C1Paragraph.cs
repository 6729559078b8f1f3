/*
 * Defines a block whose children are restricted to inline elements, with a default bottom margin
 * of 10.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    using System;
    using System.Windows;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Markup;

    [ContentProperty("Inlines")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1Paragraph : C1Block
    {
        public C1Paragraph()
        {
            this.Margin = new Thickness(0, 0, 0, 10);
        }

        /// <summary>
        /// Each access returns a new proxy over Children, so inline additions land in the block's
        /// children.
        /// </summary>
        public ProxyCollection<C1Inline> Inlines { get { return new ProxyCollection<C1Inline>(this.Children); } }

        public override bool IsValidChild(Type type)
        {
            // Subclasses of C1Inline are accepted as well.
            return typeof(C1Inline).IsAssignableFrom(type);
        }

        public void Add(C1Inline inline)
        {
            Children.Add(inline);
        }
    }
}
