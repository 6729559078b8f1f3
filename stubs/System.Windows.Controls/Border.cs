// Stand-in for Silverlight: draws a border and a background.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Border : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Thickness Padding { get; set; }
    }
}
