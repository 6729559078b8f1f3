namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Three navigation settings: never, always, or only with the Control key.
    /// </summary>
    public enum NavigationMode
    {
        Never,
        Always,
        OnControlKey
    }
}
