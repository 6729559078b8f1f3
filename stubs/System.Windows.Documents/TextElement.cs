// Stand-in for Silverlight: the base of text content elements, with font settings.
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        /// <summary>
        /// NaN means the size of the TextBlock that holds the element.
        /// </summary>
        public double FontSize { get; set; } = double.NaN;
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public FontStyle FontStyle { get; set; } = FontStyles.Normal;
        public Brush Foreground { get; set; }
    }
}
