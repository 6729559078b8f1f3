using System.Windows;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A line drawn with text: where it sits, its offset and thickness, and an optional style for the line.
    /// </summary>
    public class C1TextDecoration
    {
        public C1TextDecorationLocation Location { get; set; }
        public double LocationOffset { get; set; }
        public C1TextDecorationUnit LocationOffsetUnit { get; set; }
        public double Thickness { get; set; }
        public C1TextDecorationUnit ThicknessUnit { get; set; }
        public Style Style { get; set; }
    }
}
