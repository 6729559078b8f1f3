namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Shared decoration collections; each property returns the same instance on every call.
    /// </summary>
    public static class C1TextDecorations
    {
        private static readonly C1TextDecorationCollection _underline = new C1TextDecorationCollection
        {
            new C1TextDecoration { Location = C1TextDecorationLocation.Underline, Thickness = 1 }
        };

        // Marks misspelled words: an underline twice as thick, a little lower.
        private static readonly C1TextDecorationCollection _errorUnderline = new C1TextDecorationCollection
        {
            new C1TextDecoration { Location = C1TextDecorationLocation.Underline, LocationOffset = 1, Thickness = 2 }
        };

        public static C1TextDecorationCollection Underline { get { return _underline; } }
        public static C1TextDecorationCollection ErrorUnderline { get { return _errorUnderline; } }
    }
}
