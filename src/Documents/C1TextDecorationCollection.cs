using System.Collections.ObjectModel;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The decorations of a text element; compared by reference, so shared instances such as
    /// <see cref="C1TextDecorations.Underline"/> count as the same value.
    /// </summary>
    public class C1TextDecorationCollection : Collection<C1TextDecoration>
    {
    }
}
