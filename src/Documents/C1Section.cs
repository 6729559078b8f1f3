using System;
using System.Windows.Markup;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Section container for set of paragraphs
    /// </summary>
    [ContentProperty("Blocks")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1Section : C1Block
    {
        ///<summary>
        ///Gets a collection wrapper that contains the child blocks of this Section.
        ///</summary>
        public ProxyCollection<C1Block> Blocks
        {
            get
            {
                // A new wrapper over Children on every access.
                return new ProxyCollection<C1Block>(Children);
            }
        }

        ///<summary>
        ///Determines whether the specified System.Type is valid as a child of this type.
        ///</summary>
        ///<param name="type">The type to consider as potential child.</param>
        ///<returns>true if type is valid as a child; otherwise, false.</returns>
        public override bool IsValidChild(Type type)
        {
            // Any C1Block subtype is allowed as a child.
            return typeof(C1Block).IsAssignableFrom(type);
        }

        ///<summary>
        ///Adds a block.
        ///</summary>
        ///<param name="block">The block to add.</param>
        public void Add(C1Block block)
        {
            Children.Add(block);
        }
    }
}
