namespace C1.Silverlight.RichTextBox
{
    using System.Diagnostics.CodeAnalysis;
    using C1.Silverlight.RichTextBox.Documents;

    /// <summary>
    /// Kinds of text change: adding, removing or replacing content, or changing style.
    /// </summary>
    public enum TextChangedAction
    {
        Add,
        Remove,
        Replace,
        StyleChange
    }
}
