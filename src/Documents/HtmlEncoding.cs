/*
 * Two choices for placing styles in HTML: in a style sheet or inline.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    public enum HtmlEncoding
    {
        StyleSheet,
        Inline
    }
}
