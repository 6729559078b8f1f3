using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Associates the collection of <see cref="C1TableRow"/> objects as a group.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("Rows")]
    public class C1TableRowGroup : C1Block
    {
        /// <summary>
        /// Gets a proxy collection of <see cref="C1TableRow"/> elements that belong to this <see cref="C1TableRowGroup"/>.
        /// </summary>
        public ProxyCollection<C1TableRow> Rows
        {
            // A new proxy is made on every call; it wraps Children and does not copy it.
            get { return new ProxyCollection<C1TableRow>(Children); }
        }

        /// <summary>
        /// Cells are accepted as direct children, as well as rows.
        /// </summary>
        public override bool IsValidChild(Type type)
        {
            return typeof(C1TableRow).IsAssignableFrom(type) || typeof(C1TableCell).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds a <see cref="C1TableRow"/>
        /// </summary>
        public void Add(C1TableRow row)
        {
            Children.Add(row);
        }
    }
}
