namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Three return settings: default handling, hard line break or soft line break.
    /// </summary>
    public enum ReturnMode
    {
        Default,
        HardLineBreak,
        SoftLineBreak
    }
}
