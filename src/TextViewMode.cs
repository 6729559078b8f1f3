namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Two text view modes: draft or print.
    /// </summary>
    public enum TextViewMode
    {
        Draft,
        Print
    }
}
