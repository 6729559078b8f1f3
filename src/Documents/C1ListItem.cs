using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Markup;
using C1.Silverlight.RichTextBox.Serialization;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents element that can contain blocks.
    /// </summary> 
    [ContentProperty("Blocks")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1ListItem : C1Block
    {
        /// <summary>
        /// Gets the collection of <see cref="C1Block"/> objects contained wihtin this <see cref="C1ListItem"/> element.
        /// </summary>
        /// <remarks>
        /// <para><inheritdoc/></para>
        /// </remarks>
        public ProxyCollection<C1Block> Blocks
        {
            // A new wrapper is returned on every get, built over the same Children.
            get { return new ProxyCollection<C1Block>(Children); }
        }

        /// <summary>
        /// Checks whether specified type can be a list item child.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        /// <remarks>
        /// <para><inheritdoc/></para>
        /// </remarks>
        public override bool IsValidChild(Type type)
        {
            // Any C1Block or subclass is accepted.
            return typeof(C1Block).IsAssignableFrom(type);
        }

        /// <summary>
        /// Appends block to the list item.
        /// </summary>
        /// <param name="block"></param>
        /// <remarks>
        /// <para><inheritdoc/></para>
        /// </remarks>
        public void Add(C1Block block)
        {
            // Adds straight to Children.
            Children.Add(block);
        }
    }
}
