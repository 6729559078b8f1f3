/*
 * Allows only table cells, or types derived from them, as the children of a row.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A row of table cells.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1TableRow : C1Block
    {
        public override bool IsValidChild(Type type)
        {
            return typeof(C1TableCell).IsAssignableFrom(type);
        }
    }
}
