using System;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A span that links to NavigateUri.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1Hyperlink : C1Span
    {
        // Kept in the style, so copies made by ShallowClone keep the link and undo restores it.
        static readonly StyleProperty NavigateUriProperty = new StyleProperty(null, false, false);

        public Uri NavigateUri
        {
            get { return GetValue<Uri>(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }
    }
}
