using System;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An inline that groups other inlines under one style.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1Span : C1Inline
    {
        public override bool IsValidChild(Type type)
        {
            return typeof(C1Inline).IsAssignableFrom(type);
        }
    }
}
