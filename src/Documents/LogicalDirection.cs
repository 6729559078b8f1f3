namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The two directions along document content: backward and forward.
    /// </summary>
    public enum LogicalDirection
    {
        Backward,
        Forward
    }
}
