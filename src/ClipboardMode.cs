/*
 * Two clipboard modes for copying content: plain text or rich text.
 */
namespace C1.Silverlight.RichTextBox
{
    public enum ClipboardMode
    {
        PlainText,
        RichText
    }
}
