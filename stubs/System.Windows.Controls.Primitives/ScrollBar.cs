// Stand-in for Silverlight: a scroll bar; it has no look of its own, only its values.
namespace System.Windows.Controls.Primitives
{
    public sealed class ScrollBar : RangeBase
    {
        public double ViewportSize { get; set; }
        public Orientation Orientation { get; set; }
    }
}
